using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The menus' own drawn controls: a word button and a scroll bar, in the settings look.
    /// </summary>
    public static class SwingMenu
    {
        /// <summary>Draws a button with its word in r: lit when selected, dimmed when not enabled,
        /// faded by alpha.</summary>
        public static void Button(Rect r, string word, bool selected, bool enabled, float alpha)
        {
            if (alpha <= 0f) return;
            Rect s = SwingBox.Snap(r);
            float k = SwingUI.K;
            // Selected reads as paper with ink on it; otherwise ink with a white edge.
            if (selected) SwingInk.Fill(s, new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, alpha));
            else SwingInk.Outline(s, Mathf.Max(1f, Mathf.Round(2f * k)), new Color(1f, 1f, 1f, 0.4f * alpha));
            Color ink = selected ? SwingUI.Black : SwingUI.White;
            ink.a = alpha * (enabled ? 1f : 0.45f);
            float size = SwingType.Fit(word, 36f, s.width - 24f * k);
            SwingType.Caps(s, word, size, ink, TextAnchor.MiddleCenter);
        }

        /// <summary>Draws a scroll bar in r: at is how far down the list is (0 to 1), shown the
        /// part of it in view (0 to 1), faded by alpha.</summary>
        public static void Scroll(Rect r, float at, float shown, float alpha)
        {
            if (alpha <= 0f) return;
            float w = Mathf.Max(2f, Mathf.Round(r.width * 0.3f));
            var track = new Rect(r.center.x - w * 0.5f, r.y, w, r.height);
            SwingInk.Fill(track, new Color(1f, 1f, 1f, 0.16f * alpha));
            // The thumb is the part in view, never shorter than the bar is wide.
            float th = Mathf.Max(r.width, r.height * Mathf.Clamp01(shown));
            float y = r.y + (r.height - th) * Mathf.Clamp01(at);
            SwingInk.Fill(new Rect(r.x, y, r.width, th), new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, alpha));
        }
    }
}
