using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// How the frame is drawn: its render scale, the shadow distance, and whether the fog is its
    /// own pass after the scene.
    /// </summary>
    public static class SwingRenderPath
    {
        /// <summary>The render scale, 1 for full. Default from SwingSettingsDialed "game.render scale · 1.0 = full".</summary>
        public static float RenderScale = 1f;
        /// <summary>How far shadows are drawn, m (0 off). Default from SwingSettingsDialed "perf.shadow distance".</summary>
        public static float ShadowFar = 500f;
        /// <summary>True while the fog is drawn as a pass after the scene.</summary>
        public static bool FogIsPostPass => true;

        static float _sentScale = -1f, _sentShadow = -1f;

        /// <summary>Puts back the quality settings' floors that the game relies on.</summary>
        public static void ReassertQualityFloors()
        {
            // A quality level brings its own shadow distance; the game's setting is put over it.
            QualitySettings.shadowDistance = Mathf.Max(0f, ShadowFar);
            ScalableBufferManager.ResizeBuffers(RenderScale, RenderScale);
            _sentScale = RenderScale;
            _sentShadow = ShadowFar;
        }

        /// <summary>Each frame: hands the render scale and shadow distance to the engine when they changed.</summary>
        public static void Sync()
        {
            if (Mathf.Approximately(_sentScale, RenderScale) && Mathf.Approximately(_sentShadow, ShadowFar)) return;
            ReassertQualityFloors();
        }
    }
}
