using System;
using System.Collections.Generic;

namespace Swing.UnityPort
{
    /// <summary>The cutscenes the map offers to watch again, each with its place and its check.</summary>
    public static class SwingCutscenes
    {
        /// <summary>One cutscene to watch.</summary>
        public sealed class Entry
        {
            public string name;
            /// <summary>Where it plays, as the map says it.</summary>
            public string where;
            /// <summary>Why it can't be watched now, or "" when it can; null counts as open.</summary>
            public Func<string> blocked;
            /// <summary>Plays it.</summary>
            public Action watch;
        }

        /// <summary>Every cutscene offered, in the order added.</summary>
        public static readonly List<Entry> All = new List<Entry>();

        /// <summary>Offers a cutscene.</summary>
        public static void Add(Entry e) { if (e != null && !All.Contains(e)) All.Add(e); }
    }
}
