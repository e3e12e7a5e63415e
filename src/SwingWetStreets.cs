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

        static RenderTexture _frame;

        /// <summary>Captures the frame of cam, from src, for the reflections.</summary>
        /// <remarks>Only while the streets reflect and are wet: the unfogged frame is copied for the
        /// ground's shader to mirror, with how wet the ground is and whether it shines.</remarks>
        public static void Capture(Camera cam, RenderTexture src)
        {
            float wet = On ? SwingWeather.Wetness : 0f;
            Shader.SetGlobalFloat("_SwingWet", wet);
            Shader.SetGlobalFloat("_SwingWetSheen", SwingWeather.WetSheen ? 1f : 0f);
            if (wet <= 0f || src == null) return;
            if (_frame == null || _frame.width != src.width || _frame.height != src.height)
            {
                if (_frame != null) Object.Destroy(_frame);
                _frame = new RenderTexture(src.width, src.height, 0, RenderTextureFormat.DefaultHDR) { name = "Wet Streets Frame" };
            }
            Graphics.Blit(src, _frame);
            Shader.SetGlobalTexture("_SwingWetFrame", _frame);
        }
    }
}
