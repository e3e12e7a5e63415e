using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The ability wheel: the sets he can hold (SWING, SPEED, FLIGHT, ELECTRIC, GUNNER, FIRE,
    /// NONE), which one is in his hands, and which of them the story has given him.
    /// </summary>
    public sealed class SwingAbilityWheel : MonoBehaviour
    {
        /// <summary>One wedge of the wheel.</summary>
        [System.Serializable]
        public sealed class Slot
        {
            public string name;
            public Color tint = Color.white;
            /// <summary>False while the set isn't laid out in this city.</summary>
            public bool ready = true;
        }

        /// <summary>What the power-grant picture asks the wheel to show this frame.</summary>
        public struct Reveal
        {
            public bool on, his;
            /// <summary>The wedge revealed, the wedge the swing starts from, and the perk (-1 for a power).</summary>
            public int slot, from, perk;
            public float shown, scale, light, iconLight, pop, flash, swing, lift, tipDeg;
            public Vector2 aim;
        }

        /// <summary>The wheel in the scene, or null.</summary>
        public static SwingAbilityWheel Instance { get; private set; }

        /// <summary>The wedges in wheel order; the first seven are drawn as sevenths of the rim.</summary>
        public Slot[] slots;

        /// <summary>True while the wheel is up on screen.</summary>
        public static bool Open { get; private set; }

        const string HasKey = "swing.story.has.";
        static readonly Slot _default = new Slot { name = "SWING" };
        static readonly Slot _none = new Slot { name = "NONE" };
        int _held = -1;
        int _offered = -1;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) { Instance = null; Open = false; } }

        /// <summary>The set in his hands. With no wheel in the scene he holds his webs.</summary>
        public static Slot Current
        {
            get
            {
                var w = Instance;
                if (w == null) return _default;
                if (w.slots == null || w._held < 0 || w._held >= w.slots.Length) return _none;
                return w.slots[w._held];
            }
        }

        public static string SelectedName => Current.name;

        public static bool WebsEnabled => SelectedName == "SWING";
        public static bool GunnerEnabled => SelectedName == "GUNNER";
        public static bool CarGunEnabled => SelectedName == "GUNNER";
        public static bool FlightEnabled => SelectedName == "FLIGHT";
        public static bool ElectricEnabled => SelectedName == "ELECTRIC";
        public static bool FireEnabled => SelectedName == "FIRE";
        public static bool SuperSpeedActive => SelectedName == "SPEED";
        /// <summary>Free running is a perk: outside the story always, in it once told.</summary>
        public static bool FreeRunEnabled => !StoryLocked || SwingPowerGrant.PerkShown(SwingPowerGrant.PerkFreeRun);

        /// <summary>True in the story, where only the sets it has given him can be held.</summary>
        public static bool StoryLocked => SwingSaveGame.InStory;

        /// <summary>Whether the story has given him this set.</summary>
        public static bool StoryHas(string set) => !string.IsNullOrEmpty(set) && PlayerPrefs.GetInt(HasKey + set, 0) == 1;

        /// <summary>The story gives him this set for good.</summary>
        public static void StoryGive(string set) { if (!string.IsNullOrEmpty(set)) PlayerPrefs.SetInt(HasKey + set, 1); }

        /// <summary>The tint of the named wedge, white when there is none.</summary>
        public static Color ColourOf(string set)
        {
            int i = IndexOf(set);
            return i >= 0 ? Instance.slots[i].tint : Color.white;
        }

        static int IndexOf(string set)
        {
            var w = Instance;
            if (w == null || w.slots == null || string.IsNullOrEmpty(set)) return -1;
            for (int i = 0; i < w.slots.Length; i++)
                if (w.slots[i] != null && w.slots[i].name == set) return i;
            return -1;
        }

        /// <summary>Puts the named set in his hands, if the wheel has it ready.</summary>
        public static void Reselect(string set)
        {
            int i = IndexOf(set);
            if (i >= 0 && Instance.slots[i].ready) Instance._held = i;
        }

        /// <summary>Moves the open wheel's highlight onto the named set.</summary>
        public static void Offer(string set)
        {
            int i = IndexOf(set);
            if (i >= 0) Instance._offered = i;
        }

        /// <summary>Empties his hands.</summary>
        public static void ClearSelection() => Reselect("NONE");

        /// <summary>
        /// Puts the named set in his hands for a while; had is what he held before, for Restore.
        /// False when the wheel has no such set.
        /// </summary>
        public static bool Hand(string set, out int had)
        {
            had = Instance != null ? Instance._held : -1;
            int i = IndexOf(set);
            if (i < 0) return false;
            Instance._held = i;
            return true;
        }

        /// <summary>Gives him back what Hand took.</summary>
        public static void Restore(int had) { if (Instance != null) Instance._held = had; }

        /// <summary>His running speed under SPEED for a stick push, in source units.</summary>
        public static float SuperSpeedForThrottleSource(float push, float walkZone) => throw new System.NotImplementedException("gap");

        /// <summary>Draws the perk panels above the top wedge.</summary>
        public static void DrawPerks(Vector2 at, float size, float gap, Color colour, float alpha, in Reveal rv) => throw new System.NotImplementedException("gap");
    }
}
