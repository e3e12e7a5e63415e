namespace Swing.UnityPort
{
    /// <summary>
    /// Subtitles for what people say.
    /// </summary>
    public static class SwingSubtitle
    {
        /// <summary>Shows who says line for seconds; story lines are kept apart from the street's.</summary>
        public static void Say(string who, string line, float seconds, bool story) => throw new System.NotImplementedException("gap");
    }
}
