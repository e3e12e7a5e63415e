using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His sense of danger: time slows as it comes on, and his look slows with it.
    /// </summary>
    public sealed class SwingSpiderSense : MonoBehaviour
    {
        /// <summary>A time scale a scene holds the game at; below 0 when none does.</summary>
        public static float Override = -1f;
        /// <summary>True while a menu holds it still.</summary>
        public static bool Frozen;
        /// <summary>True while the story asks him a question (the sense holds off).</summary>
        public static bool Asked;

        /// <summary>How much his look slows while the sense is on.</summary>
        public float senseLookMultiplier = 0.5f;
        /// <summary>True while the sense is on.</summary>
        public bool SenseOn { get; private set; }
    }
}
