namespace Swing.UnityPort
{
    /// <summary>
    /// Stops the show for a lesson: the game holds still on one move, with its button, what to do
    /// and how, until he does it.
    /// </summary>
    public static class SwingStopShow
    {
        /// <summary>True while the show is stopped.</summary>
        public static bool Holding { get; private set; }

        /// <summary>Stops the show on a move: its button, what and how, marked where mark says (null, or a null answer: nowhere).</summary>
        public static void Hold(string key, string what, string how, System.Func<UnityEngine.Vector3?> mark)
            => throw new System.NotImplementedException("gap");

        /// <summary>Lets the show go on, saying why in the log.</summary>
        public static void Release(string why)
        {
            if (!Holding) return;
            throw new System.NotImplementedException("gap");
        }
    }
}
