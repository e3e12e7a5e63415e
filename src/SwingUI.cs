using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The game's on-screen look: its colours, its scale, and plain drawing of fills, plates,
    /// text and button prompts.
    /// </summary>
    public static class SwingUI
    {
        /// <summary>The UI's size, 1 for as designed.</summary>
        public static float Scale = 1f;
        /// <summary>Screen pixels per design pixel (a 1080-high design), times Scale.</summary>
        public static float K => Screen.height / 1080f * Scale;

        /// <summary>The palette.</summary>
        public static readonly Color Black = new Color(0f, 0f, 0f), White = new Color(1f, 1f, 1f),
            Paper = new Color(0.93f, 0.91f, 0.86f), Ink = new Color(0.08f, 0.08f, 0.09f),
            Dim = new Color(0.55f, 0.56f, 0.6f), HeroC = new Color(0.25f, 0.55f, 1f),
            VillainC = new Color(0.9f, 0.2f, 0.25f), GoodC = new Color(0.35f, 0.72f, 0.4f),
            DangerC = new Color(0.92f, 0.26f, 0.21f);

        static GUIStyle _text;

        /// <summary>The face text is drawn in: the lettering face.</summary>
        public static Font Face => SwingType.Lettering;

        /// <summary>Fills r with colour.</summary>
        public static void Fill(Rect r, Color colour) => SwingInk.Fill(r, colour);

        /// <summary>A dark plate behind text in r, at alpha.</summary>
        public static void Plate(Rect r, float alpha)
        {
            if (alpha <= 0f) return;
            Fill(r, new Color(Ink.r, Ink.g, Ink.b, Mathf.Clamp01(alpha)));
        }

        static GUIStyle TextStyle(float size, TextAnchor anchor, bool bold)
        {
            if (_text == null) _text = new GUIStyle { clipping = TextClipping.Overflow, wordWrap = false, richText = false };
            _text.font = Face;
            // Sizes are design pixels, put on the screen by K like every measure here.
            _text.fontSize = Mathf.Max(1, Mathf.RoundToInt(size * K));
            _text.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            _text.alignment = anchor;
            return _text;
        }

        /// <summary>Draws text in r at size, in colour, anchored, bold or not.</summary>
        public static void Text(Rect r, string text, float size, Color colour, TextAnchor anchor, bool bold = false)
        {
            if (string.IsNullOrEmpty(text)) return;
            GUIStyle st = TextStyle(size, anchor, bold);
            st.normal.textColor = colour;
            GUI.Label(r, text, st);
        }

        /// <summary>How wide text is at size, bold or not.</summary>
        public static float Width(string text, float size, bool bold)
            => string.IsNullOrEmpty(text) ? 0f : TextStyle(size, TextAnchor.MiddleLeft, bold).CalcSize(new GUIContent(text)).x;

        /// <summary>A button prompt centred at x, y: the button's glyph and what it does, in colour.</summary>
        public static void Prompt(float x, float y, string key, string text, Color colour = default)
        {
            // No colour given means the prompt's own white.
            if (colour.a <= 0f) colour = White;
            float gw = SwingGlyph.KeyWidth(key), gap = 12f * K, tw = Width(text, 24f, true);
            float left = x - (gw + gap + tw) * 0.5f;
            SwingGlyph.DrawKey(new Vector2(left + gw * 0.5f, y), key, colour);
            Text(new Rect(left + gw + gap, y - 20f * K, tw + 4f, 40f * K), text, 24f, colour, TextAnchor.MiddleLeft, true);
        }

        /// <summary>A hint line at y: the text in colour at alpha, at size.</summary>
        public static void HintLine(float y, string text, Color colour, float alpha, float size)
        {
            if (alpha <= 0f || string.IsNullOrEmpty(text)) return;
            float w = Width(text, size, false) + 48f * K, h = size * 1.6f * K;
            var r = new Rect((Screen.width - w) * 0.5f, y, w, h);
            // The line sits on a paper band so dark ink reads over any scene.
            Fill(r, new Color(Paper.r, Paper.g, Paper.b, 0.9f * alpha));
            Text(r, text, size, new Color(colour.r, colour.g, colour.b, colour.a * alpha), TextAnchor.MiddleCenter);
        }
    }
}
