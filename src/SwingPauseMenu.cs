namespace Swing.UnityPort
{
    /// <summary>
    /// The pause menu, over the game when he presses escape or start.
    /// </summary>
    public static class SwingPauseMenu
    {
        /// <summary>True while the pause menu is up.</summary>
        public static bool Up { get; private set; }
        /// <summary>True while it shows (up, or still fading).</summary>
        public static bool Showing => Up;
        /// <summary>True while the room's page of it is up.</summary>
        public static bool RoomUp { get; private set; }
        /// <summary>True while it wants the escape key for itself.</summary>
        public static bool TakesEscape => Up;

        /// <summary>Closes it and goes back to the game; nothing happens when it is down.</summary>
        public static void Resume()
        {
            if (!Up) return;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Escape pressed while it is up: back one page, or closed.</summary>
        public static void Escape() => throw new System.NotImplementedException("gap");
    }
}
