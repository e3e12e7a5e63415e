using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The story's guide: it runs the chapters, says where he is in them, and plays from a chapter.
    /// </summary>
    public static class SwingStoryGuide
    {
        /// <summary>How many chapters the story has.</summary>
        public static int ChapterCount => Names.Length;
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

        /// <summary>Begins the story, the opening's TV (null if none) on: its first chapter, with
        /// what the save already holds of the course.</summary>
        public static void Begin(SwingScreen tv)
        {
            ChapterNow = 0;
            Talking = false;
            CrimesBelong = false;
            PastCourse = SwingCourseMission.StoryRunDone;
            Debug.Log("[SWING] story · begun" + (tv != null ? ", the TV on" : ""));
        }

        /// <summary>The chapters written, by the names their title cards give them: the opening
        /// (CHAPTER 1) and the dam.</summary>
        static readonly string[] Names = { "How do you see yourself", "The dam" };
        const int Opening = 0, Dam = 1;

        /// <summary>The name of chapter.</summary>
        public static string ChapterName(int chapter) => Names[chapter];

        /// <summary>Why he can't play from chapter now; empty when he can.</summary>
        public static string PlayFromBlocked(int chapter)
        {
            if (chapter < 0 || chapter >= Names.Length) return "no such chapter";
            // The opening chooses his side and starts the story's stage from nothing, which is a
            // new game's start.
            if (chapter == Opening) return "NEW GAME on the title screen plays it";
            // The dam's chapter takes his side from the opening's choice.
            if (SwingStoryOpening.Path == 0) return "the opening's choice comes first";
            if (SwingHomeScreen.Active) return "the title screen is up";
            if (SwingStoryDam.Running) return "the dam's chapter is on";
            if (SwingStoryOpening.Up || SwingCutscene.Playing || SwingDirector.On) return "a scene is playing";
            return SwingFastTravel.Blocked(Object.FindFirstObjectByType<SwingPlayerMotor>());
        }

        /// <summary>Plays the story from chapter.</summary>
        public static void PlayFrom(int chapter)
        {
            string why = PlayFromBlocked(chapter);
            // The dam's chapter starts at the crossing; without the dam there is no bridge to cross,
            // so it starts at the fight in the air, which its chapter plays wherever he stands.
            if (why.Length == 0 && chapter == Dam && !SwingStoryDam.Begin(SwingDam.Built ? SwingStoryDam.Cross : SwingStoryDam.Fly))
                why = "the chapter didn't begin";
            if (why.Length > 0)
            {
                Debug.Log("[SWING] story · can't play from chapter " + (chapter + 1) + ": " + why);
                return;
            }
            ChapterNow = chapter;
            Debug.Log("[SWING] story · playing from chapter " + (chapter + 1) + ", " + Names[chapter].ToLowerInvariant());
        }

        /// <summary>Puts the story away before the title screen: no one is talking to him, the
        /// street's crimes and his car are no longer the story's. The chapter he is in stays, for
        /// the save.</summary>
        public static void PutAway()
        {
            Talking = false;
            CrimesBelong = false;
            HisCar = null;
        }
    }
}
