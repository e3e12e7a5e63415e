using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The markers over places and people in the world, posted each frame by what owns them.</summary>
    public static class SwingMarker
    {
        /// <summary>What a marker marks.</summary>
        public enum Kind { Place, Story, Danger }

        /// <summary>Map markers (the row's Def is 1).</summary>
        public static bool Places = true;
        /// <summary>Small place markers (the row's Def is 1).</summary>
        public static bool Minor = true;
        /// <summary>Marker distances (the row's Def is 1).</summary>
        public static bool Distances = true;
        /// <summary>How far markers are seen, in metres (the row's Def is 2600).</summary>
        public static float Range = 2600f;

        struct Mark
        {
            public Vector3 at;
            public string label, note;
            public Kind kind;
            public bool distance;
        }

        static readonly List<Mark> _marks = new List<Mark>();
        static int _frame = -1;

        /// <summary>Posts a marker at at (metres) for this frame: its label, kind, a note under it and whether it shows the distance.</summary>
        public static void Post(Vector3 at, string label, Kind kind, string note = null, bool distance = true)
        {
            if (_frame != Time.frameCount) { _frame = Time.frameCount; _marks.Clear(); }
            _marks.Add(new Mark { at = at, label = label, kind = kind, note = note, distance = distance });
        }
    }
}
