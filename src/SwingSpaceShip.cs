using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The ship in space: inside its zone there is air and gravity.
    /// </summary>
    public static class SwingSpaceShip
    {
        /// <summary>The ship's zone, metres; empty until the ship is built (SwingSpace).</summary>
        public static Bounds Zone { get; internal set; }

        /// <summary>True when p is inside the ship's zone.</summary>
        public static bool InZone(Vector3 p) => Zone.size != Vector3.zero && Zone.Contains(p);
    }
}
