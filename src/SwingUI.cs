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

        /// <summary>The face text is drawn in.</summary>
        public static Font Face => throw new System.NotImplementedException("gap");

        /// <summary>Fills r with colour.</summary>
        public static void Fill(Rect r, Color colour) => throw new System.NotImplementedException("gap");

        /// <summary>A dark plate behind text in r, at alpha.</summary>
        public static void Plate(Rect r, float alpha) => throw new System.NotImplementedException("gap");

        /// <summary>Draws text in r at size, in colour, anchored, bold or not.</summary>
        public static void Text(Rect r, string text, float size, Color colour, TextAnchor anchor, bool bold = false)
            => throw new System.NotImplementedException("gap");

        /// <summary>How wide text is at size, bold or not.</summary>
        public static float Width(string text, float size, bool bold) => throw new System.NotImplementedException("gap");

        /// <summary>A button prompt centred at x, y: the button's glyph and what it does, in colour.</summary>
        public static void Prompt(float x, float y, string key, string text, Color colour = default)
            => throw new System.NotImplementedException("gap");

        /// <summary>A hint line at y: the text in colour at alpha, at size.</summary>
        public static void HintLine(float y, string text, Color colour, float alpha, float size)
            => throw new System.NotImplementedException("gap");
    }
}
