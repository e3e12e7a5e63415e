using System.Text;

namespace Swing.UnityPort
{
    /// <summary>
    /// The button names on prompts: the pad's glyphs while a pad is in hand, the keys otherwise.
    /// </summary>
    public static class SwingPrompt
    {
        /// <summary>True while a pad is in hand, so prompts show its glyphs.</summary>
        public static bool Pad;
        /// <summary>True while the prompts show a PlayStation pad's buttons: chosen so in the
        /// settings' button style (2), or, on auto (0), while the pad in hand is one.</summary>
        public static bool PlayStation => ButtonsRow == 2 || ButtonsRow == 0 && PadIsPlayStation;
        /// <summary>The button style: 0 auto, 1 Xbox, 2 PlayStation.</summary>
        public static int ButtonsRow = 0;

        /// <summary>True when the pad connected names itself a PlayStation one.</summary>
        static bool PadIsPlayStation
        {
            get
            {
                var pad = UnityEngine.InputSystem.Gamepad.current;
                string n = pad != null ? pad.displayName ?? "" : "";
                return n.IndexOf("PlayStation", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || n.IndexOf("DualShock", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || n.IndexOf("DualSense", System.StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>The right trigger's glyph.</summary>
        public const string RT = "RT";
        /// <summary>The accept button: A on a pad, ENTER on keys.</summary>
        public static string Accept => Key("A", "ENTER");
        /// <summary>The back button: B on a pad, ESC on keys.</summary>
        public static string Back => Key("B", "ESC");

        /// <summary>The pad's glyph while a pad is in hand, else the key.</summary>
        public static string Key(string pad, string keys) => Pad ? pad : keys;

        /// <summary>The text with each {pad|keys} token replaced by the one in hand.</summary>
        public static string Say(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) return text;
            var sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                int open = text.IndexOf('{', i), close = open < 0 ? -1 : text.IndexOf('}', open);
                if (open < 0 || close < 0) { sb.Append(text, i, text.Length - i); break; }
                sb.Append(text, i, open - i);
                string inner = text.Substring(open + 1, close - open - 1);
                int bar = inner.IndexOf('|');
                sb.Append(bar < 0 ? inner : Key(inner.Substring(0, bar), inner.Substring(bar + 1)));
                i = close + 1;
            }
            return sb.ToString();
        }
    }
}
