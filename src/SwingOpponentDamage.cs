namespace Swing.UnityPort
{
    /// <summary>
    /// Hits on opponents: the knock, the push up, the damage, and who it counts for.
    /// </summary>
    public static class SwingOpponentDamage
    {
        /// <summary>How much an opponent's ragdoll bounces, 1 for full. Default from
        /// SwingSettingsDialed "game.enemy toughness" (20 percent).</summary>
        public static float Toughness = 0.2f;
        /// <summary>How much a knocked body's slide speed varies, percent.</summary>
        public static float SlideSpread = 20f;

        /// <summary>Hits o along nx, nz with force and up. by is the man who did it (null: him or the
        /// world); damage is how much (null: from the force); world when no one is to blame; part
        /// the body part (-1 any); bullet for a round.</summary>
        public static void Hit(SwingOpponent o, float nx, float nz, float force, float up, SwingOpponent by = null,
            float? damage = null, bool world = false, int part = -1, bool bullet = false)
            => throw new System.NotImplementedException("gap");

        /// <summary>The damage a hit of force and up does to o (null: any man).</summary>
        public static float HitDamage(float force, float up, SwingOpponent o = null)
            => throw new System.NotImplementedException("gap");
    }
}
