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
        public sealed class Memory
        {
            /// <summary>The body's nodes, posed each frame.</summary>
            public readonly SwingRigRagdoll.Node[] Nodes = NewNodes();
            /// <summary>How far the body leans back from the last hit, eased.</summary>
            public float Recoil;
        }

        static SwingRigRagdoll.Node[] NewNodes()
        {
            var n = new SwingRigRagdoll.Node[15];
            for (int i = 0; i < n.Length; i++) n[i] = new SwingRigRagdoll.Node();
            return n;
        }

        /// <summary>Poses rig from state, carrying memory, by dt.</summary>
        public static void Apply(SwingProceduralRig rig, State state, Memory memory, float dt)
        {
            if (rig == null || memory == null) return;
            if (!rig.RigBuilt) rig.BuildRig();
            Vector3 f = new Vector3(Mathf.Sin(state.Facing), 0f, Mathf.Cos(state.Facing));
            Vector3 r = new Vector3(f.z, 0f, -f.x);
            float speed = new Vector2(state.VelocitySource.x, state.VelocitySource.z).magnitude;
            // The stride grows with speed; off the ground the legs tuck.
            float stride = state.Grounded ? Mathf.Clamp01(speed / 30f) * 2.2f : 0f;
            float swing = Mathf.Sin(state.WalkPhase * Mathf.PI * 2f) * stride;
            float tuck = state.Grounded ? 0f : 1.2f;
            memory.Recoil = Mathf.MoveTowards(memory.Recoil, state.HitTime > 0f ? 1f : 0f, dt * 6f);
            float lean = -memory.Recoil * 1.5f + Mathf.Clamp01(speed / 50f) * 0.8f;
            Vector3 feet = state.PositionSource;
            rig.transform.position = feet / 6.76f;
            rig.transform.rotation = Quaternion.LookRotation(f, Vector3.up);
            var n = memory.Nodes;
            for (int i = 0; i < 15; i++)
            {
                Vector3 rest = SwingProceduralRig.RestNodes[i];
                float fwd = rest.z;
                float up = rest.y;
                // The upper body leans with the run and back from a hit.
                if (rest.y > 5.5f) fwd += lean * (rest.y - 5.5f) / 4.7f;
                if (i == 10 || i == 11) { fwd += swing; up += i == 10 ? tuck : tuck * 1.5f; }
                if (i == 13 || i == 14) { fwd -= swing; up += i == 13 ? tuck : tuck * 1.5f; }
                if (i == 4 || i == 5) fwd -= swing * 0.6f;
                if (i == 7 || i == 9) fwd += swing * 0.6f;
                n[i].pos = feet + r * rest.x + Vector3.up * up + f * fwd;
                n[i].prev = n[i].pos;
            }
            if (state.PunchTime > 0f)
            {
                // A punch: the arm of the stage (right, left, right) drives out, furthest at the
                // middle of its 0.55 s.
                float ext = Mathf.Sin(Mathf.Clamp01(state.PunchTime / 0.55f) * Mathf.PI);
                bool right = state.PunchStage != 1;
                int sh = right ? 6 : 3, el = right ? 7 : 4, wr = right ? 9 : 5;
                Vector3 s0 = n[sh].pos;
                n[el].pos = n[el].prev = s0 + f * (1.2f + ext * 1.2f) + Vector3.down * (1.2f - ext * 1f);
                n[wr].pos = n[wr].prev = s0 + f * (1.6f + ext * 2.6f) + Vector3.down * (1.4f - ext * 1.4f) - r * (right ? 0.5f : -0.5f) * ext;
            }
            rig.PoseFromNodes(n);
        }
    }
}
