using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The teaching box: a title, one or two button asks and a line of how.
    /// </summary>
    public static class SwingTeachBox
    {
        /// <summary>Draws the box: title, the first and second asks (default for none), and how.</summary>
        public static void Draw(string title, SwingAsk first, SwingAsk second, string how)
        {
            float k = SwingUI.K, W = Screen.width, H = Screen.height;
            float w = Mathf.Max(SwingUI.Width(title, 30f, true), SwingUI.Width(how, 20f, false)) + 80f * k;
            w = Mathf.Max(w, 520f * k);
            float h = (first.None && second.None ? 110f : 160f) * k;
            var box = new Rect((W - w) * 0.5f, H * 0.68f, w, h);
            SwingUI.Plate(box, 0.72f);
            SwingUI.Text(new Rect(box.x, box.y + 12f * k, box.width, 40f * k), title, 30f, SwingUI.Paper, TextAnchor.MiddleCenter, true);
            float y = box.y + 76f * k;
            if (!first.None || !second.None)
            {
                // Two asks sit side by side; one sits in the middle.
                float gap = 40f * k;
                float a = first.None ? 0f : SwingGlyph.PromptSize(first).x, b = second.None ? 0f : SwingGlyph.PromptSize(second).x;
                float x = W * 0.5f - (a + b + (a > 0f && b > 0f ? gap : 0f)) * 0.5f;
                if (a > 0f) { SwingGlyph.Prompt(new Vector2(x + a * 0.5f, y), first); x += a + gap; }
                if (b > 0f) SwingGlyph.Prompt(new Vector2(x + b * 0.5f, y), second);
                y += 50f * k;
            }
            SwingUI.Text(new Rect(box.x, y - 14f * k, box.width, 30f * k), how, 20f, SwingUI.Dim, TextAnchor.MiddleCenter);
        }
    }
}
