using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The minimap in the corner, and the speedometer beside it.
    /// </summary>
    public static class SwingRadar
    {
        const float U = 6.76f;
        /// <summary>How much of the city the minimap shows across, source units.</summary>
        const float Across = 2400f;

        /// <summary>True while the minimap shows.</summary>
        public static bool Shown = true;
        /// <summary>True while the speedometer shows.</summary>
        public static bool SpeedoShown = true;

        static Rect Box => new Rect(Mathf.Round(24f * SwingUI.K), Screen.height - Mathf.Round(24f * SwingUI.K) - 220f * SwingUI.K,
                                    220f * SwingUI.K, 220f * SwingUI.K);

        /// <summary>The map around him in the bottom left corner, north up, with him in the middle.</summary>
        internal static void Draw(SwingPlayerMotor motor)
        {
            Rect box = Box;
            SwingUI.Plate(box, 0.6f);
            if (SwingMap.Ensure())
            {
                Vector3 p = motor.transform.position * U;
                Vector2 c = SwingMap.WorldToMap01(p.x, p.z);
                float fw = Across / Mathf.Max(1f, SwingMap.MaxX - SwingMap.MinX), fh = Across / Mathf.Max(1f, SwingMap.MaxZ - SwingMap.MinZ);
                // Texture rows run from the south, map fractions from the north.
                GUI.DrawTextureWithTexCoords(box, SwingMap.StreetNoir, new Rect(c.x - fw * 0.5f, 1f - c.y - fh * 0.5f, fw, fh), false);
                if (SwingWaypoint.Active)
                {
                    Vector2 d = (SwingWaypoint.Target - new Vector2(p.x, p.z)) / Across;
                    var at = new Vector2(box.center.x + Mathf.Clamp(d.x, -0.5f, 0.5f) * box.width, box.center.y - Mathf.Clamp(d.y, -0.5f, 0.5f) * box.height);
                    SwingInk.Fill(new Rect(at.x - 4f, at.y - 4f, 8f, 8f), new Color(0.36f, 0.76f, 1f));
                }
            }
            SwingInk.Fill(new Rect(box.center.x - 3f, box.center.y - 3f, 6f, 6f), SwingUI.White);
            SwingInk.Outline(box, Mathf.Max(1f, Mathf.Round(2f * SwingUI.K)), new Color(1f, 1f, 1f, 0.4f));
        }

        /// <summary>His speed beside the minimap, in km/h.</summary>
        internal static void DrawSpeed(SwingPlayerMotor motor)
        {
            Rect box = Box;
            float kmh = motor.Velocity.magnitude * 3.6f;
            SwingUI.Text(new Rect(box.xMax + 12f * SwingUI.K, box.yMax - 40f * SwingUI.K, 200f * SwingUI.K, 40f * SwingUI.K),
                Mathf.RoundToInt(kmh) + " KM/H", 26f, SwingUI.White, TextAnchor.MiddleLeft, true);
        }
    }
}
