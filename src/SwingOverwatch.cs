using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The sniper lesson: a rooftop nest over a street where he covers the men below.
    /// </summary>
    public static class SwingOverwatch
    {
        /// <summary>True while the lesson runs.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while the lesson holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Running;
        /// <summary>The nest, once the city has one.</summary>
        public static Vector3? Nest { get; private set; }
        /// <summary>His best, for the map: its best time saved under BestKey.</summary>
        public static string BestText => SwingRingRun.BestOf(BestKey);
        /// <summary>The saved key of its best time, seconds.</summary>
        public const string BestKey = "swing.overwatch.bestTime";
    }
}
