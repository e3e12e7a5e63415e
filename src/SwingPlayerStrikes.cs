namespace Swing.UnityPort
{
    /// <summary>
    /// His strikes on bodies.
    /// </summary>
    public static class SwingPlayerStrikes
    {
        /// <summary>How far up his strike throws a ragdoll, source units per second.</summary>
        public static float RagUp => SwingRagConfig.Up;
    }
}
