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

        /// <summary>Puts back the quality settings' floors that the game relies on.</summary>
        public static void ReassertQualityFloors() => throw new System.NotImplementedException("gap");
    }
}
