using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// How opponents look.
    /// </summary>
    public static class SwingOpponentVisual
    {
        /// <summary>The skin tones the looks cycle through, light to dark.</summary>
        static readonly Color[] Tones =
        {
            new Color(0.93f, 0.78f, 0.66f), new Color(0.84f, 0.65f, 0.5f), new Color(0.69f, 0.5f, 0.36f),
            new Color(0.55f, 0.38f, 0.26f), new Color(0.4f, 0.27f, 0.18f), new Color(0.28f, 0.19f, 0.13f),
        };

        /// <summary>The skin tone of look skin.</summary>
        public static Color SkinTone(int skin) => Tones[((skin % Tones.Length) + Tones.Length) % Tones.Length];
    }
}
