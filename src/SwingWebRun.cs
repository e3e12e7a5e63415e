using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The line run: a course along his line against the clock.
    /// </summary>
    public static class SwingWebRun
    {
        /// <summary>True while it runs.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while it holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Running;
        /// <summary>Its start, in metres, once laid out in this city.</summary>
        public static Vector3? Start0 { get; private set; }
        /// <summary>His best on it, for the map: its best time saved under BestKey.</summary>
        public static string BestText => SwingRingRun.BestOf(BestKey);
        /// <summary>The saved key of its best time, seconds.</summary>
        public const string BestKey = "swing.linerun.bestTime";
    }
}
