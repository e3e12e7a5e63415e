namespace Swing.UnityPort
{
    /// <summary>Cracks that spread across glass from a round's hole.</summary>
    public static class SwingGlassCracks
    {
        /// <summary>The kind of round, which sets the crack's size.</summary>
        public enum Round { Pistol, Rifle }

        /// <summary>How far cracks have grown at a fraction of their growth time, 0 to 1.</summary>
        public static float Growth(float t) => throw new System.NotImplementedException("gap");
    }
}
