namespace Swing.UnityPort
{
    /// <summary>
    /// Puts an opponent's body into a pose.
    /// </summary>
    public static class SwingOpponentPose
    {
        /// <summary>Sets o's nodes up standing, in the named pose ("idle", "chase").</summary>
        public static void PrepareStanding(SwingOpponent o, string pose) => throw new System.NotImplementedException("gap");

        /// <summary>Writes o's pose to his body, weighing it by weight.</summary>
        public static void Write(SwingOpponent o, float weight) => throw new System.NotImplementedException("gap");
    }
}
