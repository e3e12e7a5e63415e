using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Animates a rival-style body from its state: walking, facing, being hit, punching.
    /// </summary>
    public static class SwingRivalAnim
    {
        /// <summary>What the body is doing this frame.</summary>
        public struct State
        {
            /// <summary>Where it is, how it moves, and where the player is (source units).</summary>
            public Vector3 PositionSource, VelocitySource, PlayerPositionSource;
            /// <summary>Its heading, the walk's phase, and time since a hit and a punch.</summary>
            public float Facing, WalkPhase, HitTime, PunchTime;
            /// <summary>Which punch of a combo.</summary>
            public int PunchStage;
            /// <summary>True while on the ground.</summary>
            public bool Grounded;
            /// <summary>"stand", "approach", "getup" ...</summary>
            public string Mode;
        }

        /// <summary>What the animation carries from frame to frame.</summary>
        public sealed class Memory { }

        /// <summary>Poses rig from state, carrying memory, by dt.</summary>
        public static void Apply(SwingProceduralRig rig, State state, Memory memory, float dt)
            => throw new System.NotImplementedException("gap");
    }
}
