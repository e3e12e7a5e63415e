using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The compass at the top of the screen: its bar, its line, and the news it says.</summary>
    public static class SwingCompass
    {
        /// <summary>The compass bar (display.compass bar = 0).</summary>
        public static bool StripOn = false;
        /// <summary>The compass line (the row's Def is 1).</summary>
        public static bool LineOn = true;

        /// <summary>What the compass says now, in which colour, until when (unscaled time).</summary>
        static string _line;
        static Color _lineColour;
        static float _lineUntil;

        /// <summary>Says a line on the compass for the given seconds.</summary>
        public static void Say(string line, Color colour, float seconds)
        {
            _line = line;
            _lineColour = colour;
            _lineUntil = Time.unscaledTime + seconds;
        }
    }
}
