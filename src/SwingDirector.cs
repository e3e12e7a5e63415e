namespace Swing.UnityPort
{
    /// <summary>The director: the replay editor that plays a recorded take back to cut.</summary>
    public static class SwingDirector
    {
        /// <summary>True while the director owns the screen.</summary>
        public static bool On { get; private set; }

        /// <summary>Opens a recorded take; fromMenu when the menu asked for it.</summary>
        public static void OpenTake(string file, bool fromMenu) => throw new System.NotImplementedException("gap");
    }
}
