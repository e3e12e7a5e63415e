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

        public SwingRigRagdoll()
        {
            for (int i = 0; i < N.Length; i++) N[i] = new Node();
        }

        /// <summary>Takes the nodes from a rig's joints.</summary>
        public void Capture(Vector3[] joints)
        {
            for (int i = 0; i < N.Length && i < joints.Length; i++) { N[i].pos = joints[i]; N[i].prev = joints[i]; }
            age = 0f;
        }

        /// <summary>Throws it: carry is the speed it had, nx, nz the way of the blow, force its
        /// strength and up its lift (null: as the force gives).</summary>
        public void Launch(Vector3 carry, float nx, float nz, float force, float? up)
            => throw new System.NotImplementedException("gap");

        /// <summary>Tells the brain about the blow: its way and force, the joint hurt (-1 none),
        /// whether it may get up, whether it was lifted, and the chest.</summary>
        public void Think(Vector3 dir, float force, int hurtJoint, bool mayGetUp, bool lifted, Vector3 chest)
            => throw new System.NotImplementedException("gap");

        /// <summary>Steps it by dt.</summary>
        public void Advance(float dt) => throw new System.NotImplementedException("gap");
    }
}
