namespace Swing.UnityPort
{
    /// <summary>
    /// What the city's people wear.
    /// </summary>
    public static class SwingNpcWardrobe
    {
        /// <summary>A piece of gear worn over the clothes.</summary>
        public enum Gear { Cap }
    }
}
