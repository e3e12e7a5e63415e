using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Rounds over and into water: the splash, and what they strike under it. Metres.
    /// </summary>
    public static class SwingWaterRounds
    {
        /// <summary>True when p is over water.</summary>
        public static bool OverWater(Vector3 p) => throw new System.NotImplementedException("gap");

        /// <summary>A round from a to b at velocity near water: true when the water took it; rifle
        /// for a rifle's.</summary>
        public static bool Crossfire(Vector3 a, Vector3 b, Vector3 velocity, bool rifle) => throw new System.NotImplementedException("gap");
    }
}
