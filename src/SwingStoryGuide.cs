namespace Swing.UnityPort
{
    /// <summary>
    /// The story's guide: it runs the chapters, says where he is in them, and plays from a chapter.
    /// </summary>
    public static class SwingStoryGuide
    {
        /// <summary>How many chapters the story has.</summary>
        public static int ChapterCount => throw new System.NotImplementedException("gap");
        /// <summary>The chapter he is in.</summary>
        public static int ChapterNow { get; private set; }
        /// <summary>True while someone in the story is talking to him.</summary>
        public static bool Talking { get; private set; }
        /// <summary>True while the street crimes belong in the story now.</summary>
        public static bool CrimesBelong { get; private set; }
        /// <summary>True once the story is past the course.</summary>
        public static bool PastCourse { get; private set; }
        /// <summary>The story's car, his; null when there is none.</summary>
        public static SwingTraffic.Car HisCar { get; private set; }

        /// <summary>Begins the story, the opening's TV (null if none) on.</summary>
        public static void Begin(SwingScreen tv) => throw new System.NotImplementedException("gap");

        /// <summary>The name of chapter.</summary>
        public static string ChapterName(int chapter) => throw new System.NotImplementedException("gap");

        /// <summary>Why he can't play from chapter now; empty when he can.</summary>
        public static string PlayFromBlocked(int chapter) => throw new System.NotImplementedException("gap");

        /// <summary>Plays the story from chapter.</summary>
        public static void PlayFrom(int chapter) => throw new System.NotImplementedException("gap");

        /// <summary>Puts the story away before the title screen.</summary>
        public static void PutAway() => throw new System.NotImplementedException("gap");
    }
}
