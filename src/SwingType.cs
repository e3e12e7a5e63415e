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
        static Font _lettering, _reading;
        static GUIStyle _caps, _read;

        /// <summary>The capitals face. This build ships no font file, so it is a blank placeholder face.</summary>
        public static Font Lettering => _lettering != null ? _lettering : (_lettering = new Font { name = "Lettering" });
        /// <summary>The reading face, a blank placeholder like the lettering.</summary>
        public static Font Reading => _reading != null ? _reading : (_reading = new Font { name = "Reading" });

        /// <summary>Sizes are design pixels (a 1080-high screen at UI scale 1); this is them on the screen.</summary>
        static int Px(float size) => Mathf.Max(1, Mathf.RoundToInt(size * SwingUI.K));

        static GUIStyle CapsStyle(float size, TextAnchor anchor)
        {
            if (_caps == null) _caps = new GUIStyle { clipping = TextClipping.Overflow, wordWrap = false, richText = false };
            _caps.font = Lettering;
            _caps.fontSize = Px(size);
            _caps.alignment = anchor;
            return _caps;
        }

        static GUIStyle ReadStyle(float size, TextAnchor anchor, bool bold, bool wrap)
        {
            if (_read == null) _read = new GUIStyle { clipping = TextClipping.Overflow, richText = false };
            _read.font = Reading;
            _read.fontSize = Px(size);
            _read.alignment = anchor;
            _read.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            _read.wordWrap = wrap;
            return _read;
        }

        /// <summary>Draws text in capitals in r, at size, in colour, anchored.</summary>
        public static void Caps(Rect r, string text, float size, Color colour, TextAnchor anchor = TextAnchor.MiddleLeft)
        {
            if (string.IsNullOrEmpty(text)) return;
            GUIStyle st = CapsStyle(size, anchor);
            st.normal.textColor = colour;
            GUI.Label(r, text.ToUpperInvariant(), st);
        }

        /// <summary>How wide text is in capitals at size.</summary>
        public static float CapsWidth(string text, float size)
            => string.IsNullOrEmpty(text) ? 0f : CapsStyle(size, TextAnchor.MiddleLeft).CalcSize(new GUIContent(text.ToUpperInvariant())).x;

        /// <summary>The largest size up to size at which text fits width in capitals.</summary>
        public static float Fit(string text, float size, float width)
        {
            float w = CapsWidth(text, size);
            if (w <= width || w <= 0f) return size;
            // Text grows with its size, so the size that fits is close to this share of the
            // asked one; whole steps down from there find the first that really fits.
            float s = Mathf.Max(1f, Mathf.Floor(size * width / w));
            while (s > 1f && CapsWidth(text, s) > width) s -= 1f;
            return s;
        }

        /// <summary>Draws reading text in r, at size, in colour, anchored; bold, and wrapped.</summary>
        public static void Read(Rect r, string text, float size, Color colour, TextAnchor anchor = TextAnchor.UpperLeft,
            bool bold = false, bool wrap = false)
        {
            if (string.IsNullOrEmpty(text)) return;
            GUIStyle st = ReadStyle(size, anchor, bold, wrap);
            st.normal.textColor = colour;
            GUI.Label(r, text, st);
        }

        /// <summary>How tall reading text at size is when wrapped to width.</summary>
        public static float ReadHeight(string text, float size, float width)
            => string.IsNullOrEmpty(text) ? 0f : ReadStyle(size, TextAnchor.UpperLeft, false, true).CalcHeight(new GUIContent(text), width);

        /// <summary>A whole number with its thousands grouped: 8,600.</summary>
        public static string Int(int n) => n.ToString("N0", CultureInfo.InvariantCulture);

        /// <summary>A count out of a total: 7 / 10.</summary>
        public static string Ratio(int n, int total) => Int(n) + " / " + Int(total);

        /// <summary>A distance in metres: 2,600 m.</summary>
        public static string Metres(float m) => Int(Mathf.RoundToInt(m)) + " m";
    }
}
