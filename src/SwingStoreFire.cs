namespace Swing.UnityPort
{
    /// <summary>
    /// The store fire: a burning shop with people inside.
    /// </summary>
    public static class SwingStoreFire
    {
        /// <summary>True while it runs.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while it holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Running;
    }
}
