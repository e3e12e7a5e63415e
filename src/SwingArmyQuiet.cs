namespace Swing.UnityPort
{
    /// <summary>Whether the quiet between the army's waves is off, so nothing else may start.</summary>
    public static class SwingArmyQuiet
    {
        /// <summary>True while the army's quiet is off: the news holds its stories.</summary>
        public static bool IsOff { get; set; }
    }
}
