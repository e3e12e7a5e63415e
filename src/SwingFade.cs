namespace Swing.UnityPort
{
    /// <summary>The full-screen fade to black.</summary>
    public static class SwingFade
    {
        /// <summary>How black the screen is, 0 to 1.</summary>
        public static float Alpha { get; private set; }
    }
}
