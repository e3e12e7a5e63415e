using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The chapter title card: its heading and title over the screen.
    /// </summary>
    public static class SwingTitleCard
    {
        static int _paintedFrame = -10;

        /// <summary>True while a card shows: one was painted, not faded out, this frame or the last.</summary>
        public static bool Up => Time.frameCount - _paintedFrame <= 1 && Time.frameCount >= _paintedFrame;

        /// <summary>Paints a card: heading, title, a line under (null for none), faded by alpha, over ground.</summary>
        public static void Paint(string heading, string title, string under, float alpha, Color ground)
        {
            if (alpha <= 0.001f) return;
            _paintedFrame = Time.frameCount;
            float W = Screen.width, H = Screen.height, k = SwingUI.K;
            SwingInk.Fill(new Rect(0f, 0f, W, H), new Color(ground.r, ground.g, ground.b, alpha));
            Color paper = new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, alpha);
            float m = 120f * k;
            SwingType.Caps(new Rect(m, H * 0.5f - 110f * k, W - 2f * m, 40f * k), heading, 32f, paper, TextAnchor.MiddleCenter);
            float size = SwingType.Fit(title, 96f, W - 2f * m);
            SwingType.Caps(new Rect(m, H * 0.5f - 60f * k, W - 2f * m, 110f * k), title, size, new Color(1f, 1f, 1f, alpha), TextAnchor.MiddleCenter);
            if (!string.IsNullOrEmpty(under))
                SwingType.Read(new Rect(m, H * 0.5f + 60f * k, W - 2f * m, 40f * k), under, 28f, paper, TextAnchor.MiddleCenter);
        }
    }
}
