namespace Swing.UnityPort
{
    /// <summary>
    /// The coast: where land meets the sea.
    /// </summary>
    public static class SwingShoreline
    {
        /// <summary>Goes up each time the coast changes, so those who cache it know.</summary>
        public static int Version { get; private set; }
    }
}
