namespace Swing.UnityPort
{
    /// <summary>
    /// The tutorial, teaching the moves at the start.
    /// </summary>
    public static class SwingTutorial
    {
        /// <summary>True while it runs.</summary>
        public static bool Running { get; private set; }
    }
}
