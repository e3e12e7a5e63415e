using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The story's save slots: a new game, loading one, free play outside the story, and going
    /// back to the title screen. A slot keeps the story's own settings (the swing.story. keys that
    /// the story's files keep their progress in) with when it began, when it was saved and how
    /// long it has been played, in PlayerPrefs, so the saves outlast the run.
    /// </summary>
    public static class SwingSaveGame
    {
        /// <summary>The slots there are, numbered from 1.</summary>
        public const int Slots = 3;
        const string SlotKey = "swing.save.slot";
        const string CurrentKey = "swing.save.current";
        const string SerialKey = "swing.save.serial";
        // The live save's serial number: per-save hints and counts are kept under it (SwingLockOn).
        const string LiveKey = "swing.save.live";

        /// <summary>The keys the story keeps its progress under: the opening's side and stage, the
        /// lessons done, the perks told and the power sets given (SwingAbilityWheel.StoryGive).</summary>
        static readonly string[] StoryKeys =
        {
            SwingStoryOpening.PathKey, SwingStoryOpening.StageKey, SwingCourseMission.StoryRunKey,
            SwingRangeMission.StoryLessonKey, SwingRangeMission.StoryHouseKey, SwingRangeMission.StoryDrillKey,
            "swing.story.told.freerun", "swing.story.told.chute",
            "swing.story.has.SWING", "swing.story.has.GUNNER", "swing.story.has.FLIGHT",
            "swing.story.has.ELECTRIC", "swing.story.has.FIRE", "swing.story.has.SPEED",
        };

        /// <summary>What a slot holds.</summary>
        public sealed class Data
        {
            /// <summary>This save's own number, never reused, so a new game starts its counts afresh.</summary>
            public int serial;
            /// <summary>When the game began and when it was saved last, in UTC ticks.</summary>
            public long began, saved;
            /// <summary>Seconds played in the story.</summary>
            public float played;
            /// <summary>The story's settings that are set, by key.</summary>
            public readonly Dictionary<string, int> story = new Dictionary<string, int>();

            /// <summary>The story's stage, as the story keeps it.</summary>
            public int Stage => story.TryGetValue(SwingStoryOpening.StageKey, out int v) ? v : 0;
            /// <summary>The side he took in the opening: 0 none yet, else SwingStoryOpening.Hero or Villain.</summary>
            public int Path => story.TryGetValue(SwingStoryOpening.PathKey, out int v) ? v : 0;
        }

        /// <summary>True while a story game is being played.</summary>
        public static bool InStory { get; private set; }
        /// <summary>True while the story has lent him the city (free roaming between chapters).</summary>
        public static bool Lent { get; private set; }
        /// <summary>True while a save, a load or the way home is under way.</summary>
        public static bool Busy { get; private set; }
        /// <summary>The slot played last; 0 for none.</summary>
        public static int Current => PlayerPrefs.GetInt(CurrentKey, 0);
        /// <summary>True when any slot holds a game.</summary>
        public static bool Any
        {
            get
            {
                for (int slot = 1; slot <= Slots; slot++)
                    if (PlayerPrefs.HasKey(SlotKey + slot)) return true;
                return false;
            }
        }
        /// <summary>Raised when a game has been loaded.</summary>
        public static event Action Loaded;

        // When the story's play clock last counted, in unscaled seconds.
        static float _clockAt;

        /// <summary>A new run starts outside the story: clears the statics when the domain is not
        /// reloaded between play sessions, so a story played in the last one is not still live.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh()
        {
            InStory = false;
            Lent = false;
            Busy = false;
            _clockAt = 0f;
        }

        /// <summary>What slot holds, or null when it is empty.</summary>
        public static Data Peek(int slot)
        {
            if (slot < 1 || slot > Slots) return null;
            string text = PlayerPrefs.GetString(SlotKey + slot, "");
            return text.Length == 0 ? null : Parse(text);
        }

        /// <summary>One line about a slot's game, for the slot list.</summary>
        public static string Describe(Data data)
        {
            if (data == null) return "";
            string side = data.Path == SwingStoryOpening.Hero ? "Hero" : data.Path == SwingStoryOpening.Villain ? "Villain" : "Undecided";
            int minutes = Mathf.FloorToInt(data.played / 60f);
            string time = minutes >= 60 ? (minutes / 60) + " h " + (minutes % 60) + " min" : minutes + " min";
            string when = new DateTime(data.saved, DateTimeKind.Utc).ToLocalTime().ToString("d MMM, HH:mm", CultureInfo.InvariantCulture);
            return side + "  ·  stage " + data.Stage + "  ·  " + time + " played  ·  " + when;
        }

        /// <summary>Starts a new story game in slot.</summary>
        public static void NewGame(int slot)
        {
            if (slot < 1 || slot > Slots) return;
            // A new game starts the story's settings from nothing.
            foreach (string key in StoryKeys) PlayerPrefs.DeleteKey(key);
            int serial = PlayerPrefs.GetInt(SerialKey, 0) + 1;
            PlayerPrefs.SetInt(SerialKey, serial);
            var data = new Data { serial = serial, began = DateTime.UtcNow.Ticks };
            Begin(slot, data);
            Write(slot, data);
            Debug.Log("[SWING] save · a new game in slot " + slot);
        }

        /// <summary>Loads slot; then is called once it is in. story plays it in the story.</summary>
        public static void Load(int slot, Action then, bool story)
        {
            Data data = Peek(slot);
            if (data == null || Busy) return;
            Busy = true;
            try
            {
                foreach (string key in StoryKeys)
                {
                    if (data.story.TryGetValue(key, out int v)) PlayerPrefs.SetInt(key, v);
                    else PlayerPrefs.DeleteKey(key);
                }
                if (story) Begin(slot, data);
                else PlayerPrefs.SetInt(CurrentKey, slot);
                PlayerPrefs.Save();
                Debug.Log("[SWING] save · loaded slot " + slot + " (" + Describe(data) + ")");
            }
            finally { Busy = false; }
            Loaded?.Invoke();
            then?.Invoke();
        }

        /// <summary>Leaves the story for free play.</summary>
        public static void EnterFreePlay()
        {
            if (InStory) Save();
            InStory = false;
            Lent = false;
            PlayerPrefs.SetInt(LiveKey, 0);
        }

        /// <summary>Saves and goes back to the title screen: standDown puts play away, arrive shows
        /// the cards. False when it can't go now.</summary>
        public static bool ToHome(Action standDown, Action arrive)
        {
            if (Busy) return false;
            Busy = true;
            try
            {
                if (InStory) Save();
                standDown?.Invoke();
                InStory = false;
                Lent = false;
            }
            finally { Busy = false; }
            arrive?.Invoke();
            return true;
        }

        /// <summary>Saves and quits the game.</summary>
        public static void Quit()
        {
            if (InStory) Save();
            PlayerPrefs.Save();
            Debug.Log("[SWING] save · quit");
            Application.Quit();
        }

        /// <summary>Makes slot's game the live story game.</summary>
        static void Begin(int slot, Data data)
        {
            InStory = true;
            Lent = false;
            _clockAt = Time.unscaledTime;
            PlayerPrefs.SetInt(CurrentKey, slot);
            PlayerPrefs.SetInt(LiveKey, data.serial);
        }

        /// <summary>Writes the live story game into its slot, with the time played since the last save.</summary>
        static void Save()
        {
            int slot = Current;
            Data data = Peek(slot);
            if (data == null) return;
            Busy = true;
            try
            {
                data.played += Mathf.Max(0f, Time.unscaledTime - _clockAt);
                _clockAt = Time.unscaledTime;
                data.story.Clear();
                foreach (string key in StoryKeys)
                    if (PlayerPrefs.HasKey(key)) data.story[key] = PlayerPrefs.GetInt(key, 0);
                Write(slot, data);
                Debug.Log("[SWING] save · saved slot " + slot);
            }
            finally { Busy = false; }
        }

        static void Write(int slot, Data data)
        {
            data.saved = DateTime.UtcNow.Ticks;
            var sb = new StringBuilder();
            sb.Append("serial\t").Append(data.serial).Append('\n');
            sb.Append("began\t").Append(data.began).Append('\n');
            sb.Append("saved\t").Append(data.saved).Append('\n');
            sb.Append("played\t").Append(data.played.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            foreach (var kv in data.story) sb.Append("=").Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
            PlayerPrefs.SetString(SlotKey + slot, sb.ToString());
            PlayerPrefs.Save();
        }

        static Data Parse(string text)
        {
            var data = new Data();
            foreach (string line in text.Split('\n'))
            {
                int tab = line.IndexOf('\t');
                if (tab < 0) continue;
                string key = line.Substring(0, tab), value = line.Substring(tab + 1);
                if (key.StartsWith("="))
                {
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v)) data.story[key.Substring(1)] = v;
                    continue;
                }
                switch (key)
                {
                    case "serial": int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out data.serial); break;
                    case "began": long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out data.began); break;
                    case "saved": long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out data.saved); break;
                    case "played": float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out data.played); break;
                }
            }
            return data;
        }
    }
}
