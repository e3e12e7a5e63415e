using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The sea round the city: where land stops, and the waves' height.
    /// </summary>
    public static class SwingOcean
    {
        /// <summary>Wave height, m. Default from SwingSettingsDialed "water.wave height".</summary>
        public static float WaveHeight = 3.25f;
        /// <summary>Swell length, m. Default from SwingSettingsDialed "water.swell length".</summary>
        public static float WaveLength = 46f;
        /// <summary>Choppiness. Default from SwingSettingsDialed "water.choppiness".</summary>
        public static float Chop = 0.9f;
        /// <summary>Wind direction, degrees. Default from SwingSettingsDialed "water.wind direction".</summary>
        public static float Wind = 120f;
        /// <summary>Wave speed. Default from SwingSettingsDialed "water.wave speed".</summary>
        public static float WaveSpeed = 0.6f;
        /// <summary>Whitecaps. Default from SwingSettingsDialed "water.whitecaps".</summary>
        public static float Foam = 0.15f;
        /// <summary>Ripples. Default from SwingSettingsDialed "water.ripples".</summary>
        public static float Ripple = 1.1f;

        /// <summary>True when the point x, z (source units) is on land rather than in the sea.</summary>
        public static bool IsLand(float x, float z)
            => Mathf.Abs(x) <= SwingTraffic.CityHalfX + Quay && Mathf.Abs(z) <= SwingTraffic.CityHalfZ + Quay;

        /// <summary>How far the land reaches past the outer streets' centre lines, source units.</summary>
        public const float Quay = 120f;
        /// <summary>The sea's rest level, world metres.</summary>
        public const float RestY = -2.0710058f;

        /// <summary>The sea's height above its rest level at x, z (world metres) now, metres: a swell
        /// of WaveLength running from the wind's bearing, with a shorter chop across it.</summary>
        public static float HeightAt(float x, float z)
        {
            float a = Wind * Mathf.Deg2Rad;
            float along = x * Mathf.Sin(a) + z * Mathf.Cos(a), across = x * Mathf.Cos(a) - z * Mathf.Sin(a);
            float k = 2f * Mathf.PI / Mathf.Max(1f, WaveLength);
            float t = Time.time * WaveSpeed * Mathf.Sqrt(9.81f * k);
            float swell = Mathf.Sin(along * k - t);
            float chop = Mathf.Sin(across * k * 2.7f - t * 1.6f) * 0.35f * Chop;
            return WaveHeight * 0.5f * (swell + chop) / (1f + 0.35f * Chop);
        }
    }
}
