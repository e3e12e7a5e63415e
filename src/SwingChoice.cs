namespace Swing.UnityPort
{
    /// <summary>The story's choice screen.</summary>
    public static class SwingChoice
    {
        /// <summary>True while a choice is on screen.</summary>
        public static bool Showing { get; private set; }
    }
}
