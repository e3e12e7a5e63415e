using System;

namespace Swing.UnityPort
{
    /// <summary>
    /// The story's save slots: a new game, loading one, free play outside the story, and going
    /// back to the title screen.
    /// </summary>
    public static class SwingSaveGame
    {
        /// <summary>What a slot holds.</summary>
        public sealed class Data { }

        /// <summary>True while a story game is being played.</summary>
        public static bool InStory { get; private set; }
        /// <summary>True while the story has lent him the city (free roaming between chapters).</summary>
        public static bool Lent { get; private set; }
        /// <summary>True while a save, a load or the way home is under way.</summary>
        public static bool Busy { get; private set; }
        /// <summary>The slot played last; 0 for none.</summary>
        public static int Current { get; private set; }
        /// <summary>True when any slot holds a game.</summary>
        public static bool Any => throw new NotImplementedException("gap");
        /// <summary>Raised when a game has been loaded.</summary>
        public static event Action Loaded;

        /// <summary>What slot holds, or null when it is empty.</summary>
        public static Data Peek(int slot) => throw new NotImplementedException("gap");
        /// <summary>One line about a slot's game, for the slot list.</summary>
        public static string Describe(Data data) => throw new NotImplementedException("gap");
        /// <summary>Starts a new story game in slot.</summary>
        public static void NewGame(int slot) => throw new NotImplementedException("gap");
        /// <summary>Loads slot; then is called once it is in. story plays it in the story.</summary>
        public static void Load(int slot, Action then, bool story) => throw new NotImplementedException("gap");
        /// <summary>Leaves the story for free play.</summary>
        public static void EnterFreePlay() => throw new NotImplementedException("gap");
        /// <summary>Saves and goes back to the title screen: standDown puts play away, arrive shows
        /// the cards. False when it can't go now.</summary>
        public static bool ToHome(Action standDown, Action arrive) => throw new NotImplementedException("gap");
        /// <summary>Saves and quits the game.</summary>
        public static void Quit() => throw new NotImplementedException("gap");
    }
}
