using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A body drawn from parts and posed in code: its bones, the gait, leans and wall poses that
    /// move them, and the climb's feel. He wears one; so do the rival and the actors.
    /// </summary>
    public sealed class SwingProceduralRig : MonoBehaviour
    {
        /// <summary>How he climbs his line. Default from SwingSettingsDialed "game.climb style".</summary>
        public static int ClimbStyle = 6;
        /// <summary>The fifth climb's feel, and its parts: heaves, topping out and facing the
        /// wall at the top, the pump, its sound, rumble and thrum, and the tail of line.</summary>
        public static bool Feel5 = true, FeelHeaves = true, FeelTopOut = true, FeelTopOutFace = true,
            FeelPump = true, FeelSound = true, FeelRumble = true, FeelThrum = true, TailOn = true;

        /// <summary>The bones, once built.</summary>
        public Transform BoneRoot, BoneUpperBody, BoneThoracic, BoneHead,
            BoneShoulderL, BoneShoulderR, BoneElbowL, BoneElbowR, BoneWristL, BoneWristR,
            BoneHipL, BoneHipR, BoneKneeL, BoneKneeR, BoneAnkleL, BoneAnkleR;

        /// <summary>True once the body is built.</summary>
        public bool RigBuilt { get; private set; }
        /// <summary>His hands' and feet's holds on a wall.</summary>
        public SwingWallContacts WallContacts { get; } = new SwingWallContacts();

        /// <summary>How far into the climb pose he is, 0 to 1.</summary>
        public float ClimbPoseWeight { get; private set; }
        /// <summary>How hard he pulls on the line now, 0 to 1.</summary>
        public float ClimbEffort { get; private set; }
        /// <summary>The climb's pull pulse, scaling the reel.</summary>
        public float ClimbReelPulse { get; private set; } = 1f;
        /// <summary>Counts the climb's pulls.</summary>
        public int ClimbBeats { get; private set; }
        /// <summary>How hard the last pull was, 0 to 1.</summary>
        public float ClimbBeatStrength { get; private set; }

        // The gait and the poses, tuned from the settings' body, speed, crawl and web pages.
        public float strideBase = 1.6f, strideCoefficient = 0.04f, postureLift = 1f;
        public float kneeWalk = 0.6f, kneeRun = 1f, kneeSprint = 1.6f;
        public float bobWalk = 0.3f, bobRun = 0.6f, bobSprint = 0.9f;
        public float armSwingRun = 2f, armSwingSprint = 3f, armPumpUp = 0.8f, heelKick = 1f, chestTwist = 0.15f;
        public float leanSpeed = 0.002f, leanSprint = 0.2f, leanMax = 0.5f, leanSettle = 8f, idleLean = 0f;
        public float diveStrength = 0.8f, diveRamp = 1f;
        public float crawlChest = 1f, crawlElbowSide = 0.8f, crawlElbowDown = 0.5f, crawlElbowBack = 0.5f, crawlDownElbowLift = 0.3f;
        public float webWallRunCadence = 2f, webWallPerchTip = 45f, webWallBodyTip = 80f, webWallFastBodyTip = 30f,
            webWallChestCounter = 30f, webWallPelvisCounter = 15f, webWallRigHeight = 1f, webWallRigBack = 4f,
            webWallStride = 1f, webWallStepLift = 1f;

        /// <summary>Builds the body's parts and bones.</summary>
        public void BuildRig() => throw new System.NotImplementedException("gap");

        /// <summary>Fills the lists with the renderers of the head, the limbs and the accessories.</summary>
        public void CollectSkin(List<Renderer> head, List<Renderer> limbs, List<Renderer> accessories)
            => throw new System.NotImplementedException("gap");

        /// <summary>Poses the bones from a ragdoll's nodes.</summary>
        public void PoseFromRagdoll(SwingRigRagdoll rag) => throw new System.NotImplementedException("gap");

        /// <summary>The rig's pose as ragdoll node positions, in source units.</summary>
        public Vector3[] ReadRagdollJointsSource() => throw new System.NotImplementedException("gap");

        /// <summary>Where a wrist is in the world, the left one or the right.</summary>
        public Vector3 GetWristWorld(bool left)
        {
            Transform w = left ? BoneWristL : BoneWristR;
            return w ? w.position : transform.position;
        }

        /// <summary>Dresses the body: paints layer with colour and puts gear on it.</summary>
        public void WearPainted(int layer, Color colour, SwingNpcWardrobe.Gear gear) => throw new System.NotImplementedException("gap");

        /// <summary>Where the line leaves a wrist while he climbs it.</summary>
        public Vector3 StrandWrist(bool left) => GetWristWorld(left);
    }
}
