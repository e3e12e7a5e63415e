using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // The gun range's two missions, each started from a golden ring.
    //
    // a. Shooting lesson: the range's stages in order. Each stage first asks for its weapon
    //    through the gun wheel, with a demo until it is in hand, then raises its targets all
    //    together or one at a time. The score weighs how well each target was hit against
    //    the rounds spent on the whole lesson.
    //
    // b. Shoot house: walking into a room raises its red hostiles and blue friendlies. Each
    //    hostile left standing adds five seconds, each friendly shot ten and a banner. A
    //    first run opens with a cover drill before the clock starts.
    //
    // Best score and best time are kept per mission; a story run also records each as done.
    [DefaultExecutionOrder(71)]
    public sealed class SwingRangeMission : MonoBehaviour
    {
        // -- 1. The cover DRILL --

        // Opens a first shoot house: take cover, lean out and shoot a red, blind fire, move to
        // the next crate, shoot the red and not the blue, then leave cover and the clock starts.
        public const string StoryDrillKey = "swing.story.range.coverdrill";
        const string SandboxDrillKey = "swing.range.coverdrill";

        // Rounds blind fire has to send from behind cover before the drill moves on.
        const int BlindRounds = 3;

        enum Drill { Off, TakeCover, LeanOut, BlindFire, NextCover, RedBlue, LeaveCover }

        Drill _drill;
        int _shotsSeen;
        int _blindShots;
        float _reachAt;
        bool _inReach;

        // Story and sandbox keep separate drill keys, so a story run still shows the drill
        // after a sandbox one.
        static string DrillKey
        {
            get { return SwingSaveGame.InStory ? StoryDrillKey : SandboxDrillKey; }
        }

        public static bool InHouse
        {
            get { return _instance && _instance._state == State.House; }
        }

        public static bool InCoverDrill
        {
            get { return _instance && _instance._state == State.House && _instance._drill != Drill.Off; }
        }

        // A first shoot house opens with the drill and holds the clock; otherwise the drill
        // crates come down straight away.
        void DrillBegin()
        {
            // The drill needs its unseen key and the drill props; without either the crates are
            // broken and the clock starts from Begin.
            bool show = PlayerPrefs.GetInt(DrillKey, 0) == 0 && SwingGunRange.Drill != null;
            _drill = show ? Drill.TakeCover : Drill.Off;
            if (show)
                Debug.Log("[SWING] range · cover drill: on, the clock waits for it");
            else
                SwingGunRange.DrillCratesBreak();
        }

        void DrillStep(Drill to)
        {
            var d = SwingGunRange.Drill;
            _drill = to;
            SwingSfx.Ui("gate");
            Debug.Log("[SWING] range · cover drill: " + to);
            switch (to)
            {
                case Drill.LeanOut: d.red1.Raise(); break;
                // Blind fire counts from the current shot total, so rounds fired before this step
                // do not count.
                case Drill.BlindFire: d.red1.Raise(); _shotsSeen = _gunner.ShotCount; _blindShots = 0; break;
                case Drill.NextCover: d.red1.Lower(); break;
                case Drill.RedBlue: d.red2.Raise(); d.blue.Raise(); break;
                case Drill.LeaveCover: d.red2.Lower(); d.blue.Lower(); break;
            }
        }

        // Each step waits on what the player does: taking cover, hitting a red, enough blind
        // rounds, holding cover close to the second crate, and leaving cover.
        void TickDrill()
        {
            var d = SwingGunRange.Drill;
            Vector3 p = _motor.transform.position;
            Vector3 second = d.crateB.position - p;
            switch (_drill)
            {
                case Drill.TakeCover:
                    // SwingCover.InReach costs a capsule probe, so it looks five times a second.
                    if (Time.unscaledTime >= _reachAt)
                    {
                        // This only refreshes the cached reach flag that DrillBox reads; moving on
                        // waits on Holding.
                        _reachAt = Time.unscaledTime + 0.2f;
                        _inReach = SwingCover.InReach;
                    }
                    SwingMarker.Post(d.crateA.position + Vector3.up * 1.1f, "COVER",
                                     SwingMarker.Kind.Story);
                    if (SwingCover.Holding) DrillStep(Drill.LeanOut);
                    break;
                case Drill.LeanOut:
                    if (d.red1.Hit) DrillStep(Drill.BlindFire);
                    break;
                case Drill.BlindFire:
                    // Only shots fired from behind the crate, not leaning out, count.
                    if (_gunner.ShotCount != _shotsSeen)
                    {
                        if (SwingCover.Holding && SwingCover.AimOut < 0.3f)
                            _blindShots += _gunner.ShotCount - _shotsSeen;
                        // The baseline advances even for shots fired leaning out, so those shots
                        // are dropped rather than counted later.
                        _shotsSeen = _gunner.ShotCount;
                    }
                    if (_blindShots >= BlindRounds) DrillStep(Drill.NextCover);
                    break;
                case Drill.NextCover:
                    SwingMarker.Post(d.crateB.position + Vector3.up * 1.1f, "NEXT COVER",
                                     SwingMarker.Kind.Story);
                    // Only the horizontal distance to the second crate counts.
                    if (SwingCover.Holding &&
                        new Vector2(second.x, second.z).magnitude < 2.8f) DrillStep(Drill.RedBlue);
                    break;
                case Drill.RedBlue:
                    if (d.red2.Hit) DrillStep(Drill.LeaveCover);
                    break;
                case Drill.LeaveCover:
                    // Leaving cover is the only way out of the last step, apart from a skip or
                    // leaving the range.
                    if (!SwingCover.Active) DrillDone();
                    break;
            }
        }

        void DrillDone()
        {
            var d = SwingGunRange.Drill;
            if (d != null)
            {
                d.red1.Lower();
                d.red2.Lower();
                d.blue.Lower();
            }
            SwingGunRange.DrillCratesBreak();
            _drill = Drill.Off;
            // Marks the drill as seen under the current story or sandbox key, so later runs of the
            // same kind go straight to the clock.
            PlayerPrefs.SetInt(DrillKey, 1);
            PlayerPrefs.Save();
            // The clock restarts here, so time spent in the drill is not part of the clear.
            _startTime = Time.time;
            // Shots and friendlies from the drill do not count against the clear.
            _shotsAtStart = _gunner.ShotCount;
            _friendliesShot = 0;
            SwingSfx.Ui("checkpoint");
            SwingToast.Say("THE CLOCK IS RUNNING", SwingToast.Rank.Info, 2.5f, "range");
            Debug.Log("[SWING] range · cover drill: done, the clock is running");
        }

        string DrillTitle()
        {
            switch (_drill)
            {
                case Drill.TakeCover: return "GET BEHIND THE CRATE";
                case Drill.LeanOut: return "LEAN OUT AND SHOOT THE RED";
                case Drill.BlindFire: return "BLIND FIRE";
                case Drill.NextCover: return "RUN TO THE NEXT COVER";
                case Drill.RedBlue: return "SHOOT THE RED, NOT THE BLUE";
                default: return "LEAVE COVER";
            }
        }

        // The drill's teaching box, drawn only while the player is not leaning out.
        void DrillBox()
        {
            if (SwingCover.AimOut > 0.3f) return;
            bool behind = SwingCover.Holding;
            switch (_drill)
            {
                case Drill.TakeCover:
                    if (_inReach)
                        SwingTeachBox.Draw(DrillTitle(), AskCover, default,
                            "Close to something solid, press it.");
                    break;
                case Drill.LeanOut:
                    if (!behind) SwingTeachBox.Draw("BACK BEHIND COVER", AskCover, default,
                        "Then lean out from there.");
                    else SwingTeachBox.Draw(DrillTitle(), SwingAsk.Aim("LEAN OUT"),
                        SwingAsk.Fire("SHOOT"), "Let go of the aim and you're back behind it.");
                    break;
                case Drill.BlindFire:
                    if (!behind) SwingTeachBox.Draw("BACK BEHIND COVER", AskCover, default,
                        "Then fire from there.");
                    else SwingTeachBox.Draw(DrillTitle(), SwingAsk.Fire("BLIND FIRE"),
                        default, "Fire without leaning out: head down, gun up, and it goes wide.");
                    break;
                case Drill.NextCover:
                    SwingTeachBox.Draw(DrillTitle(), SwingAsk.Jump("NEXT COVER"),
                        default, "Look at the next crate and press it: a low run, in behind it.");
                    break;
                case Drill.RedBlue:
                    SwingTeachBox.Draw(DrillTitle(), SwingAsk.Aim("LEAN OUT"), SwingAsk.Fire("SHOOT"),
                                       "Red is a hostile. Blue has its hands up: ten seconds on your time.");
                    break;
                case Drill.LeaveCover:
                    SwingTeachBox.Draw(DrillTitle(), SwingAsk.Click(SwingBtn.LSClick, "SHIFT", "LEAVE COVER"),
                                       default, "Then the clock starts.");
                    break;
            }
        }

        // The HUD lines for the drill; returns how many asks it filled.
        int PostDrill()
        {
            int n = 0;
            SwingHud.Step("range", "SHOOT HOUSE  ·  COVER DRILL");
            SwingHud.Objective(DrillTitle());
            bool shooting = _drill == Drill.LeanOut || _drill == Drill.RedBlue;
            if (shooting && _gunner && _gunner.CurrentAmmo <= 0 && !_gunner.Reloading)
                _asks[n++] = SwingAsk.Press(SwingBtn.LB, "R", "RELOAD");
            else if (shooting && SwingCover.AimOut > 0.3f)
                _asks[n++] = SwingAsk.Fire("SHOOT");
            return n;
        }

        // Whether a story run has finished each mission, read anywhere.
        public const string StoryLessonKey = "swing.story.range.lesson";
        public const string StoryHouseKey = "swing.story.range.house";
        public static bool StoryLessonDone { get { return PlayerPrefs.GetInt(StoryLessonKey, 0) == 1; } }
        public static bool StoryHouseDone { get { return PlayerPrefs.GetInt(StoryHouseKey, 0) == 1; } }
        public static bool StoryBothDone { get { return StoryLessonDone && StoryHouseDone; } }

        // OwnsY is whether this mission holds the Y verb this frame; AtStartRing is the ring
        // being stood in (1 lesson, 2 house) while idle, or 0.
        public static bool OwnsY { get; private set; }

        public static int AtStartRing
        {
            get { return _instance && _instance._state == State.Idle && OwnsY ? _instance._inRing : 0; }
        }

        // -- watchers other systems read without a reference --

        static SwingRangeMission _instance;
        public static bool Running
        {
            get
            {
                return _instance && (_instance._state == State.Lesson || _instance._state == State.House);
            }
        }

        public static bool ResultsUp
        {
            get { return _instance && _instance._state == State.Results; }
        }

        enum State { Idle, Lesson, House, Results }

        const float RingRadius = 1.6f;
        const float QuitHoldSeconds = 1.2f;
        const float LeaveMetres = 95f;
        const string BestLessonKey = "swing.range.lesson.bestScore";
        const string BestHouseKey = "swing.range.house.bestTime";

        SwingPlayerMotor _motor;
        SwingInput _input;
        SwingGunner _gunner;
        float _lookedAt = -10f;

        Transform _root, _lessonRing, _houseRing, _finishRing;
        Material _glowA, _glowB, _glowF;

        State _state = State.Idle;
        int _hadAbility;            // what the wheel said before the lesson and the house
        bool _handed;               // falls back at the end however the run ended
        Vector3 _startedAt;
        float _startTime;
        float _quitHeld;
        float _resultsAt;
        bool _yDown;
        bool _quitArmed;
        bool _yFromRing;            // the E that started the run is still held
        int _shotsAtStart;
        int _shotsAtStage;

        // lesson
        int _stage;
        readonly List<float> _stagePoints = new List<float>(8);
        int _stageHits;
        int _present;               // pattern: the target up now, -1 before the first raise
        float _stageAt;
        float _nextAt;
        float _points;
        int _hits;
        int _shown;
        string _rank = "";
        float _houseTime;           // the score's clock
        bool _wasLesson;            // what the results are showing
        bool _newBest;
        int _score;
        float _accuracy;
        float _best;
        readonly SwingAsk[] _asks = new SwingAsk[6];

        // ring
        int _inRing;                // which mission's start you are standing in: 0, 1 lesson, 2 house
        float _practiceAt;
        const float DemoAgain = 8f; // seconds before the wheel demo plays again

        float _demoAgainAt;

        // house
        int _hostilesDown;
        int _hostiles;              // silhouettes behind closed doors
        int _friendliesShot;
        bool _arming;               // lesson: waiting for the stage's weapon to be in hand
        bool _yPressArming;         // whether the current Y press began while arming
        bool _waiting;              // lesson: the gap before the next patterned target

        float _rawTime;
        int _standing;
        string _lessonNote;         // the two ring labels' best notes
        string _houseNote;

        float _notesAt = -10f;
        readonly SwingCardRow[] _rows = new SwingCardRow[8];
        int _rowsN;

        float _rowsAt = -1f;

        void Update()
        {
            // Cleared each frame; only the current state's tick can claim Y again.
            OwnsY = false;
            // The player is looked up at most twice a second while missing, to keep
            // FindFirstObjectByType calls rare.
            if (!_motor && Time.unscaledTime - _lookedAt > 0.5f)
            {
                _lookedAt = Time.unscaledTime;
                _motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (_motor)
                {
                    _input = _motor.GetComponent<SwingInput>();
                    _gunner = _motor.GetComponentInChildren<SwingGunner>();
                }
                // Falls back to any gunner in the scene when none sits under the player.
                if (_motor && !_gunner) _gunner = FindFirstObjectByType<SwingGunner>();
            }
            if (!_motor || !SwingGunRange.Built || SwingHomeScreen.HudSuppressed)
            {
                // With no player, no built range or the HUD hidden, a running mission is ended
                // silently and the markers hidden.
                if (Running) Leave("");
                _state = State.Idle;
                if (_root) _root.gameObject.SetActive(false);
                return;
            }
            EnsureMarkers();
            _root.gameObject.SetActive(true);

            switch (_state)
            {
                case State.Idle: TickIdle(); break;
                // TickRun can leave the mission, so the mission tick only runs if the state
                // survived it.
                case State.Lesson: TickRun(); if (_state == State.Lesson) TickLesson(); break;
                case State.House: TickRun(); if (_state == State.House) TickHouse(); break;
                case State.Results: TickResults(); break;
            }
            Post();
        }

        // Out of both missions: the two start rings pulse, the lesson's targets are open for
        // free practice, and E inside a ring starts its mission.
        void TickIdle()
        {
            Place(_lessonRing, SwingGunRange.LessonRing, true);
            Place(_houseRing, SwingGunRange.HouseRing, true);
            _finishRing.gameObject.SetActive(false);
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * 3f);
            // The alpha pulses between 0.16 and 0.32 about every two seconds.
            _glowB.color = _glowA.color = new Color(Gold.r, Gold.g, Gold.b, 0.16f + 0.16f * pulse);

            Vector3 p = _motor.transform.position;
            FreePractice(p);
            bool lesson = CanStart() && In(p, SwingGunRange.LessonRing);
            bool house = CanStart() && In(p, SwingGunRange.HouseRing);
            // The lesson ring wins if the player somehow stands in both.
            _inRing = lesson ? 1 : house ? 2 : 0;
            if (_inRing == 0) return;
            // Y is this ring's, and only a real E starts what is under it.
            OwnsY = true;
            if (_input && _input.InteractPressed)
                Begin(lesson);
        }

        // Near the lesson ring, the practice targets of the standing stages pop back up a
        // few seconds after they go down; away from it they are lowered.
        void FreePractice(Vector3 p)
        {
            if (Time.time < _practiceAt) return;
            _practiceAt = Time.time + 0.5f;
            // Practice is live within 75 m of the lesson ring.
            bool atLesson = (p - SwingGunRange.LessonRing).sqrMagnitude < 75f * 75f;
            foreach (var stage in SwingGunRange.Stages)
            {
                if (stage.exposure > 0f) continue;      // patterned stages stay down
                // This stage is skipped by its name; the name has to match the stage data exactly.
                if (stage.name == "MOVERS") continue;
                foreach (var t in stage.targets)
                    if (!atLesson || !t.practice)
                    {
                        if (t.Up) t.Lower();
                    }
                    else if (!t.Up && Time.time - t.ChangedAt > 3f)
                        t.Raise();
            }
        }

        // Standing in a start ring: close on the ground plane and near its height.
        static bool In(Vector3 p, Vector3 ring)
        {
            Vector3 d = p - ring;
            // Within 2 m across the ground and 2.5 m in height.
            return new Vector2(d.x, d.z).sqrMagnitude < 2f * 2f && Mathf.Abs(d.y) < 2.5f;
        }

        // Not while driving, seated, dead, on the course, or in a menu.
        bool CanStart()
        {
            if (SwingDriver.Active || SwingDriver.Transitioning || _motor.Seated ||
                SwingPlayerDamage.Dead) return false;
            if (SwingCourseMission.Running) return false;
            // With no input component, only the driving, seated, dead and course checks apply.
            return !_input || (!_input.MenuOpen && !_input.SettingsOpen && !_input.CharacterStudioActive);
        }

        void Begin(bool lesson)
        {
            if (!_gunner)
            {
                Banner("NO GUN TO SHOOT WITH");
                return;
            }
            // Taking the gunner slot records the wheel's previous ability so Leave, TickResults or
            // Again can give it back.
            _handed = SwingAbilityWheel.Hand("GUNNER", out _hadAbility);
            if (!_handed) { Banner("GUNNER IS NOT ON THE WHEEL"); return; }

            LowerAll();
            _startedAt = lesson ? SwingGunRange.LessonRing : SwingGunRange.HouseRing;
            _startTime = Time.time;
            _quitHeld = 0f;
            _quitArmed = false;
            _yDown = false;
            // The E that started the run is still down: until it is released once it does
            // not count as a press on the run's own Y.
            _yFromRing = true;
            _shotsAtStart = _gunner.ShotCount;
            _hits = 0;
            _shown = 0;
            _points = 0f;
            _stagePoints.Clear();
            Hook(true);

            if (lesson)
            {
                _state = State.Lesson;
                _gunner.MissionWeapon(SwingGunner.Weapon.Rifle, 0);
                StartStage(0);
                Debug.Log("[SWING] range · lesson started");
            }
            else
            {
                _state = State.House;
                _hostilesDown = 0;
                _friendliesShot = 0;
                _hostiles = 0;
                foreach (var room in SwingGunRange.Rooms)
                {
                    // Rooms are re-armed so that entering them raises their targets again.
                    room.sprung = false;
                    foreach (var t in room.targets)
                        if (t.kind == SwingRangeTarget.Kind.Hostile) _hostiles++;
                }
                _gunner.MissionWeapon(SwingGunner.Weapon.Rifle, 0);
                SwingSfx.Ui("checkpoint");
                DrillBegin();
                Debug.Log("[SWING] range · shoot house started");
            }
        }

        // The pause menu's Restart and Leave Range.
        public static void MenuRetry() { if (Running) _instance.Again(); }
        public static void MenuQuit() { if (Running) _instance.Leave("RANGE CLOSED"); }

        // Routes every target's hits to OnStruck while a mission runs, and clears them after.
        void Hook(bool on)
        {
            foreach (var stage in SwingGunRange.Stages)
                foreach (var t in stage.targets)
                    t.Struck = on ? OnStruck : (System.Action<SwingRangeTarget, float, Vector3, SwingGunner.Weapon>)null;
            foreach (var room in SwingGunRange.Rooms)
                foreach (var t in room.targets)
                    t.Struck = on ? OnStruck : (System.Action<SwingRangeTarget, float, Vector3, SwingGunner.Weapon>)null;
            var d = SwingGunRange.Drill;
            if (d != null)
                d.red1.Struck = d.red2.Struck = d.blue.Struck =
                    on ? OnStruck : (System.Action<SwingRangeTarget, float, Vector3, SwingGunner.Weapon>)null;
        }

        static void LowerAll()
        {
            foreach (var stage in SwingGunRange.Stages)
                foreach (var t in stage.targets) if (t.Up) t.Lower();
            foreach (var room in SwingGunRange.Rooms)
                foreach (var t in room.targets) if (t.Up) t.Lower();
            var d = SwingGunRange.Drill;
            if (d != null)
            {
                if (d.red1.Up) d.red1.Lower();
                if (d.red2.Up) d.red2.Lower();
                if (d.blue.Up) d.blue.Lower();
            }
        }

        void TickRun()
        {
            OwnsY = !YSwaps;
            Place(_lessonRing, SwingGunRange.LessonRing, false);
            Place(_houseRing, SwingGunRange.HouseRing, false);
            if (SwingDriver.Active || SwingPlayerDamage.Dead) { Leave("RANGE CLOSED"); return; }
            if ((_motor.transform.position - _startedAt).sqrMagnitude > LeaveMetres * LeaveMetres) { Leave("LEFT THE RANGE"); return; }
            // The wheel switching the gunner off ends the run; the hand is already gone.
            if (!SwingAbilityWheel.GunnerEnabled) { _handed = false; Leave("RANGE CLOSED"); return; }

            bool held = _input && _input.InteractHeld;
            if (_yFromRing)
            {
                // Arrival is not a press: count Y down only once a release has occurred.
                if (!held) _yFromRing = false;
                held = false;
            }
            if (held)
            {
                // Whether the press began while arming is decided at the press.
                if (!_yDown) _yPressArming = _arming;
                _quitHeld += Time.unscaledDeltaTime;
                _yDown = true;
                if (_quitHeld >= QuitHoldSeconds) _quitArmed = true;
            }
            else
            {
                // A short tap restarts; a long hold leaves.
                if (_yDown && !_quitArmed && _quitHeld < 0.35f && !_yPressArming) Again();
                _yDown = false;
                _quitHeld = 0f;
            }
            // Leaving fires on release after the full hold, not while the button is still down.
            if (_quitArmed && !held) { Leave("RANGE CLOSED"); return; }
        }

        // Again: the lesson replays its current stage; the house skips a running drill, or
        // puts the player back on the front ring and starts the clear over.
        void Again()
        {
            LowerAll();
            if (_state == State.Lesson)
            {
                _hits -= _stageHits;
                _points -= _stagePoints[_stage];
                StartStage(_stage);
                return;
            }
            if (_drill != Drill.Off)
            {
                // During the drill, Again skips the drill and starts the clock instead of
                // resetting the house.
                DrillDone();
                return;
            }
            // The player is never moved while seated.
            if (_motor.Seated) return;
            var web = _motor.GetComponent<SwingWebSystem>();
            // Releasing both web hands first stops a live web from pulling the body away from the
            // ring.
            if (web) { web.Release(web.leftHand); web.Release(web.rightHand); }
            _motor.ResetTraversalState();
            _motor.ForgetSafePosition();
            var body = _motor.GetComponent<Rigidbody>();
            if (body != null)
            {
                // The body and the transform are both set, so physics and the transform agree on
                // the new spot.
                body.position = SwingGunRange.HouseRing + Vector3.up * 0.25f;
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
            _motor.transform.position = SwingGunRange.HouseRing + Vector3.up * 0.25f;
            // The hand is given back before Begin takes it again, so the saved previous ability
            // stays the one from before the first run.
            if (_handed) { SwingAbilityWheel.Restore(_hadAbility); _handed = false; }
            Begin(false);
        }

        public static bool MenuLesson { get { return _instance && _instance._state == State.Lesson; } }

        void Leave(string why)
        {
            _arming = false;
            _drill = Drill.Off;
            LowerAll();
            Hook(false);
            if (_handed) SwingAbilityWheel.Restore(_hadAbility);
            _handed = false;
            _quitArmed = false;
            _quitHeld = 0f;
            _yDown = false;
            _state = State.Idle;
            if (why.Length > 0) Banner(why);
        }

        SwingGunRange.Stage Stage { get { return SwingGunRange.Stages[_stage]; } }

        void StartStage(int index)
        {
            _stage = index;
            var stage = Stage;
            _stageHits = 0;
            _present = -1;
            _waiting = false;
            while (_stagePoints.Count <= index) _stagePoints.Add(0f);
            _stagePoints[index] = 0f;
            foreach (var t in stage.targets) if (t.Up) t.Lower();
            // A gun still swapping counts as not yet in hand.
            _arming = _gunner.Current != stage.weapon || _gunner.IsSwapping;
            if (!_arming) { Armed(); return; }
            _gunner.WheelDemo(stage.weapon);
            _demoAgainAt = Time.unscaledTime + DemoAgain;
        }

        void OnGUI()
        {
            if (_state == State.House && _drill != Drill.Off &&
                SwingHud.Play && Event.current.type == EventType.Repaint)
            {
                GUI.depth = 40;
                DrillBox();
                return;
            }
            if (_state != State.Lesson || !_arming || !_gunner || !SwingHud.Play ||
                Event.current.type != EventType.Repaint) return;
            GUI.depth = 40;
            var stage = Stage;
            // With a long gun already in hand, Y steps to the next long gun; otherwise only
            // the gun wheel is asked for.
            SwingAsk swap = YSwaps ? SwingAsk.Tap(SwingBtn.Y, "G", "NEXT LONG GUN") : default,
                     hand = SwingAsk.Hold(SwingBtn.RB, "ALT", "THE GUN WHEEL");
            SwingTeachBox.Draw("GET THE " + FullName(stage.weapon), swap, hand,
                               YSwaps ? "Or hold for the wheel, point at it, let go."
                                      : "Hold it, point at the " + FullName(stage.weapon).ToLowerInvariant() + ", let go.");
        }

        static bool IsLong(SwingGunner.Weapon w) { return w != SwingGunner.Weapon.Pistol; }

        // Arming a long gun with a long gun in hand: Y swaps guns rather than being the run's verb.
        bool YSwaps { get { return _state == State.Lesson && _arming && _gunner && IsLong(Stage.weapon) && IsLong(_gunner.Current); } }

        static string FullName(SwingGunner.Weapon w)
        {
            return w == SwingGunner.Weapon.Rifle ? "MACHINE GUN" : w.ToString().ToUpperInvariant();
        }

        void Armed()
        {
            var stage = Stage;
            _arming = false;
            _gunner.MissionRounds(stage.weapon, stage.startRounds);
            _stageAt = Time.time;
            _shotsAtStage = _gunner.ShotCount;
            // 0.9 s passes before the first target goes up.
            _nextAt = Time.time + 0.9f;                     // a settle before the first call
        }

        void TickLesson()
        {
            var stage = Stage;
            float now = Time.time;

            if (_arming)
            {
                SwingGunner.WheelPoint(stage.weapon, 0.3f);
                // The stage starts only once the right weapon is in hand and no swap is running.
                if (_gunner.Current == stage.weapon && !_gunner.IsSwapping) { Armed(); return; }
                if (_gunner.WheelOpen || _gunner.IsSwapping)
                {
                    // The player is driving the wheel: hold the next demo back.
                    _demoAgainAt = Time.unscaledTime + DemoAgain;
                    return;
                }
                if (Time.unscaledTime >= _demoAgainAt)
                {
                    _gunner.WheelDemo(stage.weapon);
                    _demoAgainAt = Time.unscaledTime + DemoAgain;
                }
                return;
            }

            if (stage.exposure <= 0f)
            {
                // Standing: every target up together, and the stage ends once all are hit.
                if (_present < 0 && now >= _nextAt) { _present = 0; foreach (var t in stage.targets) { t.Raise(); _shown++; } }
                // Stage hits are counted from any target, so the stage ends once the number of
                // hits reaches the target count.
                if (_present >= 0 && _stageHits >= stage.targets.Count) NextStage();
                return;
            }

            // Patterned: the one target at a time, down before the next goes up.
            if (!_waiting && _present >= 0 && _present < stage.targets.Count)
            {
                var current = stage.targets[_present];
                // A target goes down when hit or when its exposure time runs out, and the lesson
                // moves on either way.
                if (current.Hit || now >= _nextAt)                  // knocked down, or timed out
                {
                    if (current.Up) current.Lower();
                    _present++;
                    // 0.55 s gap before the next target goes up.
                    _nextAt = now + 0.55f;
                    if (_present >= stage.targets.Count) { NextStage(); return; }
                    _waiting = true;
                }
            }
            if (_present < 0 || _waiting)
            {
                if (now >= _nextAt)
                {
                    if (_present < 0) _present = 0;
                    _waiting = false;
                    stage.targets[_present].Raise();
                    _shown++;
                    _nextAt = now + stage.exposure;
                }
            }
        }

        void NextStage()
        {
            SwingSfx.Ui("checkpoint");
            if (_stage + 1 < SwingGunRange.Stages.Count) StartStage(_stage + 1);
            else FinishLesson();
        }

        void OnStruck(SwingRangeTarget t, float score, Vector3 at, SwingGunner.Weapon weapon)
        {
            // A hit scoring 0.95 or more plays the stronger confirm.
            SwingSfx.HitConfirm(score >= 0.95f);
            if (_state == State.Lesson)
            {
                _hits++;
                _stageHits++;
                _points += score;
                _stagePoints[_stage] += score;
            }
            else if (_state == State.House)
            {
                // Drill hits change no totals.
                if (_drill != Drill.Off)
                {
                    // In the drill a friendly only gets the banner.
                    if (t.kind == SwingRangeTarget.Kind.Friendly) Banner("FRIENDLY", true);
                    return;
                }
                if (t.kind == SwingRangeTarget.Kind.Friendly)
                {
                    _friendliesShot++;                              // a fine, not a fail
                    Banner("FRIENDLY", true);
                }
                else _hostilesDown++;
            }
        }

        void FinishLesson()
        {
            _arming = false;
            // Dividing by at least one round keeps a lesson finished without firing from dividing
            // by zero; accuracy and speed then come out high rather than failing.
            int shots = Mathf.Max(1, _gunner.ShotCount - _shotsAtStart);
            int total = 0;
            foreach (var stage in SwingGunRange.Stages) total += stage.targets.Count;
            _accuracy = Mathf.Clamp01((float)_hits / shots);
            // Quality is the mean hit score per target, so targets never hit count as zero and
            // pull it down.
            float quality = total > 0 ? _points / total : 0f;
            // Speed is targets per round, capped at 1: one round per target is full marks, and
            // every extra round lowers it.
            float speed = Mathf.Clamp01((float)total / shots);
            // Score weighs hit quality at 70% and rounds spent at 30%. Example: 20 targets with
            // points summing to 16 and 25 rounds fired gives quality 0.8 and speed 0.8, so 10000 *
            // (0.56 + 0.24) = 8000, rank A.
            _score = Mathf.RoundToInt(10000f * (0.7f * quality + 0.3f * speed));
            _rank = _score >= 8600 ? "S" : _score >= 7200 ? "A" : _score >= 5600 ? "B" : _score >= 4000 ? "C" : "D";
            _best = PlayerPrefs.GetFloat(BestLessonKey, 0f);
            // The lesson best is a score, so higher wins; a stored zero loses to any positive
            // score.
            _newBest = _score > _best;
            if (_newBest) { PlayerPrefs.SetFloat(BestLessonKey, _score); PlayerPrefs.Save(); _best = _score; }
            SwingOnline.Submit("shooting-lesson", _score);
            _houseTime = Time.time - _startTime;
            _wasLesson = true;
            // Only a story run records the lesson as done.
            if (SwingSaveGame.InStory)
            {
                PlayerPrefs.SetInt(StoryLessonKey, 1);
                PlayerPrefs.Save();
            }
            Debug.Log("[SWING] range · lesson done: " + _hits + "/" + total + " hit with " + shots + " rounds ("
                      + (_accuracy * 100f).ToString("0") + "%), quality " + quality.ToString("0.00")
                      + ", score " + _score + " rank " + _rank + ", " + _houseTime.ToString("0.0") + " s");
            ToResults();
        }

        void TickHouse()
        {
            if (_drill != Drill.Off) { TickDrill(); return; }
            Vector3 p = _motor.transform.position;

            Place(_finishRing, SwingGunRange.HouseFinish, true);

            foreach (var room in SwingGunRange.Rooms)
            {
                if (!room.sprung && room.Holds(p))
                {
                    room.sprung = true;
                    // Walking into a room raises everything in it, hostiles and friendlies alike.
                    foreach (var t in room.targets) t.Raise();
                }
            }
            // The finish ring shows once the last room has been entered.
            var rooms = SwingGunRange.Rooms;
            // With no rooms the finish ring shows at once; otherwise it waits for the last room in
            // the list, not for every room.
            bool cleared = rooms.Count == 0 || rooms[rooms.Count - 1].sprung;
            _finishRing.gameObject.SetActive(cleared);
            if (cleared && In(p, SwingGunRange.HouseFinish))
                FinishHouse();
        }

        // Final time: the raw clock plus five seconds per hostile left standing and ten per
        // friendly shot.
        void FinishHouse()
        {
            _rawTime = Time.time - _startTime;
            // Clamped at zero so extra hostile hits never lower the time below the raw clock.
            _standing = Mathf.Max(0, _hostiles - _hostilesDown);
            // Example: 70 s raw with 2 hostiles standing and 1 friendly shot gives 70 + 10 + 10 =
            // 90 s final, rank B.
            _houseTime = _rawTime + _standing * 5f + _friendliesShot * 10f;
            int shots = Mathf.Max(1, _gunner.ShotCount - _shotsAtStart);
            // Every hit, friendly or hostile, counts as a hit for accuracy, and at least one round
            // is assumed so a run without firing does not divide by zero.
            _accuracy = Mathf.Clamp01((float)(_hostilesDown + _friendliesShot) / shots);
            _rank = _houseTime <= 60f ? "S" : _houseTime <= 78f ? "A" : _houseTime <= 100f ? "B"
                  : _houseTime <= 130f ? "C" : "D";
            _best = PlayerPrefs.GetFloat(BestHouseKey, 0f);
            // A stored best of zero or less means no house run has been saved yet, so any time
            // wins; lower times are better.
            _newBest = _best <= 0f || _houseTime < _best;
            if (_newBest) { PlayerPrefs.SetFloat(BestHouseKey, _houseTime); PlayerPrefs.Save(); _best = _houseTime; }
            SwingOnline.Submit("shoot-house", _houseTime);
            _wasLesson = false;
            if (SwingSaveGame.InStory)
            {
                PlayerPrefs.SetInt(StoryHouseKey, 1);
                PlayerPrefs.Save();
            }
            Debug.Log("[SWING] range · shoot house done: " + _rawTime.ToString("0.0") + " s raw, " + _standing
                      + " hostile(s) standing, " + _friendliesShot + " friendly shot, "
                      + _houseTime.ToString("0.0") + " s final, rank " + _rank + ", " + shots + " rounds");
            ToResults();
        }

        void ToResults()
        {
            LowerAll();
            // Unhooking first stops any late hit from changing the totals while the card is up.
            Hook(false);                                            // the finish must not count twice
            _finishRing.gameObject.SetActive(false);
            _state = State.Results;
            _resultsAt = Time.time;
            if (_gunner) _gunner.LeaveScope();
            SwingSfx.Ui("finish");
            SwingGoals.Count(_wasLesson ? "lesson" : "house");
            SwingGoals.Xp(100);
        }

        void TickResults()
        {
            // E after the hold time closes the card; left alone it closes after twelve seconds.
            OwnsY = true;
            float age = Time.time - _resultsAt;
            // Closes on E only after the hold time, so the E that finished the run cannot close
            // the card; it also closes on its own at 12 s.
            if (!(age > QuitHoldSeconds && _input && _input.InteractPressed) && age < 12f) return;
            if (_handed) SwingAbilityWheel.Restore(_hadAbility);
            _handed = false;
            _state = State.Idle;
        }

        void Post()
        {
            if (_state == State.Idle)
            {
                PostPlaces();
                if (_inRing != 0)
                    SwingHud.Prompt(SwingAsk.Interact(_inRing == 1 ? "START THE LESSON" : "RUN THE SHOOT HOUSE"),
                                    SwingHud.Pri.Interact);
                return;
            }
            if (_state == State.Results)
            {
                PostResults();
                return;
            }

            int n = 0;
            if (_state == State.Lesson)
            {
                var stage = Stage;
                SwingHud.Step("range", "SHOOTING LESSON  ·  " + (_stage + 1) + " OF " + SwingGunRange.Stages.Count);
                if (!_arming) SwingHud.Count("range.hits", stage.name, _stageHits + " / " + stage.targets.Count);
                SwingHud.Objective(_arming ? "GET THE " + FullName(stage.weapon) : stage.goal);
                if (_gunner && !_arming)
                {
                    if (_gunner.CurrentAmmo <= 0 && !_gunner.Reloading)
                        _asks[n++] = SwingAsk.Press(SwingBtn.LB, "R", "RELOAD");
                    else if (stage.weapon == SwingGunner.Weapon.Sniper && _gunner.IsSniper)
                    {
                        if (!_gunner.Scoped) _asks[n++] = SwingAsk.Click(SwingBtn.RS, "MIDDLE MOUSE", "INTO THE SCOPE");
                        else
                        {
                            _asks[n++] = SwingAsk.Press(SwingBtn.DPad, "WHEEL", "ZOOM");
                            _asks[n++] = SwingAsk.Together(SwingBtn.LT, SwingBtn.DPad, "RIGHT CLICK", "[ ]", "LEAN");
                        }
                    }
                }
            }
            else if (_drill != Drill.Off)
            {
                n = PostDrill();
            }
            else
            {
                SwingHud.Step("range", "SHOOT HOUSE");
                SwingHud.Clock("range.time", "TIME", Time.time - _startTime, true);
                SwingHud.Count("range.hostiles", "HOSTILES", _hostilesDown + " / " + _hostiles);
                // Silent until it has happened: a zero counter that never moves clutters the HUD
                // for nothing.
                if (_friendliesShot > 0) SwingHud.Count("range.friendlies", "FRIENDLIES SHOT", _friendliesShot, SwingUI.DangerC, 11);
                SwingHud.Objective("CLEAR THE HOUSE");
            }
            // Once Y is held past 0.35 s, the leave hold and its progress replace the other asks.
            if (_quitHeld > 0.35f)
            {
                _asks[0] = SwingAsk.Hold(SwingBtn.Y, "T", "LEAVE", _quitHeld / QuitHoldSeconds);
                n = 1;
            }
            else
            {
                // While arming there is no restart ask, because a press then is not a restart.
                if (!_arming) _asks[n++] = SwingAsk.Press(SwingBtn.Y, "T", _state == State.Lesson ? "AGAIN" : _drill != Drill.Off ? "SKIP" : "RESTART");
                _asks[n++] = SwingAsk.Hold(SwingBtn.Y, "T", "LEAVE");
            }
            SwingHud.Prompt(_asks, n, SwingHud.Pri.Mission, false);
        }

        void PostPlaces()
        {
            if (Time.unscaledTime - _notesAt > 1f)
            {
                _notesAt = Time.unscaledTime;
                float l = PlayerPrefs.GetFloat(BestLessonKey, 0f), h = PlayerPrefs.GetFloat(BestHouseKey, 0f);
                _lessonNote = l > 0f ? "BEST " + l.ToString("0") : null;
                _houseNote = h > 0f ? "BEST " + Clock(h) : "TIMED";
            }
            Vector3 p = _motor.transform.position;
            Vector3 door = SwingGunRange.Door - p;
            // The range label shows within 45 m on the ground plane; the ring labels show within
            // 40 m.
            if (door.x * door.x + door.z * door.z < 45f * 45f)
                SwingMarker.Post(SwingGunRange.Door + Vector3.up * 7.5f, "GUN RANGE", SwingMarker.Kind.Place);
            if ((SwingGunRange.LessonRing - p).sqrMagnitude < 40f * 40f)
                SwingMarker.Post(SwingGunRange.LessonRing + Vector3.up * 2.9f, "SHOOTING LESSON", SwingMarker.Kind.Place, _lessonNote);
            if ((SwingGunRange.HouseRing - p).sqrMagnitude < 40f * 40f)
                SwingMarker.Post(SwingGunRange.HouseRing + Vector3.up * 2.9f, "SHOOT HOUSE", SwingMarker.Kind.Place, _houseNote);
        }

        void PostResults()
        {
            // Rows are built once per results card, keyed on its start time.
            if (_rowsAt != _resultsAt)
            {
                _rowsAt = _resultsAt;
                _rowsN = 0;
                if (_wasLesson)
                {
                    int total = 0;
                    foreach (var stage in SwingGunRange.Stages) total += stage.targets.Count;
                    AddRow("TARGETS HIT", SwingType.Ratio(_hits, total));
                    AddRow("ACCURACY", Mathf.RoundToInt(_accuracy * 100f) + "%");
                    AddRow("TIME", Clock(_houseTime));
                    AddRow("SCORE", SwingType.Int(_score));
                    AddRow(_newBest ? "NEW BEST" : "BEST", _best.ToString("0"), _newBest ? SwingUI.GoodC : default);
                }
                else
                {
                    AddRow("TIME", Clock(_rawTime));
                    if (_standing > 0) AddRow("LEFT STANDING", _standing + "  ·  +" + (_standing * 5) + " S", SwingUI.DangerC);
                    if (_friendliesShot > 0) AddRow("FRIENDLIES SHOT", _friendliesShot + "  ·  +" + (_friendliesShot * 10) + " S", SwingUI.DangerC);
                    AddRow("FINAL", Clock(_houseTime));
                    AddRow("ACCURACY", Mathf.RoundToInt(_accuracy * 100f) + "%");
                    AddRow(_newBest ? "NEW BEST" : "BEST", Clock(_best), _newBest ? SwingUI.GoodC : default);
                }
            }
            float age = Time.time - _resultsAt;
            SwingCard.Results(_wasLesson ? "LESSON COMPLETE" : "SHOOT HOUSE CLEAR", _rows, _rowsN, _rank,
                              age > QuitHoldSeconds ? SwingAsk.Interact("DONE") : default, default, Mathf.Clamp01(age / 0.35f));
        }

        void AddRow(string key, string value, Color ink = default(Color))
        {
            // Rows past the eight slots are dropped.
            if (_rowsN < _rows.Length) _rows[_rowsN++] = new SwingCardRow { key = key, value = value, ink = ink };
        }

        // A short toast under the range's label.
        void Banner(string text, bool bad = false)
        {
            SwingToast.Say(text, bad ? SwingToast.Rank.Bad : SwingToast.Rank.Info, 2.5f, "range");
        }

        static string Clock(float seconds)
        {
            int t = Mathf.Max(0, Mathf.FloorToInt(seconds * 10f));
            // Tenths of a second, floored: 83.47 s gives 834, shown as 1:23.4.
            return (t / 600) + ":" + ((t % 600) / 10).ToString("00") + "." + (t % 10);
        }

        // The three ring gizmos (lesson, house, house finish) with their own materials.
        void EnsureMarkers()
        {
            if (_root) return;
            _root = new GameObject("RangeMissionMarkers").transform;
            _root.SetParent(transform, false);
            var fade = SwingCourseMission.FadeUp();
            var loop = SwingCourseMission.Solid("RangeRing", Pale);
            var column = SwingCourseMission.Glow("RangeRingColumn", new Color(Gold.r, Gold.g, Gold.b, 0.4f), fade);
            _glowA = SwingCourseMission.Glow("RangeRingGlowA", new Color(Gold.r, Gold.g, Gold.b, 0.25f), null);
            _glowB = SwingCourseMission.Glow("RangeRingGlowB", new Color(Gold.r, Gold.g, Gold.b, 0.25f), null);
            _glowF = SwingCourseMission.Glow("RangeRingGlowF", new Color(Gold.r, Gold.g, Gold.b, 0.3f), null);
            _lessonRing = MakeRing("LessonRing", loop, _glowA, column);
            _houseRing = MakeRing("HouseRing", loop, _glowB, column);
            _finishRing = MakeRing("FinishRing", loop, _glowF, column);
        }

        Transform MakeRing(string name, Material ring, Material glow, Material column)
        {
            var t = new GameObject(name).transform;
            t.SetParent(_root, false);
            SwingCourseMission.Part(t, "Glow", SwingCourseMission.Disc(1.35f, 40), glow, 0.05f);
            SwingCourseMission.Part(t, "Ring", SwingCourseMission.Ring(1.35f, RingRadius, 56), ring, 0.07f);
            SwingCourseMission.Part(t, "Column", SwingCourseMission.Tube(RingRadius, 2.6f, 40), column, 0.07f);
            t.gameObject.SetActive(false);
            return t;
        }

        static void Place(Transform ring, Vector3 at, bool show)
        {
            if (ring == null) return;
            if (ring.gameObject.activeSelf != show) ring.gameObject.SetActive(show);
            if (show) ring.position = at;
        }

        /// <summary>
        /// The last component to wake becomes the one the static members read.
        /// </summary>
        void Awake() { _instance = this; useGUILayout = false; }

        static readonly SwingAsk AskCover = SwingAsk.Click(SwingBtn.LSClick, "SHIFT", "TAKE COVER");
        static readonly Color Gold = new Color(0.85f, 0.72f, 0.3f);
        static readonly Color Pale = new Color(1f, 0.9f, 0.62f);
    }
}
