namespace Swing.UnityPort
{
    /// <summary>
    /// The story's questions: how he sees himself, asked after what he did, and the way back it offers.
    /// </summary>
    public static class SwingStoryAsk
    {
        /// <summary>How far his record must swing against his side before he is asked.</summary>
        public static float Swing = 25f;
        /// <summary>Seconds of play at least between questions.</summary>
        public static float Apart = 180f;
        /// <summary>Seconds after the deed before he is asked.</summary>
        public static float Delay = 1.5f;

        /// <summary>The words for a delay of v seconds.</summary>
        public static string DelayName(float v) => v.ToString("0.0") + " s";

        /// <summary>The side he took in the opening: SwingStoryOpening.Hero or .Villain, 0 before.</summary>
        public static int Side { get; private set; }

        /// <summary>True when answering kind with side offers a way back: he still sees himself as
        /// the hero after he killed (1) or hurt (2) someone.</summary>
        public static bool OffersWayBack(int kind, int side) => side == SwingStoryOpening.Hero && (kind == 1 || kind == 2);

        /// <summary>Sets his side from the opening's answer.</summary>
        public static void Opening(int side) { Side = side; }
    }
}
