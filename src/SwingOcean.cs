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
        public static bool IsLand(float x, float z) => throw new System.NotImplementedException("gap");

        /// <summary>The sea's height above its rest level at x, z now.</summary>
        public static float HeightAt(float x, float z) => throw new System.NotImplementedException("gap");
    }
}
