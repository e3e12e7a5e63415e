using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The compass at the top of the screen: its bar, its line, and the news it says.</summary>
    public static class SwingCompass
    {
        /// <summary>The compass bar (display.compass bar = 0).</summary>
        public static bool StripOn = false;
        /// <summary>The compass line (the row's Def is 1).</summary>
        public static bool LineOn = true;

        /// <summary>What the compass says now, in which colour, until when (unscaled time).</summary>
        static string _line;
        static Color _lineColour;
        static float _lineUntil;

        static readonly string[] Points = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

        /// <summary>Says a line on the compass for the given seconds.</summary>
        public static void Say(string line, Color colour, float seconds)
        {
            _line = line;
            _lineColour = colour;
            _lineUntil = Time.unscaledTime + seconds;
        }

        /// <summary>The bar at y: the points of the compass that lie within 90° of where the camera faces.</summary>
        internal static float DrawStrip(float y)
        {
            float W = Screen.width, k = SwingUI.K, w = 640f * k, h = Mathf.Round(36f * k);
            var bar = new Rect(Mathf.Round((W - w) * 0.5f), y, w, h);
            SwingUI.Plate(bar, 0.45f);
            var cam = Camera.main;
            float yaw = cam ? cam.transform.eulerAngles.y : 0f;
            for (int i = 0; i < Points.Length; i++)
            {
                float off = Mathf.DeltaAngle(yaw, i * 45f);
                if (Mathf.Abs(off) > 90f) continue;
                float x = bar.center.x + off / 90f * (w * 0.5f);
                SwingUI.Text(new Rect(x - 30f * k, y, 60f * k, h), Points[i], i % 2 == 0 ? 24f : 18f, SwingUI.White, TextAnchor.MiddleCenter, true);
            }
            SwingInk.Fill(new Rect(bar.center.x - 1f, bar.yMax - 6f * k, 2f, 6f * k), SwingUI.Paper);
            return bar.yMax + Mathf.Round(6f * k);
        }

        /// <summary>The line the compass was told to say, at y, while it lasts.</summary>
        internal static float DrawLine(float y)
        {
            if (string.IsNullOrEmpty(_line) || Time.unscaledTime > _lineUntil) return y;
            float k = SwingUI.K, h = Mathf.Round(32f * k);
            SwingUI.Text(new Rect(0f, y, Screen.width, h), _line, 24f, _lineColour, TextAnchor.MiddleCenter, true);
            return y + h + Mathf.Round(6f * k);
        }
    }
}
