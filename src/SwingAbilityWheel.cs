using UnityEngine;
using UnityEngine.InputSystem;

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

        /// <summary>How far the aim must lean before a wedge lights: the stick's push, and the mouse's travel in pixels.</summary>
        const float StickDead = 0.45f, MouseDead = 40f;
        /// <summary>How long the wheel takes to come up, in seconds of real time.</summary>
        const float ShowIn = 0.12f;
        Vector2 _aim;
        float _shown;

        void Awake()
        {
            Instance = this;
            // The wedges as the scene held them, SWING in his hands.
            if (slots == null || slots.Length == 0)
                slots = new[]
                {
                    new Slot { name = "SWING", tint = new Color(0.86f, 0.16f, 0.2f) },
                    new Slot { name = "SPEED", tint = new Color(1f, 0.78f, 0.15f) },
                    new Slot { name = "FLIGHT", tint = new Color(0.35f, 0.7f, 1f) },
                    new Slot { name = "ELECTRIC", tint = new Color(0.55f, 0.45f, 1f) },
                    new Slot { name = "GUNNER", tint = new Color(0.6f, 0.62f, 0.6f) },
                    new Slot { name = "FIRE", tint = new Color(1f, 0.45f, 0.1f) },
                    new Slot { name = "NONE", tint = Color.white },
                };
            if (_held < 0) _held = IndexOf("SWING");
        }

        /// <summary>How many wedges are drawn: the first seven at most.</summary>
        int Wedges => slots == null ? 0 : Mathf.Min(7, slots.Length);

        /// <summary>True when the wedge can be taken: laid out, and in the story given to him (NONE always).</summary>
        bool Usable(int i) => i >= 0 && i < slots.Length && slots[i].ready
            && (!StoryLocked || slots[i].name == "NONE" || StoryHas(slots[i].name));

        /// <summary>True when the wedge is refused: its set isn't laid out in this city.</summary>
        bool Refused(int i) => i < 0 || i >= slots.Length || !slots[i].ready;

        /// <summary>The wedge the aim points at: wedge i is centred i/n of a turn clockwise from straight up.</summary>
        static int WedgeAt(Vector2 aim, int n)
        {
            float deg = Mathf.Atan2(aim.x, aim.y) * Mathf.Rad2Deg;
            if (deg < 0f) deg += 360f;
            return Mathf.RoundToInt(deg / (360f / n)) % n;
        }

        void Update()
        {
            var kb = Keyboard.current;
            var pad = Gamepad.current;
            bool held = (kb != null && kb.tabKey.isPressed) || (pad != null && pad.leftShoulder.isPressed);
            // Not over the title, a menu or a scene, nor while a power grant's picture holds it.
            if (!Open && (SwingHomeScreen.HudSuppressed || SwingPauseMenu.Up || SwingSettingsMenu.IsOpen || SwingPowerGrant.HoldsWheel)) held = false;
            int n = Wedges;
            if (held && n > 0)
            {
                if (!Open) { Open = true; _aim = Vector2.zero; _offered = -1; _shown = 0f; }
                _shown = Mathf.MoveTowards(_shown, 1f, Time.unscaledDeltaTime / ShowIn);
                Vector2 stick = pad != null ? pad.rightStick.ReadValue() : Vector2.zero;
                if (pad != null && stick.magnitude < StickDead) stick = pad.leftStick.ReadValue();
                if (stick.magnitude >= StickDead) { _aim = stick / StickDead; _offered = WedgeAt(stick, n); }
                else if (Mouse.current != null)
                {
                    // The mouse's travel since the wheel came up, held to a little past the dead zone.
                    _aim = Vector2.ClampMagnitude(_aim + Mouse.current.delta.ReadValue() / MouseDead, 1.5f);
                    if (_aim.magnitude >= 1f) _offered = WedgeAt(_aim, n);
                }
                // The number keys take a wedge at once.
                if (kb != null)
                {
                    var digits = new[] { kb.digit1Key, kb.digit2Key, kb.digit3Key, kb.digit4Key, kb.digit5Key, kb.digit6Key };
                    for (int i = 0; i < digits.Length && i < n; i++)
                        if (digits[i].wasPressedThisFrame) _offered = i;
                }
                return;
            }
            if (!Open) return;
            // Letting go chooses the lit wedge; with none lit he keeps what he holds.
            Open = false;
            _shown = 0f;
            int pick = _offered;
            _offered = -1;
            if (pick < 0 || pick == _held) return;
            if (!Usable(pick))
            {
                Debug.Log("[SWING] wheel · " + slots[pick].name + " can't be taken" + (Refused(pick) ? " (not laid out in this city)" : " (the story hasn't given it)"));
                return;
            }
            _held = pick;
            Debug.Log("[SWING] wheel · " + slots[pick].name + " in his hands");
        }

        /// <summary>Draws the wheel while it is up, and a power grant's reveal on it (the picture's
        /// own wheel while closed, the lit wedge on his open one).</summary>
        void OnGUI()
        {
            bool reveal = SwingPowerGrant.Frame(out var rv) && !rv.his;
            if (!(Open || reveal) || !SwingWheelNoir.On) return;
            SwingWheelNoir.Draw(slots, Wedges, reveal ? rv.slot : _offered, reveal ? rv.shown : _shown, Usable, Refused, StoryLocked,
                reveal ? rv.aim : _aim, 1f, null, rv);
        }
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
        public static float SuperSpeedForThrottleSource(float push, float walkZone)
        {
            // Inside the walk zone the push eases in up to a jog; past it the rest of the push
            // rises to the top speed, fast enough to run on water.
            push = Mathf.Clamp01(push);
            float zone = Mathf.Clamp(walkZone, 0.01f, 0.99f);
            if (push <= zone) { float w = push / zone; return w * w * SuperJogSource; }
            float t = (push - zone) / (1f - zone);
            return Mathf.Lerp(SuperJogSource, SuperTopSource, t * t);
        }

        /// <summary>SPEED's jog at the edge of the walk zone and its top speed, in source units a second (8 and 45 m/s).</summary>
        const float SuperJogSource = 8f * 6.76f, SuperTopSource = 45f * 6.76f;

        /// <summary>Draws the perk panels above the top wedge.</summary>
        public static void DrawPerks(Vector2 at, float size, float gap, Color colour, float alpha, in Reveal rv)
        {
            if (Event.current.type != EventType.Repaint) return;
            // One square panel a perk, in a row centred on at, each as lit as the story has shown it.
            int count = SwingPowerGrant.PerkCount;
            float x = at.x - (count * size + (count - 1) * gap) * 0.5f;
            Color prev = GUI.color;
            for (int i = 0; i < count; i++)
            {
                float light = SwingPowerGrant.PerkLight(i, rv);
                GUI.color = new Color(colour.r, colour.g, colour.b, alpha * Mathf.Lerp(0.25f, 1f, light));
                GUI.DrawTexture(new Rect(x + i * (size + gap), at.y - size * 0.5f, size, size), Texture2D.whiteTexture);
            }
            GUI.color = prev;
        }
    }
}
