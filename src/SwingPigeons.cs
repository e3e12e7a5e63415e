using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's pigeons.
    /// </summary>
    public static class SwingPigeons
    {
        /// <summary>Puts up the pigeons within radius of at.</summary>
        public static void Disturb(Vector3 at, float radius) => throw new System.NotImplementedException("gap");
    }
}
