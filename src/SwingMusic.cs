using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The score: it plays while music is on and nothing hushes it, and swells with the fighting.
    /// </summary>
    public static class SwingMusic
    {
        /// <summary>True while music plays. Default from SwingSettingsDialed "volume.music".</summary>
        public static bool On = true;
        /// <summary>The music's level, in dB. Default from SwingSettingsDialed "volume.music level".</summary>
        public static float TrimDb = -3f;
        /// <summary>How far the music dips while a TV talks, in dB.</summary>
        public static float UnderTvDb = -16f;
        /// <summary>True while each new track shows its name. Default from SwingSettingsDialed
        /// "volume.show track names".</summary>
        public static bool ShowNames = true;
        /// <summary>True while a scene wants quiet: the music holds off.</summary>
        public static bool Hush;

        /// <summary>Tells the score there was fighting at at, weighing amount (0 to 1).</summary>
        public static void Fight(float amount, Vector3 at)
        {
            // The fight's heat cools by a tenth a second since the last word of it.
            float now = Time.unscaledTime;
            _heat = Mathf.Clamp01(Mathf.Max(0f, _heat - (now - _heatAt) * 0.1f) + Mathf.Max(0f, amount));
            _heatAt = now;
        }

        static float _heat, _heatAt;

        /// <summary>How hot the fighting is now, 0 to 1: what the score swells with.</summary>
        public static float Heat => Mathf.Max(0f, _heat - (Time.unscaledTime - _heatAt) * 0.1f);
    }
}
