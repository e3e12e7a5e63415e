namespace Swing.UnityPort
{
    /// <summary>
    /// His wanted level with the police.
    /// </summary>
    public static class SwingWanted
    {
        /// <summary>How many stars he has.</summary>
        public static int Stars { get; private set; }
        /// <summary>Seconds after a crime before a witness calls it in.</summary>
        public static float CallInAfter = 2.5f;

        /// <summary>Forgets his wanted level.</summary>
        public static void Forget() { Stars = 0; }
    }
}
