using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Wet streets: puddles and reflections on the ground, from a capture of the frame.
    /// </summary>
    public static class SwingWetStreets
    {
        /// <summary>True while the streets reflect. Default from SwingSettingsDialed "weather.street reflections".</summary>
        public static bool On = true;

        /// <summary>Captures the frame of cam, from src, for the reflections.</summary>
        public static void Capture(Camera cam, RenderTexture src) => throw new System.NotImplementedException("gap");
    }
}
