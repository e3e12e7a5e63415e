namespace Swing.UnityPort
{
    /// <summary>The opening shot over the city, that the title and the story's opening play.</summary>
    public static class SwingIntroCutscene
    {
        /// <summary>The shot the story's opening uses.</summary>
        public const string StoryShot = "story";

        /// <summary>The opening shot plays (the row's Def is 1).</summary>
        public static bool On = true;

        /// <summary>True while the shot plays.</summary>
        public static bool Playing { get; private set; }
        /// <summary>True once the shot is loaded and can play.</summary>
        public static bool Ready { get; private set; }

        /// <summary>The shot chosen to play.</summary>
        static string _shot;

        /// <summary>Chooses the shot to play. No shot ships in this build, so none becomes ready.</summary>
        public static void Use(string shot) { _shot = shot; Playing = false; }

        /// <summary>Drives the shot to a fraction of its length, 0 to 1.</summary>
        public static void Drive(float k) { if (!Ready) return; Playing = k < 1f; }

        /// <summary>Fades the shot up from black.</summary>
        public static void FadeUp() { Playing = false; }

        /// <summary>Lets the shot go and frees what it held.</summary>
        public static void Release() { Ready = false; Playing = false; _shot = null; }
    }
}
