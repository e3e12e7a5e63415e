namespace Swing.UnityPort
{
    /// <summary>
    /// The studio's ident, shown before the title screen.
    /// </summary>
    public static class SwingStudioIdent
    {
        /// <summary>True while it shows.</summary>
        public static bool Up { get; private set; }
    }
}
