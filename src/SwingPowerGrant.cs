using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// The reveal played when the story hands the player a new power or perk:
    /// the world eases down, the screen flashes in the power's colour, the
    /// ability wheel swings from what he held to the new wedge and the line is
    /// shown. Waits out menus, scenes and a hidden HUD; drops everything when
    /// the save is reloaded or the story ends.
    /// </summary>
    [DefaultExecutionOrder(-120)]
    public sealed class SwingPowerGrant : MonoBehaviour
    {
        /// <summary>
        /// Default caption for a power grant; perks pass their own line.
        /// </summary>
        public const string Dna = "YOUR DNA IS CHANGING";

        // The two perks. Neither is a power on the wheel's sets.
        public const int PerkFreeRun = 0;
        public const int PerkChute = 1;
        public const int PerkCount = 2;

        /// <summary>
        /// The single live instance; every static member reads through it and treats null as
        /// "nothing playing".
        /// </summary>
        static SwingPowerGrant _it;
        readonly List<One> _q = new List<One>(4);
        One _now;
        bool _show;
        bool _clockHeld;
        float _clockVal;
        SwingInput _input;
        bool _say;
        float _sayAt = -99f;

        const float WheelAt = 0.30f;
        const float CloseAt = 2.35f;
        const float End = 2.60f;
        const float FlashLen = 0.9f;
        const float Flash = 0.35f;
        const float UnlockAt = 0.8f;
        const float SwingAt = 1.2f;
        const float PerkSwingAt = 0.7f;
        const float PerkUnlockAt = 1.15f;
        // On his own open wheel the picture is shorter and the world is not eased.
        const float HisUnlockAt = 0.15f;
        const float HisEnd = 1.5f;
        // The world's time scale while the picture holds it.
        const float WorldScale = 0.1f;
        const float EaseIn = 0.18f;
        const float HudWait = 8f;
        const float WheelLen = 4.0f;

        static readonly string[] PerkIcon = { "FREERUN", "CHUTE" };
        static readonly string[] TellKeys = { "swing.story.told.freerun", "swing.story.told.chute" };
        static readonly string[] Sets = { "GUNNER", "SWING", "FIRE", "ELECTRIC", "SPEED", "FLIGHT" };

        /// <summary>
        /// Clears the static when the domain is not reloaded between play sessions, so Boot makes a
        /// fresh object instead of keeping a destroyed one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() {
            _it = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot() {
            // Awake also sets _it, so an instance placed in a scene wins over a second boot.
            if (_it != null) return;
            var go = new GameObject("~SwingPowerGrant");
            DontDestroyOnLoad(go);
            _it = go.AddComponent<SwingPowerGrant>();
        }

        void Awake() {
            _it = this;
            // Skips the IMGUI layout pass; OnGUI only draws with fixed rects on Repaint.
            useGUILayout = false;
        }

        void OnEnable() {
            SwingSaveGame.Loaded += Drop;
        }

        void OnDisable() {
            SwingSaveGame.Loaded -= Drop;
            // A disabled grant must not leave the world slowed on its hold.
            GiveClock();
        }

        public static bool Surging => _it != null && (_it._now != null || _it._q.Count > 0);

        // True while a picture owns the wheel: queued ones only while the wheel
        // is closed, the playing one unless it plays on his own open wheel.
        public static bool HoldsWheel {
            get {
                if (_it == null) return false;
                // With nothing playing, queued pictures claim the wheel only while it is closed. A
                // playing picture claims it unless it plays on his own open wheel.
                return _it._now == null
                    ? _it._q.Count > 0 && !SwingAbilityWheel.Open
                    : !_it._now.his;
            }
        }

        // The reveal wheel is up on screen.
        public static bool WheelUp => _it != null && _it._show && _it._now != null
            && !_it._now.his && _it._now.t >= WheelAt;

        // Is this power still waiting in the queue for its picture?
        public static bool StillLocked(string power) {
            if (_it == null || string.IsNullOrEmpty(power)) return false;
            var q = _it._q;
            for (var i = 0; i < q.Count; i++)
                if (q[i].perk < 0 && q[i].power == power) return true;
            return false;
        }

        // Has the player been told about this perk before.
        public static bool PerkTold(int perk) {
            // Indexes TellKeys directly, so perk must be 0 or 1.
            return PlayerPrefs.GetInt(TellKeys[perk], 0) == 1;
        }
        public static string TellKey(int perk) {
            return TellKeys[perk];
        }

        // Is the perk's panel visible on the wheel yet: always outside the story,
        // else once told or once its part of the story is done.
        public static bool PerkShown(int perk) {
            if (!SwingSaveGame.InStory) return true;
            if (PerkTold(perk)) return true;
            // The free-run perk is shown after the story's course run. The chute is shown once the
            // skydive is learned, its story jump is done and no tell is still pending.
            if (perk != PerkChute)
                return SwingCourseMission.StoryRunDone && SwingStoryGuide.PastCourse;
            return SwingSkydive.Learned && SwingSkydive.StoryJumpDone
                && !SwingSkydive.TellPending;
        }

        // A perk panel's light on the wheel: the picture's own light while it
        // reveals that perk, dark while it is still queued or not yet shown.
        public static float PerkLight(int perk, in SwingAbilityWheel.Reveal rv) {
            // The picture revealing this perk drives its light. Any other pending picture for it
            // keeps the panel dark until its turn.
            if (rv.on && rv.perk == perk) return rv.iconLight;
            if (_it != null) {
                if (_it._now != null && _it._now.perk == perk) return 0f;
                for (var i = 0; i < _it._q.Count; i++)
                    if (_it._q[i].perk == perk) return 0f;
            }
            if (!PerkShown(perk)) return 0f;
            return 1f;
        }

        public static Texture2D PerkPicture(int perk) {
            return SwingWheelIcons.Ability(PerkIcon[perk]);
        }

        // Drops every queued picture without running the rest of it.
        public static void Drop() {
            if (_it == null) return;
            // Drop skips every "after" callback, so no queued picture's follow-up ever runs.
            _it.GiveClock();
            _it._q.Clear();
            _it._now = null;
            _it._show = false;
            _it._say = false;
        }

        // A power the DNA just gave, on a story he is already in.
        public static void Grant(string power, string line1 = Dna,
            System.Action after = null, string had = null) {
            if (string.IsNullOrEmpty(power)) return;
            if (_it == null) Boot();

            // The thing he was holding at the time, for the swing to start from.
            string back = !string.IsNullOrEmpty(had) ? had : SwingAbilityWheel.SelectedName;

            // A failure here is only logged; the picture is still queued and its "after" still
            // runs.
            try {
                bool open = SwingAbilityWheel.Open;
                SwingAbilityWheel.StoryGive(power);
                PlayerPrefs.Save();

                SwingAbilityWheel.Reselect(power);
                if (open) SwingAbilityWheel.Offer(power);

                SwingWheelLesson.Stop();
            }
            catch (System.Exception e) { Debug.LogWarning("[SWING] power · " + power + " · " + e); }
            // The switch-powers hint is only worth showing once there is more than one set to
            // switch between.
            int sets = 0;
            foreach (var set in Sets)
                if (SwingAbilityWheel.StoryHas(set))
                    sets++;

            Debug.Log("[SWING] power · " + power + " · given, "
                + (SwingAbilityWheel.SelectedName == power
                    ? "in his hands" : "NOT in his hands (no such set ready)")
                + (sets > 1 ? ", the wheel said after" : ""));

            _it.Enqueue(new One {
                power = power,
                line1 = line1,
                after = after,
                wheelLine = sets > 1,
                colour = SwingAbilityWheel.ColourOf(power)
            }, back);
        }

        // A perk, told once: marks it told and puts NONE in his hands.
        public static void GrantPerk(int perk, string line1, System.Action after = null) {
            // Out-of-range perks are ignored, because the tables below are indexed by perk.
            if (perk < PerkFreeRun || perk >= PerkCount) return;
            if (_it == null) Boot();
            string back = SwingAbilityWheel.SelectedName;
            int sets = 0;
            try {
                bool open = SwingAbilityWheel.Open;
                // Marked told before the picture plays, so PerkShown is already true even if the
                // picture is dropped.
                PlayerPrefs.SetInt(TellKey(perk), 1);
                PlayerPrefs.Save();
                SwingAbilityWheel.Reselect("NONE");
                if (open) SwingAbilityWheel.Offer("NONE");
                SwingWheelLesson.Stop();
                foreach (var s in Sets)
                    if (SwingAbilityWheel.StoryHas(s)) sets++;
            }
            catch (System.Exception e) { Debug.LogWarning("[SWING] power · " + PerkIcon[perk] + " · " + e); }

            Debug.Log("[SWING] power · " + PerkIcon[perk] + " · told, NONE in his hands");

            _it.Enqueue(new One {
                power = "NONE",
                perk = perk,
                line1 = line1,
                after = after,
                wheelLine = sets > 0,
                colour = SwingAbilityWheel.ColourOf("NONE")
            }, back);
        }

        void Enqueue(One n, string held) {
            n.slot = SlotOf(n.power);
            // A held thing with no wedge starts the swing from wedge 0.
            n.from = SlotOf(held);
            if (n.from < 0) n.from = 0;
            // Without a wedge, a story, an offline game or a wheel there is no picture. The
            // callback runs at once so the story still moves on.
            if (n.slot < 0 || !SwingSaveGame.InStory || SwingNet.InRoom
                || SwingAbilityWheel.Instance == null) {
                Debug.Log("[SWING] power · no picture for " + n.power
                    + " (" + (n.slot < 0 ? "no such wedge" : "not in a story") + ")");
                Run(n);
                return;
            }
            _q.Add(n);
        }

        // The wheel slot carrying this name, or -1.
        static int SlotOf(string name) {
            var wheel = SwingAbilityWheel.Instance;
            if (wheel == null || wheel.slots == null || string.IsNullOrEmpty(name))
                return -1;
            // Only the first seven slots count; Frame lays them out as sevenths of the rim.
            for (int i = 0; i < wheel.slots.Length && i < 7; i++)
                if (wheel.slots[i].name == name) return i;
            return -1;
        }

        Hold WhatHolds() {
            if (_input == null) _input = FindAnyObjectByType<SwingInput>();
            // A menu is open.
            if (SwingPauseMenu.Up || SwingSettingsMenu.IsOpen || SwingSettingsMenu.MapShowing
                || SwingCharacterEditor.Active
                || (_input != null && (_input.MenuOpen || _input.SettingsOpen || _input.CharacterStudioActive)))
                return Hold.Menu;
            // Another scene owns the screen: a cutscene, the opening, a card,
            // a result, another wheel or a fade.
            if (SwingCutscene.Playing || SwingIntroCutscene.Playing
                || SwingStoryOpening.Up || SwingStudioIdent.Up
                || SwingTitleCard.Up || SwingChoice.Showing || SwingCard.Up
                || SwingCourseMission.ResultsUp
                || SwingRangeMission.ResultsUp
                || SwingGunner.WheelUp || SwingWheel.Up
                || SwingFade.Alpha > 0.5f)
                return Hold.Scene;
            // Checked last: a menu or a scene outranks a hidden HUD, and only the HUD wait is
            // timed.
            if (SwingHomeScreen.HudSuppressed)
                return Hold.Hud;
            return Hold.None;
        }

        enum Hold { None, Menu, Scene, Hud }

        void Update() {
            // Cleared every frame; only a frame that reaches the end of Update draws.
            _show = false;
            // Runs before the early returns so the hint keeps ticking with an empty queue.
            StepSay();

            if (_now == null) {
                if (_q.Count == 0) return;
                _now = _q[0];
                _q.RemoveAt(0);
            }
            var n = _now;

            // Story only.
            if (!SwingSaveGame.InStory || SwingHomeScreen.Active) {
                // Leaving the story, or reaching the home screen, drops the rest of the queue
                // without callbacks.
                Drop();
                return;
            }

            // The power was taken away again before its picture finished.
            if (n.perk < 0 && !SwingAbilityWheel.StoryHas(n.power)) {
                Debug.Log("[SWING] power · " + n.power + " · taken back before its picture was over");
                GiveClock();
                // The power-grant picture is dropped without its callback.
                _now = null;
                return;
            }

            // Dead under it: wait, and cut a picture already started.
            if (SwingPlayerDamage.Dead) {
                GiveClock();
                // A picture that already started is not resumed after death; the next living frame
                // finishes it, without the hint.
                if (n.started) n.cut = true;
                return;
            }
            if (n.cut) {
                Debug.Log("[SWING] power · " + n.power + " · no more picture: he died under it");
                Finish(n);
                return;
            }
            if (SwingDirector.On) {
                Debug.Log("[SWING] power · " + n.power + " · no picture: the director is on");
                GiveClock();
                Finish(n);
                return;
            }

            var hold = WhatHolds();
            if (hold != Hold.None) {
                GiveClock();
                if (hold == Hold.Hud) {
                    // Unscaled time, so the 8 s wait is real seconds even while the world is eased
                    // down.
                    n.waited += Time.unscaledDeltaTime;
                    if (n.waited > HudWait) {
                        Debug.Log("[SWING] power · " + n.power + " · no picture: the HUD stayed off");
                        Finish(n);
                    }
                }
                return;
            }

            if (!n.started) Begin(n);

            // Capped at 0.1 s a frame, so a hitch cannot jump past the beats below.
            n.t += Mathf.Min(Time.unscaledDeltaTime, 0.1f);

            bool isPerk = n.perk >= 0;
            float playEnd = n.his ? HisEnd : End;
            float unlockAt = n.his ? HisUnlockAt : isPerk ? PerkUnlockAt : UnlockAt;
            // The unlock sound leads the unlock by UnlockAt: at 0 for a power, at 0.35 for a perk,
            // and at once on his own wheel.
            if (!n.sung && n.t >= unlockAt - UnlockAt) { n.sung = true; SwingSfx.Ui("ability_unlock"); }
            if (!n.unlocked && n.t >= unlockAt) {
                n.unlocked = true;
                if (n.his) SwingAbilityWheel.Offer(n.power);
                SwingRumble.Pulse(0.55f, 0.35f, 0.14f, 0f, 0f);
            }

            // The click as the swing lands on the new wedge.
            float swingEnd = isPerk ? PerkSwingAt : SwingAt;
            // The swing lasts 0.32 s from swingEnd, so the click lands as it settles. There is no
            // click when the held wedge is already the new one.
            if (!n.landed && !n.his && n.from != n.slot && n.t >= swingEnd + 0.32f) {
                n.landed = true;
                SwingSfx.Ui("lamp_click");
                SwingRumble.Catch();
            }

            // Ease the world down, hold it, and bring it back at the close.
            if (!n.his)
                HoldClock(n.t < EaseIn ? Mathf.Lerp(1f, WorldScale, n.t / EaseIn)
                    : n.t > CloseAt ? Mathf.Lerp(WorldScale, 1f, (n.t - CloseAt) / 0.25f) : WorldScale);

            if (!n.his && SkipPressed()) {
                if (_input != null) _input.EatJump();
                // Jumps near the end rather than to it, so the close still gets a last frame or
                // two. Max keeps a second skip from moving time back.
                n.t = Mathf.Max(n.t, playEnd - 0.08f);
                Debug.Log("[SWING] power · " + n.power + " · skipped");
            }

            if (n.t >= playEnd) {
                Finish(n);
                return;
            }
            _show = true;
        }

        void Begin(One n) {
            n.started = true;
            n.t = 0f;
            // Played on his own open wheel: shorter, and the world is not held.
            n.his = SwingAbilityWheel.Open;
            if (n.perk >= 0) SwingRumble.Strike(false);
            else SwingRumble.Slam();
            Debug.Log("[SWING] power · " + n.power + (n.perk >= 0 ? " + " + PerkIcon[n.perk] : "")
                + " · the picture" + (n.his ? ", on his own wheel" : "")
                + " · the line: " + n.line1);
        }

        void Finish(One n) {
            GiveClock();
            _show = false;
            _now = null;
            // The hint only follows a picture that played through and is the last in the queue.
            if (n.started && !n.cut && n.wheelLine && _q.Count == 0) { _say = true; _sayAt = Time.unscaledTime; }
            Run(n);
        }

        static void Run(One n) {
            if (n.after == null) return;
            try { n.after(); }
            catch (System.Exception e) { Debug.LogWarning("[SWING] power · " + n.power + " · what comes after · " + e); }
        }

        void HoldClock(float want) {
            float cur = SwingSpiderSense.Override;
            // A hold we did not stamp is someone else's: leave it alone.
            if (_clockHeld && cur >= 0f && !Mathf.Approximately(cur, _clockVal)) _clockHeld = false;
            if (!_clockHeld && cur >= 0f) return;
            SwingSpiderSense.Override = _clockVal = want;
            _clockHeld = true;
        }

        // Hands the hold back only if it is still the one this picture stood on.
        void GiveClock() {
            // -1 releases the hold. It is only written when the value is still ours, so another
            // system's hold survives.
            if (_clockHeld && Mathf.Approximately(SwingSpiderSense.Override, _clockVal))
                SwingSpiderSense.Override = -1f;
            _clockHeld = false;
        }

        static bool SkipPressed() {
            var k = Keyboard.current;
            var g = Gamepad.current;
            // Space/Enter are movement and throttle keys while piloting: never a skip there.
            bool piloting = SwingDriver.Active || SwingDriver.Transitioning || SwingBoats.AtHelm || SwingAircraft.Piloting;
            // Space counts only when not driving, at a boat's helm or piloting.
            if (k != null && !piloting && k.spaceKey.wasPressedThisFrame) return true;
            // When flying, Enter and the pad's south button are flight input too, so nothing
            // skips.
            if (SwingAircraft.Piloting) return false;
            if (k != null && (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame)) return true;
            return g != null && g.buttonSouth.wasPressedThisFrame;
        }

        // What the reveal wheel shows right now.
        public static bool Frame(out SwingAbilityWheel.Reveal r) {
            r = default;
            if (_it == null || !_it._show || _it._now == null) return false;
            var n = _it._now;
            float t = n.t;
            bool isPerk = n.perk >= 0;
            float unlockT = n.his ? HisUnlockAt : isPerk ? PerkUnlockAt : UnlockAt;
            float swingEnd = isPerk ? PerkSwingAt : SwingAt;

            var l = t - unlockT;
            // Eases 0 → 1 over the 0.2 s after the unlock.
            float light = Sin(l / 0.2f);
            r.on = true;
            r.his = n.his;
            r.slot = n.slot;
            r.from = n.from;
            r.perk = n.perk;

            // The wheel fades in over 0.16 s from 0.30 and out over 0.25 s from 2.35.
            r.shown = Sin((t - WheelAt) / 0.16f) * (1f - Sin((t - CloseAt) / 0.25f));

            // Pops from 0.86 to 1 with a little overshoot, then shrinks to 0.93 as it closes.
            r.scale = t < CloseAt
                ? Mathf.Lerp(0.86f, 1f, Back((t - WheelAt) / 0.24f))
                : Mathf.Lerp(1f, 0.93f, Sin((t - CloseAt) / 0.25f));

            // On a perk the wheel stays lit and only the perk icon lights up; on a power the wheel
            // lights up instead.
            r.light = isPerk ? 1f : light;
            r.iconLight = isPerk ? light : 1f;

            // Back is 0 at 0 and 1 at 1, overshooting in between; here it takes WheelAt (0.3 s)
            // after the unlock.
            r.pop = Back((l) / WheelAt);

            // One bright beat as the icon lands, easing back out.
            r.flash = l < 0f ? 0f : Mathf.Pow(Mathf.Clamp01(1f - l / 0.5f), 2f);

            bool same = n.from == n.slot;
            r.swing = same ? 1f : Sin((t - swingEnd) / 0.32f);
            r.lift = same ? 1f : Back((t - swingEnd - 0.18f) / 0.26f);

            // Degrees, the shorter way round the rim from the held wedge to the new one.
            const float SliceDeg = 51.42857f;
            float a0 = n.from * SliceDeg;
            float a1 = a0 + Mathf.DeltaAngle(a0, n.slot * SliceDeg);
            r.tipDeg = Mathf.Lerp(a0, a1, r.swing);
            float rad = r.tipDeg * Mathf.Deg2Rad;
            var dir = new Vector2(Mathf.Sin(rad), Mathf.Cos(rad));
            // The aim starts 0.12 s before the swing and is zero when no swing is needed.
            r.aim = dir * (same ? 0f : Sin((t - swingEnd + 0.12f) / 0.12f));
            return true;
        }

        void OnGUI() {
            if (!_show || Event.current.type != EventType.Repaint) return;
            // Draws nothing over a hidden HUD, a cutscene or the director, even while the
            // picture's time runs.
            if (SwingHomeScreen.HudSuppressed || SwingCutscene.Playing || SwingDirector.On) return;
            GUI.depth = -60;
            float W = Screen.width;
            float H = Screen.height;

            if (_show && _now != null) {
                float t = _now.t;
                float playEnd = _now.his ? HisEnd : End;
                // The flash, in the power's colour.
                if (t < FlashLen) {
                    // Alpha falls quadratically from 0.35 to 0 over 0.9 s.
                    float f = 1f - t / FlashLen;
                    var c = _now.colour;
                    SwingUI.Fill(new Rect(0f, 0f, W, H), new Color(c.r, c.g, c.b, Flash * f * f));
                }

                // The caption fades in over 0.2 s and out over the last 0.25 s of the play time.
                float e = Sin(t / AppearLen) * Sin((playEnd - t) / 0.25f);
                if (!string.IsNullOrEmpty(_now.line1))
                    SwingUI.HintLine(H * 0.022f, _now.line1, SwingUI.Ink, e, 28f);
            }
        }

        // After the last picture, a few seconds of the hint on how to switch powers.
        void StepSay() {
            if (!_say) return;
            // The hint lasts at most 4 s. Opening the wheel or hiding the HUD ends it for good.
            if (Time.unscaledTime - _sayAt > 4f || SwingAbilityWheel.Open || SwingHomeScreen.HudSuppressed) { _say = false; return; }
            // While driving or piloting the hint only pauses; its 4 s still run.
            if (SwingDriver.Active || SwingDriver.Transitioning || SwingBoats.AtHelm || SwingAircraft.Piloting) return;
            SwingHud.Prompt(SwingAsk.Named(SwingPrompt.Key("LB", "TAB"), "HOLD  ·  SWITCH POWERS"), SwingHud.Pri.Teach);
        }

        /// <summary>
        /// Smoothstep, clamped to 0..1.
        /// </summary>
        static float Sin(float x) { x = Mathf.Clamp01(x); return x * x * (3f - 2f * x); }
        /// <summary>
        /// Eases 0 → 1 with an overshoot above 1 before settling.
        /// </summary>
        static float Back(float x) { x = Mathf.Clamp01(x) - 1f; return x * x * (3.2f * x + 2.2f) + 1f; }

        const float AppearLen = 0.2f;

        sealed class One {
            public string power;
            public string line1;
            public System.Action after;
            // The wedge revealed, and the wedge the swing starts from.
            public int slot;
            public int from;
            public bool started;
            // Played on his own open wheel.
            public bool his;
            public bool cut;
            public bool sung;
            public bool unlocked;
            public bool landed;
            // Show the switch-powers hint afterwards.
            public bool wheelLine;
            public float t;
            public float waited;
            /// <summary>
            /// -1 for a power; 0 or 1 names the perk.
            /// </summary>
            public int perk = -1;
            public Color colour = Color.white;
        }
    }
}
