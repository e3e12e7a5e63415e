using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Swimming: in the water it holds his body; his fast kick; and how far his line reaches from it.
    /// </summary>
    public static class SwingSwim
    {
        /// <summary>True while he swims.</summary>
        public static bool Holding { get; private set; }
        /// <summary>The fast swim's kick speed ×.</summary>
        public static float KickRate = 1f;
        /// <summary>The fast swim's kick size ×.</summary>
        public static float KickSize = 1f;

        /// <summary>How far his line reaches from from: range, or less while he swims.</summary>
        public static float WebReach(Vector3 from, float range)
        {
            if (!Holding) return range;
            throw new System.NotImplementedException("gap");
        }
    }
}
