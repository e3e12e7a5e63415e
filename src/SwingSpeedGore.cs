namespace Swing.UnityPort
{
    /// <summary>
    /// What speed does to a body he hits.
    /// </summary>
    public static class SwingSpeedGore
    {
        /// <summary>The speed from which a hit obliterates, m/s. Default from SwingSettingsDialed
        /// "game.speed obliterates from".</summary>
        public static float FromSpeed = 7f;
    }
}
