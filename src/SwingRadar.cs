namespace Swing.UnityPort
{
    /// <summary>
    /// The minimap in the corner, and the speedometer beside it.
    /// </summary>
    public static class SwingRadar
    {
        /// <summary>True while the minimap shows.</summary>
        public static bool Shown = true;
        /// <summary>True while the speedometer shows.</summary>
        public static bool SpeedoShown = true;
    }
}
