using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The menus' boxes: the paper panel, its frame, the arrows, and pixel snapping.</summary>
    public static class SwingBox
    {
        static Texture2D _ground;

        /// <summary>Rounds r to whole pixels.</summary>
        public static Rect Snap(Rect r)
        {
            float x = Mathf.Round(r.x), y = Mathf.Round(r.y);
            return new Rect(x, y, Mathf.Round(r.xMax) - x, Mathf.Round(r.yMax) - y);
        }

        /// <summary>Draws the frame around the whole screen of a menu.</summary>
        public static void Frame()
        {
            float k = SwingUI.K;
            // A thin rule inset from the screen's edge, as far in as the menus' own margin is
            // from the corner.
            float m = Mathf.Round(20f * k), t = Mathf.Max(1f, Mathf.Round(2f * k));
            SwingInk.Outline(new Rect(m, m, Screen.width - 2f * m, Screen.height - 2f * m), t,
                new Color(SwingUI.White.r, SwingUI.White.g, SwingUI.White.b, 0.35f));
        }

        /// <summary>Draws a panel box at r.</summary>
        public static void Draw(Rect r, float alpha, bool lit)
        {
            if (alpha <= 0f) return;
            Rect s = Snap(r);
            SwingInk.Fill(s, new Color(SwingUI.Ink.r, SwingUI.Ink.g, SwingUI.Ink.b, 0.96f * alpha));
            // A lit box is edged in paper; an unlit one in a faint white.
            Color edge = lit ? SwingUI.Paper : SwingUI.White;
            edge.a = (lit ? 1f : 0.4f) * alpha;
            SwingInk.Outline(s, Mathf.Max(1f, Mathf.Round(2f * SwingUI.K)), edge);
        }

        /// <summary>Draws a value arrow at tip pointing along dir.</summary>
        public static void Arrow(Vector2 tip, Vector2 dir, float size, Color c)
        {
            if (size <= 0f || dir.sqrMagnitude < 1e-6f) return;
            // The triangle is laid as one-pixel strips across its axis, from the tip back, each
            // twice as long as its distance from the tip.
            bool across = Mathf.Abs(dir.x) >= Mathf.Abs(dir.y);
            float sign = across ? Mathf.Sign(dir.x) : Mathf.Sign(dir.y);
            int n = Mathf.Max(1, Mathf.RoundToInt(size));
            for (int i = 0; i < n; i++)
            {
                float back = i + 1f, half = back;
                if (across)
                    SwingInk.Fill(new Rect(tip.x - sign * back - (sign > 0 ? 0f : 1f), tip.y - half, 1f, half * 2f), c);
                else
                    SwingInk.Fill(new Rect(tip.x - half, tip.y - sign * back - (sign > 0 ? 0f : 1f), half * 2f, 1f), c);
            }
        }

        /// <summary>Draws the ground texture over r.</summary>
        public static void Ground(Rect r, float alpha)
        {
            if (alpha <= 0f) return;
            // This build has no ground art: a blank placeholder texture stands in for it.
            if (_ground == null) _ground = new Texture2D(4, 4) { name = "Ground", hideFlags = HideFlags.HideAndDontSave };
            Color was = GUI.color;
            GUI.color = new Color(was.r, was.g, was.b, was.a * alpha);
            GUI.DrawTexture(r, _ground);
            GUI.color = was;
        }
    }
}
