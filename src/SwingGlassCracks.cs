namespace Swing.UnityPort
{
    /// <summary>Cracks that spread across glass from a round's hole.</summary>
    public static class SwingGlassCracks
    {
        /// <summary>The kind of round, which sets the crack's size.</summary>
        public enum Round { Pistol, Rifle }

        /// <summary>How far cracks have grown at a fraction of their growth time, 0 to 1.</summary>
        public static float Growth(float t)
        {
            // Fast at the hole, slowing as they reach out: an ease out.
            float u = t < 0f ? 0f : t > 1f ? 1f : t;
            float v = 1f - u;
            return 1f - v * v * v;
        }
    }
}
