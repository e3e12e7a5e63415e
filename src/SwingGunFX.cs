namespace Swing.UnityPort
{
    /// <summary>The guns' effects: flashes, smoke and spent cases.</summary>
    public static class SwingGunFX
    {
        /// <summary>True when the effects throw the spent cases themselves, with their own sound.</summary>
        public static bool ThrowsCases { get; private set; }
    }
}
