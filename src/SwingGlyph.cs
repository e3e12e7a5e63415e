using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Draws button glyphs and whole prompts (glyph and verb) with IMGUI.</summary>
    public static class SwingGlyph
    {
        /// <summary>Draws one button's glyph centred on at, or the key when no pad is in use.</summary>
        public static void Draw(Vector2 at, SwingBtn pad, string key, SwingGesture gesture, Vector2 dir, float alpha, float progress = -1f) => throw new System.NotImplementedException("gap");

        /// <summary>The width, in pixels, of one button's glyph.</summary>
        public static float Width(SwingBtn pad, string key) => throw new System.NotImplementedException("gap");

        /// <summary>The size of a whole prompt.</summary>
        public static Vector2 PromptSize(SwingAsk ask) => throw new System.NotImplementedException("gap");

        /// <summary>Draws a whole prompt centred on at; returns the box it took, for the mouse.</summary>
        public static Rect Prompt(Vector2 at, SwingAsk ask) => throw new System.NotImplementedException("gap");
    }
}
