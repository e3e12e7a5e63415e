namespace Swing.UnityPort
{
    /// <summary>
    /// The teaching box: a title, one or two button asks and a line of how.
    /// </summary>
    public static class SwingTeachBox
    {
        /// <summary>Draws the box: title, the first and second asks (default for none), and how.</summary>
        public static void Draw(string title, SwingAsk first, SwingAsk second, string how) => throw new System.NotImplementedException("gap");
    }
}
