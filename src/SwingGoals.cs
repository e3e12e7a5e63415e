using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>His goals: counts of what he has done, his experience and level, and the goals panel.</summary>
    public static class SwingGoals
    {
        const string CountKey = "swing.goals.count.";
        const string XpKey = "swing.goals.xp";

        /// <summary>The goals panel shown (the row's Def is 1).</summary>
        public static bool Shown = true;

        /// <summary>Experience a level takes: ten crimes stopped or lessons passed (100 each).</summary>
        const int XpPerLevel = 1000;

        /// <summary>His level: 1 to start, one more for each XpPerLevel of experience.</summary>
        public static int Level => 1 + Mathf.Max(0, PlayerPrefs.GetInt(XpKey, 0)) / XpPerLevel;
        /// <summary>The word his level goes by on the title.</summary>
        public static string NameWord => "LEVEL";

        /// <summary>Counts n more of what (a crime stopped, a lesson...).</summary>
        public static void Count(string what, int n = 1)
        {
            if (string.IsNullOrEmpty(what)) return;
            PlayerPrefs.SetInt(CountKey + what, PlayerPrefs.GetInt(CountKey + what, 0) + n);
        }

        /// <summary>Adds experience.</summary>
        public static void Xp(int amount) => PlayerPrefs.SetInt(XpKey, PlayerPrefs.GetInt(XpKey, 0) + amount);
    }
}
