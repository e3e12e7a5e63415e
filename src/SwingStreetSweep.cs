namespace Swing.UnityPort
{
    /// <summary>
    /// Sweeps the street of what play left on it (bodies, wrecks, debris) before the title screen.
    /// </summary>
    public static class SwingStreetSweep
    {
        /// <summary>Sweeps the street.</summary>
        public static void Sweep() => throw new System.NotImplementedException("gap");
    }
}
