using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Puts an opponent's body into a pose.
    /// </summary>
    public static class SwingOpponentPose
    {
        static readonly SwingRigRagdoll.Node[] _blend = NewNodes();

        static SwingRigRagdoll.Node[] NewNodes()
        {
            var n = new SwingRigRagdoll.Node[15];
            for (int i = 0; i < n.Length; i++) n[i] = new SwingRigRagdoll.Node();
            return n;
        }

        /// <summary>Sets o's nodes up standing, in the named pose ("idle", "chase").</summary>
        public static void PrepareStanding(SwingOpponent o, string pose)
        {
            if (o.N == null) o.N = NewNodes();
            Vector3 f = new Vector3(o.forward.x, 0f, o.forward.z);
            if (f.sqrMagnitude < 1e-6f) f = Vector3.forward;
            f.Normalize();
            Vector3 r = new Vector3(f.z, 0f, -f.x);
            // A crouch takes the upper body down by up to 3.5 u and bends the knees forward.
            float sink = o.crouch * 3.5f;
            bool run = pose == "chase";
            bool aim = o.aiMode == "aim" || o.aiMode == "burst" || pose == "aim";
            float swing = run ? Mathf.Sin(Time.time * 9f + o.skinIdx) * 1.6f : 0f;
            for (int i = 0; i < 15; i++)
            {
                Vector3 rest = SwingProceduralRig.RestNodes[i];
                float dy = i == 11 || i == 14 ? 0f : i == 10 || i == 13 ? -sink * 0.45f : -sink;
                float fwd = rest.z + (i == 10 || i == 13 ? o.crouch * 1.5f : 0f);
                // The legs and the free arm swing against each other on the run.
                if (i == 10 || i == 11) fwd += swing;
                if (i == 13 || i == 14) fwd -= swing;
                if (i == 4 || i == 5) fwd -= swing * 0.7f;
                Vector3 p = o.anchor + r * rest.x + Vector3.up * (rest.y + dy) + f * fwd;
                o.N[i].pos = p;
                o.N[i].prev = p;
            }
            if (aim || (o.gun && run))
            {
                // The gun arm comes up: the elbow out in front, the hand at shoulder height.
                Vector3 sh = o.N[6].pos;
                o.N[7].pos = o.N[7].prev = sh + f * 1.9f + Vector3.down * (aim ? 0.2f : 1.2f);
                o.N[9].pos = o.N[9].prev = sh + f * (aim ? 3.8f : 2.4f) + Vector3.down * (aim ? 0.1f : 1.6f) - r * (aim ? 0.6f : 0f);
            }
        }

        /// <summary>Writes o's pose to his body, weighing it by weight.</summary>
        public static void Write(SwingOpponent o, float weight)
        {
            var dir = SwingOpponentDirector.Live;
            SwingEnemyMesh m = dir != null ? dir.MeshOf(o) : null;
            if (m == null || m.Rig == null || !m.Rig.RigBuilt || o.N == null) return;
            m.root.position = o.anchor / 6.76f;
            if (weight >= 1f) { m.Rig.PoseFromNodes(o.N); return; }
            Vector3[] now = m.Rig.ReadRagdollJointsSource();
            for (int i = 0; i < 15; i++) _blend[i].pos = Vector3.Lerp(now[i], o.N[i].pos, Mathf.Clamp01(weight));
            m.Rig.PoseFromNodes(_blend);
        }
    }
}
