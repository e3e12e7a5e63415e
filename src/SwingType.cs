using System.Globalization;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The game's type: the capitals lettering for titles and labels, the reading face for text,
    /// their measures, and the ways numbers are written.
    /// </summary>
    public static class SwingType
    {
        /// <summary>The capitals face.</summary>
        public static Font Lettering => throw new System.NotImplementedException("gap");
        /// <summary>The reading face.</summary>
        public static Font Reading => throw new System.NotImplementedException("gap");

        /// <summary>Draws text in capitals in r, at size, in colour, anchored.</summary>
        public static void Caps(Rect r, string text, float size, Color colour, TextAnchor anchor = TextAnchor.MiddleLeft)
            => throw new System.NotImplementedException("gap");

        /// <summary>How wide text is in capitals at size.</summary>
        public static float CapsWidth(string text, float size) => throw new System.NotImplementedException("gap");

        /// <summary>The largest size up to size at which text fits width in capitals.</summary>
        public static float Fit(string text, float size, float width) => throw new System.NotImplementedException("gap");

        /// <summary>Draws reading text in r, at size, in colour, anchored; bold, and wrapped.</summary>
        public static void Read(Rect r, string text, float size, Color colour, TextAnchor anchor = TextAnchor.UpperLeft,
            bool bold = false, bool wrap = false)
            => throw new System.NotImplementedException("gap");

        /// <summary>How tall reading text at size is when wrapped to width.</summary>
        public static float ReadHeight(string text, float size, float width) => throw new System.NotImplementedException("gap");

        /// <summary>A whole number with its thousands grouped: 8,600.</summary>
        public static string Int(int n) => n.ToString("N0", CultureInfo.InvariantCulture);

        /// <summary>A count out of a total: 7 / 10.</summary>
        public static string Ratio(int n, int total) => Int(n) + " / " + Int(total);

        /// <summary>A distance in metres: 2,600 m.</summary>
        public static string Metres(float m) => Int(Mathf.RoundToInt(m)) + " m";
    }
}
