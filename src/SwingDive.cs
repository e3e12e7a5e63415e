namespace Swing.UnityPort
{
    /// <summary>His dive into water.</summary>
    public static class SwingDive
    {
        /// <summary>True once a dive is committed and can't be turned into a run on the water.</summary>
        public static bool Committed { get; private set; }
    }
}
