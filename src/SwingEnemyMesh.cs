using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A character body built of flesh that can be cut and shot: its root and its rig.</summary>
    public sealed class SwingEnemyMesh
    {
        /// <summary>The body's root object.</summary>
        public Transform root;
        /// <summary>Its rig.</summary>
        public SwingProceduralRig Rig { get; private set; }
        /// <summary>The limp body it lies as once down, or null while it stands.</summary>
        public SwingRigRagdoll Limp;
        /// <summary>True while something (a web, a hand) holds the limp body.</summary>
        public bool LimpHeld;

        /// <summary>Builds a body under parent; false when it couldn't.</summary>
        public bool Build(Transform parent)
        {
            var go = new GameObject("EnemyBody");
            if (parent != null) go.transform.SetParent(parent, false);
            var rig = go.AddComponent<SwingProceduralRig>();
            rig.BuildRig();
            // The body is posed from outside, so the rig runs no frame of its own.
            rig.enabled = false;
            if (!rig.RigBuilt) { Object.Destroy(go); return false; }
            root = go.transform;
            Rig = rig;
            return true;
        }

        /// <summary>Wraps a rig already built under root.</summary>
        public static SwingEnemyMesh Wrap(Transform root, SwingProceduralRig rig)
        {
            if (root == null || rig == null) return null;
            return new SwingEnemyMesh { root = root, Rig = rig };
        }

        /// <summary>Destroys the body.</summary>
        public void Destroy()
        {
            if (root != null) Object.Destroy(root.gameObject);
            root = null;
            Rig = null;
        }
    }
}
