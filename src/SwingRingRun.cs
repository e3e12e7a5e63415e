using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A ring run on the gallery: rings to swing through against the clock.
    /// </summary>
    public sealed class SwingRingRun : MonoBehaviour
    {
        static readonly List<SwingRingRun> _all = new List<SwingRingRun>();

        /// <summary>Every ring run laid out.</summary>
        public static IReadOnlyList<SwingRingRun> All => _all;
        /// <summary>The run going now, or null.</summary>
        public static SwingRingRun Now { get; private set; }
        /// <summary>True while a run holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Now != null;

        /// <summary>Its name.</summary>
        public string Title = "";
        /// <summary>Its start, in metres, once laid out.</summary>
        public Vector3? Start0;
        /// <summary>His best on it, for the map: its best time saved under its title.</summary>
        public string BestText => BestOf("swing.ringrun." + Title.ToLowerInvariant() + ".bestTime");

        /// <summary>A best time saved under key, as the map shows it: "not run yet" before the
        /// first run, else "best m:ss.t".</summary>
        public static string BestOf(string key)
        {
            float v = PlayerPrefs.GetFloat(key, 0f);
            if (v <= 0f) return "not run yet";
            int t = Mathf.FloorToInt(v * 10f);
            return "best " + (t / 600) + ":" + ((t % 600) / 10).ToString("00") + "." + (t % 10);
        }

        void OnEnable() { _all.Add(this); }
        void OnDisable() { _all.Remove(this); if (Now == this) Now = null; }
    }
}
