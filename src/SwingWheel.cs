namespace Swing.UnityPort
{
    /// <summary>
    /// The ability wheel as the HUD sees it.
    /// </summary>
    public static class SwingWheel
    {
        /// <summary>True while the wheel is up.</summary>
        public static bool Up => SwingAbilityWheel.Open;
    }
}
