namespace Swing.UnityPort
{
    /// <summary>
    /// Toasts: short notes at the top of the screen.
    /// </summary>
    public static class SwingToast
    {
        /// <summary>How a note reads.</summary>
        public enum Rank { Info, Bad }

        /// <summary>Shows text of rank for seconds; a new note with the same key replaces the old.</summary>
        public static void Say(string text, Rank rank, float seconds, string key) => throw new System.NotImplementedException("gap");

        /// <summary>Takes every note down.</summary>
        public static void Forget() => throw new System.NotImplementedException("gap");
    }
}
