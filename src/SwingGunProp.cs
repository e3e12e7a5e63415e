using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A gun model in someone's hands: its root, its muzzle and the flash at it.</summary>
    public sealed class SwingGunProp
    {
        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;

        /// <summary>How the guns look, 1 or 2 (game.guns = 2).</summary>
        public static int Look = 2;

        /// <summary>The model's root.</summary>
        public Transform root;
        /// <summary>The muzzle, in the root's space (metres).</summary>
        public Vector3 muzzle;
        /// <summary>Seconds the muzzle flash has left to show.</summary>
        public float flashT;

        /// <summary>The muzzle in the world, in source units.</summary>
        public Vector3 MuzzleWorld => root != null ? root.TransformPoint(muzzle) * U : Vector3.zero;
    }
}
