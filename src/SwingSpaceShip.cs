using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The ship in space: inside its zone there is air and gravity.
    /// </summary>
    public static class SwingSpaceShip
    {
        /// <summary>True when p is inside the ship's zone.</summary>
        public static bool InZone(Vector3 p) => throw new System.NotImplementedException("gap");
    }
}
