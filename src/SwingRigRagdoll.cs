using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A body gone limp: fifteen verlet nodes a rig's joints follow, thrown by a blow, and a small
    /// brain that braces, writhes and gets up. Positions are in source units.
    /// </summary>
    public sealed class SwingRigRagdoll
    {
        /// <summary>One node: where it is, where it was a step ago, and its share of the mass.</summary>
        public sealed class Node
        {
            public Vector3 pos, prev;
            public float lm = 1f;
        }

        /// <summary>What the body does on its own while limp.</summary>
        public sealed class Mind
        {
            /// <summary>Set once it has got its feet back; the owner clears it.</summary>
            public bool Recovered;
            /// <summary>True when the last blow let it get up again.</summary>
            public bool MayGetUp;
            /// <summary>Seconds it has lain still.</summary>
            public float Still;
        }

        /// <summary>The nodes: 0 the hips, 1 the chest ...</summary>
        public readonly Node[] N = new Node[15];
        /// <summary>The body's height, source units.</summary>
        public float h = 11f;
        /// <summary>Seconds since it went limp.</summary>
        public float age;
        /// <summary>How much it still moves.</summary>
        public float motion;
        /// <summary>Its brain.</summary>
        public readonly Mind Brain = new Mind();

        /// <summary>Gravity, source units a second squared.</summary>
        const float Gravity = 155f;
        /// <summary>The verlet step, seconds.</summary>
        const float Step = 1f / 60f;
        /// <summary>The bones: pairs of nodes held at their captured length, limbs then braces.</summary>
        static readonly int[] Links =
        {
            0, 1, 1, 2, 1, 3, 3, 4, 4, 5, 1, 6, 6, 7, 7, 9, 0, 8, 8, 10, 10, 11, 0, 12, 12, 13, 13, 14,
            3, 6, 8, 12, 3, 0, 6, 0, 2, 0, 8, 1, 12, 1,
        };
        readonly float[] _rest = new float[Links.Length / 2];
        float _carry;

        public SwingRigRagdoll()
        {
            for (int i = 0; i < N.Length; i++) N[i] = new Node();
        }

        /// <summary>Takes the nodes from a rig's joints.</summary>
        public void Capture(Vector3[] joints)
        {
            for (int i = 0; i < N.Length && i < joints.Length; i++) { N[i].pos = joints[i]; N[i].prev = joints[i]; }
            for (int k = 0; k < _rest.Length; k++) _rest[k] = Vector3.Distance(N[Links[k * 2]].pos, N[Links[k * 2 + 1]].pos);
            age = 0f;
            motion = 0f;
            Brain.Recovered = false;
            Brain.Still = 0f;
        }

        /// <summary>Throws it: carry is the speed it had, nx, nz the way of the blow, force its
        /// strength and up its lift (null: as the force gives).</summary>
        public void Launch(Vector3 carry, float nx, float nz, float force, float? up)
        {
            // The blow throws the chest hardest and the feet least, so the body tips over.
            float lift = up ?? force * 0.25f;
            for (int i = 0; i < N.Length; i++)
            {
                float share = i == 11 || i == 14 ? 0.35f : i == 10 || i == 13 ? 0.6f : 1f;
                Vector3 v = carry + new Vector3(nx * force * 0.6f * share, lift * share, nz * force * 0.6f * share);
                N[i].prev = N[i].pos - v * Step / Mathf.Max(0.1f, N[i].lm);
            }
            Brain.Recovered = false;
            Brain.Still = 0f;
        }

        /// <summary>Tells the brain about the blow: its way and force, the joint hurt (-1 none),
        /// whether it may get up, whether it was lifted, and the chest.</summary>
        public void Think(Vector3 dir, float force, int hurtJoint, bool mayGetUp, bool lifted, Vector3 chest)
        {
            Brain.MayGetUp = mayGetUp;
            Brain.Recovered = false;
            Brain.Still = 0f;
        }

        /// <summary>Steps it by dt.</summary>
        public void Advance(float dt)
        {
            if (dt <= 0f) return;
            age += dt;
            _carry += Mathf.Min(dt, 0.1f);
            float moved = 0f;
            int steps = 0;
            while (_carry >= Step)
            {
                _carry -= Step;
                steps++;
                for (int i = 0; i < N.Length; i++)
                {
                    Node n = N[i];
                    Vector3 v = (n.pos - n.prev) * 0.995f;
                    n.prev = n.pos;
                    n.pos += v + Vector3.down * Gravity * Step * Step;
                }
                for (int it = 0; it < 4; it++)
                {
                    for (int k = 0; k < _rest.Length; k++)
                    {
                        Node a = N[Links[k * 2]], b = N[Links[k * 2 + 1]];
                        Vector3 d = b.pos - a.pos;
                        float len = d.magnitude;
                        if (len < 1e-5f) continue;
                        Vector3 fix = d * ((len - _rest[k]) / len * 0.5f);
                        a.pos += fix;
                        b.pos -= fix;
                    }
                    for (int i = 0; i < N.Length; i++) Ground(N[i]);
                }
                for (int i = 0; i < N.Length; i++) moved += (N[i].pos - N[i].prev).magnitude;
            }
            if (steps == 0) return;
            motion = moved / (N.Length * steps * Step);
            // Lying still for a second and a half gets it back on its feet, if the blow let it.
            Brain.Still = motion < 3f ? Brain.Still + dt : 0f;
            if (Brain.MayGetUp && Brain.Still > 1.5f && age > 2f) Brain.Recovered = true;
        }

        /// <summary>Keeps a node on the ground, with the ground's grip on it.</summary>
        static void Ground(Node n)
        {
            float g = SwingCityBoxes.GroundHeightAt(n.pos.x, n.pos.z, n.pos.y + 2f) + 0.4f;
            if (n.pos.y >= g) return;
            n.pos.y = g;
            // Friction: the slide along the ground is mostly lost.
            n.prev.x = Mathf.Lerp(n.prev.x, n.pos.x, 0.3f);
            n.prev.z = Mathf.Lerp(n.prev.z, n.pos.z, 0.3f);
            if (n.prev.y < g) n.prev.y = g;
        }
    }
}
