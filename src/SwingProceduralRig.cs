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

        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;

        /// <summary>Where each of the fifteen body nodes stands at rest over the feet, facing +z, in
        /// source units: 0 the hips, 1 the chest, 2 the head, 3-5 the left shoulder, elbow and
        /// wrist, 6-7 the right shoulder and elbow, 8 the left hip, 9 the right wrist (the gun
        /// hand), 10-11 the left knee and ankle, 12-14 the right hip, knee and ankle.</summary>
        public static readonly Vector3[] RestNodes =
        {
            new Vector3(0f, 5.4f, 0f), new Vector3(0f, 7.75f, 0f), new Vector3(0f, 10.2f, 0f),
            new Vector3(-1.3f, 8.9f, 0f), new Vector3(-1.5f, 6.9f, 0f), new Vector3(-1.5f, 5.1f, 0.3f),
            new Vector3(1.3f, 8.9f, 0f), new Vector3(1.5f, 6.9f, 0f), new Vector3(-0.8f, 5.2f, 0f),
            new Vector3(1.5f, 5.1f, 0.3f), new Vector3(-0.8f, 2.9f, 0.2f), new Vector3(-0.8f, 0.4f, 0f),
            new Vector3(0.8f, 5.2f, 0f), new Vector3(0.8f, 2.9f, 0.2f), new Vector3(0.8f, 0.4f, 0f),
        };

        Transform[] _nodeBones;
        readonly List<Renderer> _headSkin = new List<Renderer>(), _limbSkin = new List<Renderer>(), _gear = new List<Renderer>();

        /// <summary>The bone each body node moves, in node order.</summary>
        Transform[] NodeBones => _nodeBones ?? (_nodeBones = new[]
        {
            BoneRoot, BoneThoracic, BoneHead, BoneShoulderL, BoneElbowL, BoneWristL, BoneShoulderR, BoneElbowR,
            BoneHipL, BoneWristR, BoneKneeL, BoneAnkleL, BoneHipR, BoneKneeR, BoneAnkleR,
        });

        /// <summary>Builds the body's parts and bones.</summary>
        public void BuildRig()
        {
            if (RigBuilt) return;
            var skin = new Material(Shader.Find("Standard")) { name = "RigSkin", color = new Color(0.72f, 0.55f, 0.43f) };
            var cloth = new Material(Shader.Find("Standard")) { name = "RigCloth", color = new Color(0.22f, 0.22f, 0.24f) };
            Transform Bone(string name, int node, PrimitiveType shape, Vector3 size, Material mat, List<Renderer> into)
            {
                var b = new GameObject(name).transform;
                b.SetParent(transform, false);
                if (node >= 0) b.localPosition = RestNodes[node] / U;
                var part = SwingPrimitives.Create(b, name + "Part", shape, mat);
                part.localScale = size / U;
                into.Add(part.GetComponent<Renderer>());
                return b;
            }
            Vector3 joint = Vector3.one * 1.1f;
            BoneRoot = Bone("Hips", 0, PrimitiveType.Cube, new Vector3(2.6f, 1.6f, 1.6f), cloth, _limbSkin);
            BoneUpperBody = Bone("Spine", -1, PrimitiveType.Cube, new Vector3(2.4f, 1.6f, 1.5f), cloth, _limbSkin);
            BoneUpperBody.localPosition = (RestNodes[0] + RestNodes[1]) * 0.5f / U;
            BoneThoracic = Bone("Chest", 1, PrimitiveType.Cube, new Vector3(3f, 2.2f, 1.7f), cloth, _limbSkin);
            BoneHead = Bone("Head", 2, PrimitiveType.Sphere, new Vector3(1.7f, 2f, 1.8f), skin, _headSkin);
            BoneShoulderL = Bone("ShoulderL", 3, PrimitiveType.Sphere, joint, cloth, _limbSkin);
            BoneElbowL = Bone("ElbowL", 4, PrimitiveType.Sphere, joint * 0.9f, cloth, _limbSkin);
            BoneWristL = Bone("WristL", 5, PrimitiveType.Sphere, joint * 0.8f, skin, _headSkin);
            BoneShoulderR = Bone("ShoulderR", 6, PrimitiveType.Sphere, joint, cloth, _limbSkin);
            BoneElbowR = Bone("ElbowR", 7, PrimitiveType.Sphere, joint * 0.9f, cloth, _limbSkin);
            BoneWristR = Bone("WristR", 9, PrimitiveType.Sphere, joint * 0.8f, skin, _headSkin);
            BoneHipL = Bone("HipL", 8, PrimitiveType.Sphere, joint * 1.2f, cloth, _limbSkin);
            BoneKneeL = Bone("KneeL", 10, PrimitiveType.Sphere, joint, cloth, _limbSkin);
            BoneAnkleL = Bone("AnkleL", 11, PrimitiveType.Cube, new Vector3(1f, 0.8f, 1.8f), cloth, _limbSkin);
            BoneHipR = Bone("HipR", 12, PrimitiveType.Sphere, joint * 1.2f, cloth, _limbSkin);
            BoneKneeR = Bone("KneeR", 13, PrimitiveType.Sphere, joint, cloth, _limbSkin);
            BoneAnkleR = Bone("AnkleR", 14, PrimitiveType.Cube, new Vector3(1f, 0.8f, 1.8f), cloth, _limbSkin);
            _nodeBones = null;
            RigBuilt = true;
        }

        /// <summary>Fills the lists with the renderers of the head, the limbs and the accessories.</summary>
        public void CollectSkin(List<Renderer> head, List<Renderer> limbs, List<Renderer> accessories)
        {
            head?.AddRange(_headSkin);
            limbs?.AddRange(_limbSkin);
            accessories?.AddRange(_gear);
        }

        /// <summary>Poses the bones from a ragdoll's nodes.</summary>
        public void PoseFromRagdoll(SwingRigRagdoll rag) { if (rag != null) PoseFromNodes(rag.N); }

        /// <summary>Poses the bones from body nodes (source units), the spine between hips and chest.</summary>
        public void PoseFromNodes(SwingRigRagdoll.Node[] nodes)
        {
            if (!RigBuilt || nodes == null) return;
            var bones = NodeBones;
            for (int i = 0; i < bones.Length && i < nodes.Length; i++) bones[i].position = nodes[i].pos / U;
            BoneUpperBody.position = (nodes[0].pos + nodes[1].pos) * 0.5f / U;
            // The chest and hips turn to face the way the shoulders and hips run.
            Vector3 across = nodes[6].pos - nodes[3].pos, up = nodes[1].pos - nodes[0].pos;
            Vector3 fwd = Vector3.Cross(across, up);
            if (fwd.sqrMagnitude > 1e-6f && up.sqrMagnitude > 1e-6f)
            {
                Quaternion q = Quaternion.LookRotation(fwd.normalized, up.normalized);
                BoneRoot.rotation = BoneUpperBody.rotation = BoneThoracic.rotation = BoneHead.rotation = q;
            }
        }

        /// <summary>The rig's pose as ragdoll node positions, in source units.</summary>
        public Vector3[] ReadRagdollJointsSource()
        {
            var bones = NodeBones;
            var joints = new Vector3[bones.Length];
            for (int i = 0; i < bones.Length; i++) joints[i] = bones[i] != null ? bones[i].position * U : transform.position * U + RestNodes[i];
            return joints;
        }

        /// <summary>Where a wrist is in the world, the left one or the right.</summary>
        public Vector3 GetWristWorld(bool left)
        {
            Transform w = left ? BoneWristL : BoneWristR;
            return w ? w.position : transform.position;
        }

        /// <summary>Dresses the body: paints layer with colour and puts gear on it.</summary>
        public void WearPainted(int layer, Color colour, SwingNpcWardrobe.Gear gear)
        {
            if (!RigBuilt) BuildRig();
            // Layer 0 is the skin (head and hands), any other the clothes.
            var paint = new Material(Shader.Find("Standard")) { name = "RigPaint" + layer, color = colour };
            foreach (var r in layer == 0 ? _headSkin : _limbSkin) if (r != null) r.sharedMaterial = paint;
            if (gear == SwingNpcWardrobe.Gear.Cap && _gear.Count == 0)
            {
                var cap = SwingPrimitives.Create(BoneHead, "Cap", PrimitiveType.Cylinder,
                    new Material(Shader.Find("Standard")) { name = "RigCap", color = new Color(0.08f, 0.1f, 0.2f) });
                cap.localPosition = new Vector3(0f, 0.9f, 0f) / U;
                cap.localScale = new Vector3(1.9f, 0.3f, 1.9f) / U;
                _gear.Add(cap.GetComponent<Renderer>());
            }
        }

        /// <summary>Where the line leaves a wrist while he climbs it.</summary>
        public Vector3 StrandWrist(bool left) => GetWristWorld(left);
    }
}
