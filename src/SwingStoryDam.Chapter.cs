using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // Before the HUD, so that the counts its OnGUI asks for are drawn the same frame.
    [DefaultExecutionOrder(-10)]
    public sealed partial class SwingStoryDam : MonoBehaviour
    {
        /// <summary>The dam's chapter, made the first time it is asked for.</summary>
        static SwingStoryDam It
        {
            get
            {
                if (_it == null)
                {
                    var go = new GameObject("~SwingStoryDam");
                    DontDestroyOnLoad(go);
                    _it = go.AddComponent<SwingStoryDam>();
                }
                return _it;
            }
        }
        static SwingStoryDam _it;

        /// <summary>True while the dam's chapter is on.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while the chapter owns his vertical movement.</summary>
        public static bool OwnsY { get; private set; }
        /// <summary>True while the yard's fight is on (chapter 5, the yard).</summary>
        public static bool YardOn { get; private set; }

        // ---- the steps ----------------------------------------------------------------------

        /// <summary>The crossing to the island.</summary>
        public const int Cross = 12;
        /// <summary>The chamber: in through the gate to the core, the button by it, and the signal.</summary>
        public const int Chamber = 20;
        /// <summary>The fight in the air with the choppers.</summary>
        public const int Fly = 30;
        /// <summary>The mission passed card.</summary>
        const int Passed = 34;
        /// <summary>The chapter done.</summary>
        const int Done = 35;

        // ---- the hover's lesson ---------------------------------------------------------------

        /// <summary>PlayerPrefs key prefix of a lesson move done.</summary>
        const string OgKey = "swing.dam.lesson.";
        const string HvLock = "hover.lock";
        const string HvPower = "hover.power";
        const string HvDown = "hover.down";
        const string HvNext = "hover.next";
        const string HvClick = "hover.click";
        const string HvPick = "hover.pick";
        /// <summary>The four moves of the lesson, in the order they are asked.</summary>
        static readonly string[] HvMoves = { HvLock, HvPower, HvDown, HvNext };
        const string HvTarget = "TARGET THE HELICOPTER";
        const string HvWheel = "SWITCH TO ELECTRIC OR FIRE";
        /// <summary>The button that locks on in the hover.</summary>
        const string OutKeyLS = "LS";
        /// <summary>The button that opens the ability wheel.</summary>
        const string WheelKey = "LB";
        /// <summary>The cabin of a chopper, in its own space: where the lesson's marker points.</summary>
        static readonly Vector3 HvCabin = new Vector3(0f, 1.2f, 1.6f);

        // ---- looks and timings ----------------------------------------------------------------

        static readonly Color BlueC = new Color(0.35f, 0.62f, 1f);
        /// <summary>Seconds a line fades in.</summary>
        const float DuckBark = 0.35f;
        /// <summary>Seconds the music stays down past a line.</summary>
        const float OgSurgeLen = 1.2f;

        // ---- state ---------------------------------------------------------------------------

        SwingPlayerMotor _motor;
        SwingInput _input;
        int _step;
        int _offer;
        bool _watchOffer;
        bool _froze;
        GameObject _hid;
        Choice _choice = new Choice();
        string _card;
        Transform _blueDoor, _strap;
        AudioSource _doorVoice;
        Light _doorLight;
        SwingStoryDamChopper _his;
        readonly List<SwingStoryDamChopper> _choppers = new List<SwingStoryDamChopper>();
        int _choppersDown;
        float _escapeAt = -1f;
        bool _flyCard, _launched, _retreated, _passedShown, _killing, _holdFire;
        float _flyCardAt, _flyToldFor = -1f, _passedAt;

        readonly HashSet<string> _ogUp = new HashSet<string>();
        readonly HashSet<string> _ogAsked = new HashSet<string>();
        SwingLockOn _hvLock;
        SwingInput _hvIn;
        SwingStoryDamChopper _hvNear, _hvOn, _hvWasOn;
        bool _hvOther, _hvMarked, _hvDidLock, _hvDidPower, _hvDidMove;
        int _hvSerial;
        int _hvDown0 = -1;
        float _hvSeenAt = -99f;
        int _hvStop = -1;
        readonly bool[] _hvDone = new bool[4];
        readonly bool[] _hvStopped = new bool[4];
        Func<Vector3?> _hvMarkNear, _hvMarkOn;
        Func<bool> _hvLocked, _hvPowered, _hvDowned, _hvMoved;

        /// <summary>A PA horn: where it stands and its voice.</summary>
        sealed class Horn
        {
            public Transform t;
            public AudioSource src;
        }

        /// <summary>Two answers drawn under a line, one of them picked.</summary>
        sealed class Choice
        {
            /// <summary>The answer picked: 0 the first, 1 the second.</summary>
            public int pick;

            /// <summary>Draws the two answers at a height on the screen.</summary>
            public void Draw(float y, string a, string b)
            {
                float k = SwingUI.K, W = Screen.width;
                for (int i = 0; i < 2; i++)
                {
                    bool on = pick == i;
                    var r = new Rect(W * (i == 0 ? 0.32f : 0.68f) - 160f * k, y, 320f * k, 56f * k);
                    SwingUI.Plate(r, on ? 0.8f : 0.45f);
                    SwingUI.Text(r, i == 0 ? a : b, on ? 34f : 28f, on ? SwingUI.Paper : SwingUI.Dim, TextAnchor.MiddleCenter, true);
                }
                SwingUI.Prompt(W * 0.5f, y + 96f * k, SwingPrompt.Accept, "CHOOSE");
            }
        }

        readonly List<Horn> _horns = new List<Horn>();
        Material _hornMat;
        readonly HashSet<string> _barked = new HashSet<string>();
        readonly List<(string clip, string text, int last, Func<bool> ok)> _barkQueue = new List<(string clip, string text, int last, Func<bool> ok)>();
        string _barkText;
        bool _barkOn;
        float _barkStartAt, _barkLen, _barkNextAt;
        float _deadUntil = -1f, _stutterUntil = -1f;
        bool _backSaid = true;
        SwingElectricArc _volt;
        bool _voltWas;

        // ---- short helpers --------------------------------------------------------------------

        static void Log(string s) => Debug.Log("[SWING] dam · " + s);
        /// <summary>A line for the outside log: a lesson move and what became of it.</summary>
        static void OutLog(string s) => Debug.Log("[SWING] dam · " + s);
        /// <summary>Reports a part of the chapter that failed, and carries on.</summary>
        static void Oops(string what, Exception e) => Debug.LogWarning("[SWING] dam · " + what + " failed: " + e);
        static float Smooth(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }
        static Vector3 Flatten(Vector3 v) { v.y = 0f; return v; }

        /// <summary>Whether a lesson move was ever done, as saved.</summary>
        static bool Did(string move) => PlayerPrefs.GetInt(OgKey + move, 0) == 1;
        /// <summary>Whether a move's prompt is up.</summary>
        bool OgUp(string move) => _ogUp.Contains(move);
        /// <summary>True while any of the hover's prompts is up.</summary>
        bool HoverPrompting
        {
            get
            {
                for (int i = 0; i < HvMoves.Length; i++) { if (OgUp(HvMoves[i])) { return true; } }
                return OgUp(HvClick) || OgUp(HvPick);
            }
        }

        /// <summary>How long a line lasts: its clip's length, or, with none, a time read from its text.</summary>
        static float LineLength(AudioClip clip, string text)
        {
            if (clip != null) { return clip.length; }
            int words = string.IsNullOrEmpty(text) ? 0 : text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
            return 0.8f + words / 2.6f;
        }

        // ---- the chapter itself ---------------------------------------------------------------

        /// <summary>True when he chose the blue man's side.</summary>
        bool Villain { get; set; }
        /// <summary>The top of the dam's axis, where the mast stands.</summary>
        Vector3 Axis => SwingDam.Built ? SwingDam.LightTop : (_motor != null ? _motor.transform.position + Vector3.up * 40f : Vector3.up * 40f);
        /// <summary>The root the chapter's props hang under.</summary>
        Transform Set
        {
            get
            {
                if (_set == null) { _set = new GameObject("~DamChapter").transform; _set.SetParent(transform, false); }
                return _set;
            }
        }
        /// <summary>True while another line's subtitle is up.</summary>
        bool LineUp => SwingSubtitle.Now != null;

        Transform _set, _column;
        AudioSource _music, _voiceNow;
        bool _hushWas, _speaking;
        float _blackAt = -1f, _failedAt = -1f;
        readonly Dictionary<string, (string key, string what, Func<Vector3?> mark, Func<bool> done)> _og
            = new Dictionary<string, (string key, string what, Func<Vector3?> mark, Func<bool> done)>();

        /// <summary>The powers the chapter has given by each of its steps, in order.</summary>
        static readonly (int from, string[] sets)[] StepPowers =
        {
            (Cross, new[] { "SWING", "GUNNER" }),
            (Fly, new[] { "FLIGHT", "ELECTRIC", "FIRE" }),
            (Done, new[] { "SPEED" }),
        };

        /// <summary>Begins the dam's chapter at a step (the crossing, the fight in the air); false
        /// when he can't play it now.</summary>
        public static bool Begin(int step)
        {
            if (Running) return false;
            if (!It.FindHim()) { Log("not begun: no player"); return false; }
            Running = true;
            It.Villain = SwingStoryOpening.Path == SwingStoryOpening.Villain;
            It._barked.Clear();
            It.Horns();
            It.HoverLessonBegin();
            Log("the chapter begins at step " + step + (It.Villain ? ", on the blue man's side" : ", on the city's side"));
            It.TryAgain(Mathf.Clamp(step, Cross, Done));
            return true;
        }

        /// <summary>Puts the chapter away, passed or not.</summary>
        public static void End()
        {
            if (!Running) return;
            It.StrikeFinale();
            It.StrikeHorns();
            It.StrikeChoppers();
            It.SetColumn(false);
            It.StrikeChamber();
            It.Music(null, 0f, 0.5f);
            Running = false; OwnsY = false;
            Log("the chapter put away");
        }

        void Update()
        {
            if (!Running) { OwnsY = false; return; }
            if (_motor == null && !FindHim()) { End(); return; }
            Vector3 me = _motor.transform.position;
            OwnsY = _offer != 0 || _step == Passed;
            StepBarks();
            StepPrompts();
            if (_failedAt > 0f)
            {
                // The failed card holds three seconds, and until he is back on his feet, then the
                // step is played again.
                if (Time.unscaledTime - _failedAt > 3f && !SwingPlayerDamage.Dead) { _failedAt = -1f; _card = null; _blackAt = Time.unscaledTime; TryAgain(_step); }
                return;
            }
            if (SwingPlayerDamage.Dead && _step < Passed)
            {
                _failedAt = Time.unscaledTime;
                _card = "MISSION FAILED";
                Log("MISSION FAILED · he went down, the step again");
                return;
            }
            switch (_step)
            {
                case Cross:
                    // Over on the island he makes for the chamber.
                    StepGive();
                    if (SwingDam.Built && (me - SwingDam.BridgeIslandEnd).sqrMagnitude < 12f * 12f) StageFor(Chamber);
                    break;
                case Chamber:
                    StepChamber();
                    break;
                case Fly:
                    _choppersDown = 0;
                    foreach (var h in _choppers) if (h != null && h.Down) _choppersDown++;
                    StepHoverLesson(me);
                    UpdateFinale();
                    if (!_flyCard) { _flyCard = true; _flyCardAt = Time.time; }
                    if (Opposing() == 0 && _offer == 0 && (_his == null || _his.Gone || _his.Down))
                    {
                        _step = Passed;
                        EnterPassed();
                    }
                    break;
                case Passed:
                    if (TickPassed(me) == Done) { _step = Done; PlayerPrefs.SetInt(SwingStoryOpening.StageKey, Done); PlayerPrefs.Save(); End(); }
                    break;
            }
        }

        void OnDestroy()
        {
            if (_it != this) return;
            _it = null;
            Running = false; OwnsY = false;
        }

        void OnGUI()
        {
            if (!Running || Event.current.type != EventType.Repaint) return;
            GUI.depth = -30;
            float W = Screen.width, H = Screen.height, k = SwingUI.K;
            DrawBark(W, H, k);
            DrawExtras(W, H, k);
            if (_card != null) SwingTitleCard.Paint("THE DAM", _card, null, 1f, new Color(0f, 0f, 0f, 0.6f));
        }

        /// <summary>Posts the prompts that are up, and marks each one done once its move is.</summary>
        void StepPrompts()
        {
            if (_og.Count == 0) return;
            string finished = null;
            foreach (var kv in _og)
            {
                var (key, what, mark, done) = kv.Value;
                if (done != null && done()) { finished = kv.Key; continue; }
                SwingHud.Prompt(SwingAsk.Named(SwingPrompt.Say(key), what), SwingHud.Pri.Teach);
                Vector3? at = mark?.Invoke();
                if (at.HasValue) SwingMarker.Post(at.Value, what, SwingMarker.Kind.Story, null, false);
            }
            if (finished == null) return;
            PlayerPrefs.SetInt(OgKey + finished, 1); PlayerPrefs.Save();
            OutLog("lesson · " + finished + " done");
            Undo(finished);
        }

        void SetColumn(bool on)
        {
            if (!on)
            {
                if (_column != null) UnityEngine.Object.Destroy(_column.gameObject);
                _column = null;
                return;
            }
            if (_column != null) return;
            // The column of light up the dam's axis: a tall glowing tube from the water to the mast.
            _column = new GameObject("The dam's column").transform;
            _column.SetParent(Set, false);
            Vector3 top = Axis;
            float foot = SwingOcean.RestY;
            _column.position = new Vector3(top.x, foot, top.z);
            var glow = SwingCourseMission.Glow("DamColumn", new Color(BlueC.r, BlueC.g, BlueC.b, 0.5f), SwingCourseMission.FadeUp());
            SwingCourseMission.Part(_column, "Column", SwingCourseMission.Tube(2.2f, Mathf.Max(10f, top.y - foot), 32), glow, 0f);
            Log("the column up the axis");
        }

        /// <summary>Puts a move's prompt up, with its key, its words, a marker and what makes it done.</summary>
        void Do(string move, string key, string what, Func<Vector3?> mark, Func<bool> done = null)
        {
            if (!_ogUp.Contains(move)) OutLog("lesson · " + move + " asked: " + what);
            _ogUp.Add(move);
            _ogAsked.Add(move);
            _og[move] = (key, what, mark, done);
        }

        /// <summary>Takes a move's prompt down.</summary>
        void Undo(string move)
        {
            _ogUp.Remove(move);
            _og.Remove(move);
        }

        /// <summary>Hands him, with its picture, the first of this step's powers he hasn't got yet.</summary>
        void StepGive()
        {
            if (SwingPowerGrant.Surging) return;
            foreach (var (from, sets) in StepPowers)
            {
                if (from != _step) continue;
                foreach (var set in sets)
                {
                    if (SwingAbilityWheel.StoryHas(set)) continue;
                    SwingPowerGrant.Grant(set);
                    return;
                }
            }
        }

        /// <summary>Gives him, without pictures, every power the chapter has given up to step.</summary>
        void PowersFor(int step)
        {
            foreach (var (from, sets) in StepPowers)
            {
                if (from > step) continue;
                foreach (var set in sets) SwingAbilityWheel.StoryGive(set);
            }
            PlayerPrefs.Save();
        }

        /// <summary>The night ends: the clock goes to half past six in the morning.</summary>
        void Daybreak()
        {
            var tod = UnityEngine.Object.FindFirstObjectByType<SwingTimeOfDay>();
            // 6:30 is 20 on the 0 to 100 clock.
            if (tod != null) tod.SetTOD(20f);
            SwingWeather.Hold(0, 600f);
        }

        /// <summary>Plays the chapter's music clip from a time, fading over fade seconds; a null
        /// clip fades the music out.</summary>
        void Music(string clip, float from, float fade)
        {
            if (_music == null)
            {
                _music = gameObject.AddComponent<AudioSource>();
                _music.playOnAwake = false; _music.loop = true; _music.spatialBlend = 0f; _music.priority = 16;
            }
            _musicFade = Mathf.Max(0.01f, fade);
            if (clip == null) { _musicWant = 0f; return; }
            var c = Resources.Load<AudioClip>("Music/" + clip);
            if (c == null) { Log("no Music/" + clip + " yet: silent"); _musicWant = 0f; return; }
            _music.clip = c;
            _music.time = Mathf.Min(from, c.length - 0.05f);
            _music.volume = 0f;
            _music.Play();
            _musicWant = 0.8f;
        }

        float _musicWant, _musicFade = 1f;

        void LateUpdate()
        {
            float now = Time.unscaledTime;
            if (_speakSrc != null && now >= _speakAt) { _speakSrc.Play(); _speakSrc = null; }
            if (_speaking && now > _speakEnd) SpokeEnd();
            if (_music == null) return;
            _music.volume = Mathf.MoveTowards(_music.volume, _musicWant, Time.unscaledDeltaTime * 0.8f / _musicFade);
            if (_music.volume <= 0.001f && _musicWant <= 0f && _music.isPlaying) _music.Stop();
        }

        /// <summary>Watches for him coming near the shark man's chopper, then puts the offer to him
        /// and reads his answer.</summary>
        void OfferTick(Vector3 me)
        {
            if (_offer == 0)
            {
                if (_his == null || _his.Down || _his.Gone || (_his.Position - me).sqrMagnitude > 40f * 40f) return;
                _offer = 3;
                _choice.pick = 0;
                // The world holds still while he answers.
                _froze = SwingSpiderSense.Override < 0f;
                if (_froze) SwingSpiderSense.Override = 0.05f;
                if (_input != null) _input.SetSettingsOpen(true);
                Log("the offer: team up, or kill him");
                return;
            }
            var kb = UnityEngine.InputSystem.Keyboard.current;
            var pad = UnityEngine.InputSystem.Gamepad.current;
            if (kb != null && (kb.leftArrowKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame)) _choice.pick = 0;
            if (kb != null && (kb.rightArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame)) _choice.pick = 1;
            if (pad != null && pad.dpad.ReadValue().x < -0.5f) _choice.pick = 0;
            if (pad != null && pad.dpad.ReadValue().x > 0.5f) _choice.pick = 1;
            bool accept = (kb != null && (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame))
                || (pad != null && pad.buttonSouth.wasPressedThisFrame);
            if (!accept) return;
            bool team = _choice.pick == 0;
            OfferOver();
            _watchOffer = false;
            if (team)
            {
                // Teamed up: he lets the shark man go.
                _retreated = true;
                _escapeAt = Time.time + 1.5f;
                Log("he teams up with the shark man: he goes");
            }
            else
            {
                _killing = true;
                _his.takeable = true;
                _escapeAt = Time.time + 6f;
                Log("he goes for the shark man");
            }
        }

        /// <summary>Closes the offer, and gives back the world's clock and his controls.</summary>
        void OfferOver()
        {
            if (_froze && Mathf.Approximately(SwingSpiderSense.Override, 0.05f)) SwingSpiderSense.Override = -1f;
            _froze = false;
            if (_hid != null) { _hid.SetActive(true); _hid = null; }
            if (_input != null && !SwingCutscene.Playing) _input.SetSettingsOpen(false);
            _offer = 0;
        }

        /// <summary>How many choppers are still against him.</summary>
        int Opposing()
        {
            int n = 0;
            foreach (var h in _choppers)
            {
                // Against him: the police when he stands with the blue man, the blue man's otherwise.
                if (h == null || h == _his || h.Down || h.Gone) continue;
                if (h.police == Villain) n++;
            }
            return n;
        }

        void DrawSub(float W, float H, float k, float y, string who, Color c, string line, float a = 1f)
        {
            if (a <= 0.002f || string.IsNullOrEmpty(line)) return;
            float nameW = string.IsNullOrEmpty(who) ? 0f : SwingUI.Width(who, 22f, true) + 16f * k;
            float lineW = SwingUI.Width(line, 28f, false);
            float w = nameW + lineW + 48f * k;
            var r = new Rect((W - w) * 0.5f, y, w, 48f * k);
            SwingUI.Plate(r, 0.6f * a);
            if (nameW > 0f)
                SwingUI.Text(new Rect(r.x + 24f * k, r.y, nameW, r.height), who, 22f, new Color(c.r, c.g, c.b, a), TextAnchor.MiddleLeft, true);
            SwingUI.Text(new Rect(r.x + 24f * k + nameW, r.y, lineW + 8f, r.height), line, 28f,
                new Color(SwingUI.Paper.r, SwingUI.Paper.g, SwingUI.Paper.b, a), TextAnchor.MiddleLeft);
        }

        /// <summary>How black the screen is faded, 0..1: a step played again comes up out of black
        /// over a second.</summary>
        float FadeBlack()
        {
            if (_blackAt < 0f) return 0f;
            float t = Time.unscaledTime - _blackAt;
            if (t > 1.2f) { _blackAt = -1f; return 0f; }
            return 1f - Smooth((t - 0.2f) / 1f);
        }

        bool FindHim()
        {
            if (_motor == null) _motor = UnityEngine.Object.FindFirstObjectByType<SwingPlayerMotor>();
            if (_motor != null && _input == null) _input = _motor.GetComponent<SwingInput>();
            return _motor != null;
        }

        /// <summary>Where a step starts him, and facing where: the crossing at the city's end of the
        /// bridge, the rest at its island end. False without the dam.</summary>
        bool StartSpot(int step, out Vector3 at, out float yaw)
        {
            at = Vector3.zero; yaw = 0f;
            if (!SwingDam.Built) return false;
            if (step <= Cross)
            {
                at = SwingDam.BridgeCityEnd;
                Vector3 over = SwingDam.BridgeIslandEnd - at;
                yaw = Mathf.Atan2(over.x, over.z) * Mathf.Rad2Deg;
                return true;
            }
            at = SwingDam.BridgeIslandEnd;
            yaw = SwingDam.BridgeIslandEndYaw;
            return true;
        }

        /// <summary>Sets a step up: his powers so far, and what the step holds.</summary>
        void StageFor(int step)
        {
            _step = step;
            _card = null;
            PowersFor(step - 1);
            // The chamber's case and button stand in its own step alone.
            StrikeChamber();
            if (step == Fly)
            {
                StrikeChoppers();
                SpawnChoppers();
                _flyCard = false;
                _watchOffer = true;
                SetColumn(true);
                Music("dam_fly", 0f, 2f);
                Bark("dam_fly_warn", "Air units inbound. Hold the island.", Fly);
            }
            else if (step == Chamber)
            {
                SwingStoryDamSignal.StandCase();
                Button();
            }
            else if (step == Cross)
            {
                Music("dam_cross", 0f, 2f);
                Bark("dam_cross_warn", "Unidentified on the bridge. All posts, eyes up.", Cross);
            }
            Log("step " + step + (step == Cross ? " · the crossing" : step == Chamber ? " · the chamber" : step == Fly ? " · the fight in the air" : ""));
        }

        /// <summary>The choppers of the fight in the air: four against him, and the shark man's.</summary>
        void SpawnChoppers()
        {
            Vector3 c = _motor.transform.position;
            for (int i = 0; i < 5; i++)
            {
                bool his = i == 4;
                float a = i * Mathf.PI * 2f / 5f;
                var go = new GameObject(his ? "The shark man's chopper" : "Chopper " + i);
                go.transform.SetParent(Set, false);
                go.transform.position = c + new Vector3(Mathf.Cos(a) * 60f, 35f + i * 4f, Mathf.Sin(a) * 60f);
                var mat = new Material(Shader.Find("Standard")) { color = his ? BlueC : Color.gray };
                var body = SwingPrimitives.Create(go.transform, "Cabin", PrimitiveType.Capsule, mat);
                body.localRotation = Quaternion.Euler(90f, 0f, 0f);
                body.localScale = new Vector3(2.4f, 3.2f, 2.4f);
                var box = go.AddComponent<BoxCollider>();
                box.size = new Vector3(2.4f, 2.4f, 6f);
                var damage = go.AddComponent<SwingHeliDamage>();
                damage.rig = new SwingHeliDamage.Rig { Damage = damage, Flight = new SwingHeliDamage.FlightSeat() };
                go.AddComponent<SwingHeli>();
                var h = go.AddComponent<SwingStoryDamChopper>();
                // Against him: the police when he sides with the blue man, the blue man's otherwise.
                h.police = his ? !Villain : Villain;
                h.takeable = !his;
                h.topSpeed = 30f;
                _choppers.Add(h);
                if (his) _his = h;
            }
            Log(_choppers.Count + " choppers up, " + Opposing() + " against him");
        }

        void StrikeChoppers()
        {
            foreach (var h in _choppers) if (h != null) UnityEngine.Object.Destroy(h.gameObject);
            _choppers.Clear();
            _choppersDown = 0;
            _his = null;
        }

        /// <summary>The crossing played again from the city's end of the bridge.</summary>
        int TryAgainCross()
        {
            if (FindHim() && StartSpot(Cross, out Vector3 at, out float yaw))
            {
                SwingFastTravel.ToSpot(_motor, at, out string how);
                _motor.FaceYaw(yaw);
                // The camera looks the way he faces, over the bridge.
                var cam = UnityEngine.Object.FindFirstObjectByType<SwingCameraRig>();
                if (cam != null) cam.SnapLook(yaw, 0f);
            }
            StrikeChoppers();
            StageFor(Cross);
            return Cross;
        }

        // ---- the chamber --------------------------------------------------------------------------

        Transform _buttonPost;
        SwingDamButton _button;
        bool _signalOn;

        /// <summary>The chamber's step: the button by the core is marked; pressed, it plays the
        /// signal, and the signal over (played or skipped) the fight in the air begins from the
        /// island's end of the bridge.</summary>
        void StepChamber()
        {
            if (_signalOn)
            {
                if (!SwingStoryDamSignal.Playing) { _signalOn = false; TryAgain(Fly); }
                return;
            }
            if (_button == null) return;
            if (!_button.Pressed) { SwingMarker.Post(_button.transform.position, "THE CORE", SwingMarker.Kind.Story); return; }
            _signalOn = SwingStoryDamSignal.Play(false);
            if (!_signalOn) { Log("the signal didn't play: on to the fight in the air"); TryAgain(Fly); }
        }

        /// <summary>Stands the button that wakes the core: on a post on the line in from the chamber's
        /// door, facing the door, at his eye.</summary>
        void Button()
        {
            Vector3 c = SwingDam.ChamberCentre, e = Flatten(SwingDam.ChamberDoorAt - c).normalized;
            var steel = new Material(Shader.Find("Standard")) { name = "ButtonPost", color = new Color(0.3f, 0.3f, 0.32f) };
            _buttonPost = SwingPrimitives.Create(Set, "The core's button post", PrimitiveType.Cube, steel);
            _buttonPost.SetPositionAndRotation(c + e * 11f + Vector3.up * 1.3f, Quaternion.LookRotation(e));
            _buttonPost.localScale = new Vector3(0.6f, 2.6f, 0.4f);
            _buttonPost.gameObject.AddComponent<BoxCollider>();
            var red = new Material(Shader.Find("Standard")) { name = "Button", color = new Color(0.85f, 0.1f, 0.08f) };
            var b = SwingPrimitives.Create(_buttonPost, "The core's button", PrimitiveType.Cylinder, red);
            b.localPosition = new Vector3(0f, 0.35f, 0.6f);
            b.localRotation = Quaternion.Euler(90f, 0f, 0f);
            b.localScale = new Vector3(0.25f, 0.075f, 0.058f);
            _button = b.gameObject.AddComponent<SwingDamButton>();
        }

        /// <summary>Takes the chamber's case and button away, and puts the dam back as built.</summary>
        void StrikeChamber()
        {
            if (_buttonPost != null) UnityEngine.Object.Destroy(_buttonPost.gameObject);
            _buttonPost = null; _button = null; _signalOn = false;
            SwingCase.Strike();
            SwingDam.ResetState();
        }

        /// <summary>A line's volume on the PA.</summary>
        float LineLevel(float level) => level * SwingSfx.Volume;

        /// <summary>Says a clip on a source after a delay, the music hushed under it: it fades in
        /// over duck seconds and the music stays down surge seconds past its end.</summary>
        void Speak(AudioSource src, AudioClip clip, float duck, float surge, float delay)
        {
            if (src == null || clip == null) return;
            if (!_speaking) { _hushWas = SwingMusic.Hush; _speaking = true; }
            SwingMusic.Hush = true;
            src.clip = clip;
            src.volume = LineLevel(0.8f);
            _voiceNow = src;
            _speakAt = Time.unscaledTime + delay;
            _speakEnd = _speakAt + clip.length + surge;
            if (delay <= 0f) src.Play(); else _speakSrc = src;
        }

        AudioSource _speakSrc;
        float _speakAt, _speakEnd;

        /// <summary>The line is over: the music comes back.</summary>
        void SpokeEnd()
        {
            if (!_speaking) return;
            _speaking = false;
            _voiceNow = null; _speakSrc = null;
            SwingMusic.Hush = _hushWas;
        }
    }
}
