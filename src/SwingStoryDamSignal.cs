/*
 * Builds and runs the dam mission's signal cutscene in one of three versions, and lists each
 * version among the replayable cutscenes. At startup Boot creates one persistent instance and the
 * three entries. A watch from the map saves the chosen version, moves the player to his start mark
 * and calls Play, as the story does. Play reads the saved version into _b and _c, then Go builds
 * everything under one root in a frame local to the chamber: props, actors, lights, sound, the
 * steel's flight path, then shots and cues. The instance fields are shared by these build steps,
 * so Go's order matters: SteelWay has to fill the launch and spear times before Direct and the
 * summary log read them. After a watch, EndWatching resets the dam and returns the player to where
 * he stood.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // The dam mission's signal scene, in three versions (A, B, C) chosen by a
    // saved preference; each version is also listed among the replayable
    // cutscenes, and a replay puts everything back when it lets go.
    [DefaultExecutionOrder(999)]
    public sealed partial class SwingStoryDamSignal : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the chosen version, always clamped to 0..2 when it is written or
        /// read.
        /// </summary>
        const string VersionKey = "swing.signal.cut";
        /// <summary>
        /// Added only to the label of the version the saved preference selects.
        /// </summary>
        const string Plays = " · THE STORY PLAYS THIS";
        /// <summary>
        /// Created once in Boot; Billing rewrites their labels after each change of version.
        /// </summary>
        static SwingCutscenes.Entry _entryA, _entryB, _entryC;
        /// <summary>
        /// _b is set for versions B and C (saved value of 1 or more) and _c only for C, so C also
        /// runs B's staging but uses its own marks.
        /// </summary>
        bool _b;
        bool _c;
        public static bool Playing
            => _it != null && _it._cut != null && SwingCutscene.Playing;
        /// <summary>
        /// _c is checked first because version C also has _b set; a saved value of 2 gives "C".
        /// </summary>
        string Letter => _c ? "C" : _b ? "B" : "A";
        /// <summary>
        /// Version C swaps in its own marks here, for example ending at 43.8 s instead of 47.4 s.
        /// </summary>
        float OrderAt => _c ? TOrderC : TOrder;
        float EndAt => _c ? TEndC : TEnd;
        float TwistAt => _c ? TTwistC : TTwist;

        const float U = 6.76f;
        /// <summary>
        /// Fresh clears this at subsystem registration, so Boot's null check never finds an
        /// instance left over from an earlier play in the same domain.
        /// </summary>
        static SwingStoryDamSignal _it;

        /// <summary>
        /// Non-null only while this component's scene runs; Playing and Strike both test it.
        /// </summary>
        SwingCutscene _cut;
        SwingActor _him, _blue;
        UnityEngine.Transform _set;
        UnityEngine.Transform _steel, _mic, _blaze;
        LineRenderer _line;
        /// <summary>
        /// The player's renderers hidden during the scene, and their prior enabled states, at
        /// matching indices.
        /// </summary>
        UnityEngine.Renderer[] _hide;
        bool[] _hideWas;
        bool _watching;
        /// <summary>
        /// Where the player stood and faced before a watch, so EndWatching can return him there.
        /// </summary>
        Vector3 _backAt;
        float _backYaw;
        /// <summary>
        /// Chamber frame set in Go: _C is the origin, _e the flat unit vector toward the door, _n
        /// the flat vector perpendicular to it.
        /// </summary>
        Vector3 _C, _e, _n;
        /// <summary>
        /// Yaw facing from the door toward the core, and the opposite yaw.
        /// </summary>
        float _yawW, _yawE;
        Light _key, _stoneLight, _flash, _shaft;
        Light _beaconA, _beaconB, _strobe, _rim, _fill, _fireA, _fireB;
        Light _winWash, _winKey, _winRed;
        float _beaconYawA, _beaconYawB;
        Light _columnLight;
        UnityEngine.Transform _column;
        Vector3 _columnTop, _columnMid;
        bool _columnFound;
        Material _coilMat, _blazeMat;
        AudioSource _score, _pa, _klaxon, _hum;
        bool _scoreFix;
        int _voiceNext;
        Vector3 _stone0;
        bool _stoneOut, _slammed;
        Vector3 _steelFrom, _steelHang, _steelDir;
        Vector3 _whipPivot;
        Vector3 _throwFrom, _throwTo, _throwDir, _spearTip;
        /// <summary>
        /// Computed in SteelWay: the steel's path length, the launch time, the whip radius and
        /// start angle, and the time it sticks.
        /// </summary>
        float _steelLen, _tLaunch, _whipR, _whip0, _tSpear;
        bool _teared, _launched, _caught, _loosed, _speared;
        Vector3 _anchor2;
        int _strikeNext;
        float _sparkAt;
        float _scrambleAt;
        UnityEngine.Transform _shR, _elR, _wrR, _shL, _elL, _wrL;

        // the control room's glass and the blue man's place at it
        Vector3 _winAlong, _winGlass, _blueAt;
        float _winYaw;
        /// <summary>
        /// Flanking window actors stand 1.8 m along the glass to either side of the blue man and
        /// 0.4 m back from him.
        /// </summary>
        const float FlankOut = 1.8f;
        const float FlankBack = 0.4f;
        const float ClearOfHim = 1.5f;
        const float ClearOfMen = 1f;
        UnityEngine.Transform _star;
        Vector3 _lineFrom;
        bool _scoreSkip;
        Vector3 _hangBack, _hangSide, _hangTo;
        Vector3 _whipFwd, _whipSide;
        Vector3 _glassN, _lookB, _floorB, _chipFrom;
        UnityEngine.Transform _splat;
        Light _wallLight;
        bool _hitWall;
        UnityEngine.Transform _stuckHolder;
        static Material _chipMat;
        static Material _dark, _steelMat;

        // cue marks (the scene's own clock)
        const float TClunk = 1f, TLight = 6.9f;
        /// <summary>
        /// Times in seconds from the start of the scene.
        /// </summary>
        const float TJerk = 9f, TRip = 9.75f, TLatch = 12f, TLid = 12.45f;
        const float TStone = 13f;
        const float TSuck = 16.2f, TSeat = 16.4f, TBoom = 17f, TAlarm = 22.05f;
        const float TTear = 30.4f;
        const float TFire1 = 32.75f, THit1 = 32.85f, TStop = 33f;
        const float TWind = 34.8f, TWhip = 35.2f, TLoose = 35.7f;
        const float TFire2 = 39, TStick2 = 39.25f;
        const float TTwoHands = 41.3f, TLift = 41.8f, TOrder = 43f, TEnd = 47.4f;
        // version B's wall
        const float TFly = 17.06f, THitWall = 17.95f, TPeel = 20.7f, TTwist = 30.85f;
        const float WallDegHit = 46.5f, WallDegEnd = 42.6f;
        const float WallHHit = 6.3f, WallHEnd = 6.8f, WallOff = 0.46f;
        // version C's marks
        const float TTwistC = 31.75f, TFireC = 34.84f, THitC = 35f, TLetGoC = 35.4f;
        const float TBackC = 37.6f, TOrderC = 39f, TLastC = 42.4f, TEndC = 43.8f;
        /// <summary>
        /// Distances in metres from the core toward the door, along _e; he starts at 8.7 m and
        /// stops at 6.6 m.
        /// </summary>
        const float HimFrom = 8.7f;
        const float HimStops = 6.6f;
        const float HimDragged = 6.0f;
        const float HimStumbles = 5.55f;
        const float HimStands = 8.6f;
        /// <summary>
        /// The case glides from 7.2 m to 5.1 m over 1.1 s in Go.
        /// </summary>
        const float CaseFrom = 7.2f;
        const float CaseTo = 5.1f;
        /// <summary>
        /// Speeds in metres per second, used to time the steel's launch and its throw.
        /// </summary>
        const float SteelSpeed = 12f;
        const float ThrowSpeed = 14f;
        const float Raised = 0.5f;
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() { _it = null; }

        /// <summary>
        /// Runs after the first scene loads; the guard keeps it to one persistent host. It then
        /// swaps any single "THE SIGNAL" entry for three lettered ones.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (_it != null) return;
            var go = new GameObject("~SwingStoryDamSignal");
            Object.DontDestroyOnLoad(go);
            _it = go.AddComponent<SwingStoryDamSignal>();
            SwingCutscenes.All.RemoveAll(x => x.name == "THE SIGNAL");
            _entryA = Bill("THE SIGNAL · A", WatchA);
            _entryB = Bill("THE SIGNAL · B", WatchB);
            _entryC = Bill("THE SIGNAL · C", WatchC);
            Billing();
        }

        // the saved version, clamped: 0 = A, 1 = B, 2 = C (the default)
        static int StoryVersion => Mathf.Clamp(PlayerPrefs.GetInt(VersionKey, 2), 0, 2);

        /// <summary>
        /// Marks only the entry that matches the saved version; with the default of 2, only C's
        /// label gets the suffix.
        /// </summary>
        static void Billing()
        {
            int sv = StoryVersion;
            if (_entryA != null) _entryA.where = "THE LINE TO THE CATWALK"
                + (sv == 0 ? Plays : "");
            if (_entryB != null) _entryB.where = "THE WALL AND THE CATCH"
                + (sv == 1 ? Plays : "");
            if (_entryC != null) _entryC.where = "THE WALL AND THE SHOT"
                + (sv == 2 ? Plays : "");
        }

        /// <summary>
        /// Reuses an entry that already has this name, so repeated calls never add duplicates, and
        /// always rebinds its blocked check and watch action.
        /// </summary>
        static SwingCutscenes.Entry Bill(string name, System.Action watch)
        {
            var e = SwingCutscenes.All.Find(x => x.name == name);
            if (e == null) { e = new SwingCutscenes.Entry { name = name }; SwingCutscenes.Add(e); }
            e.blocked = WatchBlocked;
            e.watch = watch;
            return e;
        }
        static void WatchA() => WatchIt(0);
        static void WatchB() => WatchIt(1);
        static void WatchC() => WatchIt(2);

        static void Log(string s) => Debug.Log("[SWING] dam mission · the signal · " + s);
        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }
        static float Yaw(Vector3 d) => Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        /// <summary>
        /// Smoothstep on the clamped input; 0.25 gives 0.0625 × 2.5 = 0.15625, and 0.5 gives 0.5.
        /// </summary>
        static float S01(float x) { x = Mathf.Clamp01(x); return x * x * (3f - 2f * x); }
        /// <summary>
        /// Progress from a to b, clamped to 0..1; the Max keeps a zero-length span from dividing by
        /// zero. For example, t = 10, a = 9, b = 11 gives 0.5.
        /// </summary>
        static float Seg(float t, float a, float b) { return Mathf.Clamp01((t - a) / Mathf.Max(0.0001f, b - a)); }
        /// <summary>
        /// Rises from 0 to 1 and back to 0 across the span, peaking at its midpoint.
        /// </summary>
        static float Bump(float t, float a, float b) { return Mathf.Sin(Seg(t, a, b) * Mathf.PI); }
        // vault-local
        Vector3 P(float x, float z, float h) => _C + _e * x + _n * z + Vector3.up * h;
        /// <summary>
        /// Angle measured from _e toward _n; Ring(0, r, h) equals P(r, 0, h).
        /// </summary>
        Vector3 Ring(float deg, float r, float h)
            => P(Mathf.Cos(deg * Mathf.Deg2Rad) * r, Mathf.Sin(deg * Mathf.Deg2Rad) * r, h);
        // lux x (1 + 25 d^2/r^2)
        static float Lux(float lux, float d, float range)
            => lux * (1f + 25f * d * d / (range * range));

        /// <summary>
        /// Returns an empty string when a watch is allowed, otherwise the first reason found; the
        /// last check passes on the fast-travel system's own answer.
        /// </summary>
        static string WatchBlocked()
        {
            if (_it == null) return "no scene";
            if (!SwingDam.Built) return "the dam isn't up";
            if (SwingCutscene.Playing) return "a scene is playing";
            if (SwingStoryDam.Running) return "the dam's chapter is on";
            if (SwingPlayerDamage.Dead) return "not while he's down";
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            if (motor == null) return "no player";
            return SwingFastTravel.Blocked(motor);
        }

        static void WatchIt(int version)
        {
            // Checked again here because the entry's watch action can be called directly.
            if (WatchBlocked().Length > 0) return;
            // Picking a version to watch also makes it the story's version from then on.
            PlayerPrefs.SetInt(VersionKey, Mathf.Clamp(version, 0, 2));
            PlayerPrefs.Save();
            Billing();
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            // Recorded before any move so EndWatching can put him back.
            _it._backAt = motor.transform.position;
            _it._backYaw = motor.FacingYaw;
            if (SwingDriver.Active && SwingDriver.Instance != null)
                SwingDriver.Instance.Exit();
            // Start marks lie along the flat direction to the door. With the door due east, he
            // stands 8.7 m east, the case 7.2 m east, and he faces west toward the core.
            var c = SwingDam.ChamberCentre;
            var d = Flat(SwingDam.ChamberDoorAt - c).normalized;
            var caseAt = c + d * CaseFrom;
            var at = c + d * HimFrom;
            float yaw = Yaw(-d);
            string why;
            // If fast travel refuses the spot, it stops here, before the dam is reset or a case is
            // made.
            if (!SwingFastTravel.ToSpot(motor, at, out why)) { Log("to watch: not now — " + why); return; }
            motor.FaceYaw(yaw);
            SwingDam.ResetState();
            // Play refuses to start without a current case, so one is made at its mark and opened.
            SwingCase.Make(caseAt, yaw).Open(0f);
            _it._watching = true;
            // If Play refuses, the staging is undone at once.
            if (!Play(true)) _it.EndWatching();
            else Log("to watch, from the map: version "
                + (version == 1 ? "B" : version == 0 ? "A" : "C")
                + ", and the story's from now on");
        }

        /// <summary>
        /// Reverses a watch: resets the dam, removes the case, turns off the column, then returns
        /// the player.
        /// </summary>
        void EndWatching()
        {
            _watching = false;
            SwingDam.ResetState();
            SwingCase.Strike();
            SwingStoryDam.ColumnOff();
            // him back to where he was, facing as he was
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            string why;
            // He is turned, and the camera snapped to his old yaw, only if the move back succeeds.
            if (motor != null && SwingFastTravel.ToSpot(motor, _backAt, out why))
            {
                motor.FaceYaw(_backYaw);
                var cam = Object.FindFirstObjectByType<SwingCameraRig>();
                if (cam != null) cam.SnapLook(_backYaw, 0f);
            }
            Log("watched: everything put back, him back where he was");
        }

        /// <summary>
        /// Public tear-down, ignored while a play holds _cut.
        /// </summary>
        public static void Strike()
        {
            // never over a play
            if (_it != null && _it._cut == null) _it.Clear();
        }

        /// <summary>
        /// Fails without changing anything when no instance exists, another scene plays, the dam
        /// isn't built, or there is no player or case. The version is read fresh on each play.
        /// </summary>
        public static bool Play(bool watching)
        {
            if (_it == null || SwingCutscene.Playing || !SwingDam.Built) return false;
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            var part = SwingCase.It;
            if (motor == null || part == null) return false;
            _it._watching = watching;
            int sv = StoryVersion;
            _it._b = sv >= 1;
            _it._c = sv == 2;
            _it.Go(motor, part);
            return true;
        }

        void Go(SwingPlayerMotor m, SwingCase c)
        {
            // Removes whatever an earlier build left before anything new is made.
            Clear();
            c.Let(false);
            // Every object the scene creates is parented under this root.
            _set = new GameObject("~TheSignal~nomerge").transform;
            _C = SwingDam.ChamberCentre;
            _e = Flat(SwingDam.ChamberDoorAt - _C).normalized;
            // Falls back to world x when the door sits over the centre and the flat direction has
            // zero length.
            if (_e.sqrMagnitude < 0.5f) _e = Vector3.right;
            // Up crossed with... rather, _e crossed with up: with _e = (1,0,0), this gives
            // (0,0,1), so z in P runs north.
            _n = Vector3.Cross(_e, Vector3.up).normalized;
            _yawW = Yaw(-_e); _yawE = Yaw(_e);

            SwingMusic.Hush = true;

            // the case: from where it stands to where it lands
            c.Free(P(CaseFrom, 0f, 0), _yawW);
            c.Open(0f);
            c.Glide(new List<Vector3> { P(CaseTo, 0f, 0) }, 1.1f);

            SwingDam.CloseBlastDoor(3, 0.8f);

            // him — the player's own skin, in the scene's outfit
            var skin = SwingCharacterSkin.Load().Clone();
            skin.outfitPreset = 44;
            skin.clothingColor = "";
            _him = SwingActor.Create("Him (the signal)", skin, P(HimFrom, 0f, 0), _yawW);
            _him.transform.SetParent(_set, true);
            _him.stepSound = "footstep_steel";
            _him.LookSpeed(0.1f, 0.38f);
            // If the actor has no rig, the arm bone fields stay unset.
            var wrist = _him.Rig;
            if (wrist != null)
            {
                _shR = wrist.BoneShoulderR; _elR = wrist.BoneElbowR; _wrR = wrist.BoneWristR;
                _shL = wrist.BoneShoulderL; _elL = wrist.BoneElbowL; _wrL = wrist.BoneWristL;
            }
            // Inactive children are included; each renderer's enabled state is recorded before it
            // is switched off, so it can be set back.
            _hide = m.GetComponentsInChildren<UnityEngine.Renderer>(true);
            _hideWas = new bool[_hide.Length];
            for (int i = 0; i < _hide.Length; i++)
            {
                _hideWas[i] = _hide[i] != null && _hide[i].enabled;
                if (_hide[i] != null) _hide[i].enabled = false;
            }
            SwingCutscene.HidesHim = true;

            // Dress sets the steel's path and times, which Direct and the log below rely on.
            Dress();
            Cast();
            Lights();
            Sound();

            // Runs for both B and C, since _b is set for each.
            if (_b) StageB();

            var shots = new List<SwingCutscene.Shot>();
            var cues = new List<SwingCutscene.Cue>();
            var lines = new List<SwingCutscene.Line>();
            // Direct fills shots and cues; the lines list is passed on empty.
            Direct(shots, cues);
            _cut = SwingCutscene.Play("the signal " + Letter, shots, cues, lines, HimHead, End, Skipped)
                .Fades(0.35f, 0.07f);
            Log("VERSION " + (_c ? "C (onto the wall, the shot at the glass)"
                : _b ? "B (onto the wall, the catch, the line at the glass)"
                : "A (the line to the catwalk)")
                + (_watching ? ", watched from the map" : ", the story's"));
            // Summary of the build: marks, counts, length, and the steel's launch and spear times.
            Log(string.Format("on his marks {0:0.0} m east of the core, the case at "
                + "{1:0.0}; {2} shots, {3} cues, {4:0.0} s; the steel launched at "
                + "{5:0.00}, buried at {6:0.00}; {7} of the dam's own lights held "
                + "off; score {8}",
                HimFrom, CaseFrom, shots.Count, cues.Count, EndAt,
                _tLaunch, _tSpear, _damLights.Count,
                _score != null && _score.clip != null ? _score.clip.name : "MISSING"));
        }

        void Dress()
        {
            // loose props where he stops are moved out of his way
            var stop = P(HimStops, 0f + 3.6f, 0f);
            foreach (var t in SwingDam.LooseProps)
                if (t != null && Flat(t.position - stop).magnitude < 1.5f)
                {
                    var at = P(7.4f, 11f, 0f);
                    at.y = t.position.y;
                    t.position = at;
                }

            // the room: six dead flood covers round the chamber
            for (int i = 0; i < 6; i++)
            {
                // Faces each cover back toward the chamber's centre.
                var aim = -Flat(Ring(Floods[i], 1f, 0) - _C).normalized;
                var rot = Quaternion.Euler(30f, Yaw(aim), 0);
                var cov = SwingPrimitives.Create(_set, "Dead flood", PrimitiveType.Cube, Dark());
                // Each cover sits on a 13.93 m ring at 7.5 m height, tilted 30° and pushed 0.05 m
                // along its tilted forward. All six start hidden.
                cov.position = Ring(Floods[i], 13.93f, 7.5f) + rot * Vector3.forward * 0.05f;
                cov.rotation = rot;
                cov.localScale = new Vector3(0.58f, 0.38f, 0.05f);
                NoShadow(cov);
                cov.gameObject.SetActive(false);
                _houseCover[i] = cov;
            }

            // the coils, their own glow
            _coilMat = Emissive("SignalCoilGlow", Color.black);
            // Four thin discs stacked 0.5 m apart from 0.62 m up, each with its own material
            // instance, all hidden at first.
            for (int i = 0; i < 4; i++)
            {
                var g = SwingPrimitives.Create(_set, "Coil glow", PrimitiveType.Cylinder,
                    new Material(_coilMat));
                g.position = P(0f, 0f, 0.62f + 0.5f * i);
                g.localScale = new Vector3(3.56f, 0.05f, 3.56f);
                NoShadow(g);
                g.gameObject.SetActive(false);
                _coilGlow.Add(g.GetComponent<UnityEngine.Renderer>());
            }
            // the core's own blaze
            _blazeMat = Emissive("SignalBlaze", new Color(0.8f, 0.92f, 1f) * 4.5f);
            _blaze = SwingPrimitives.Create(_set, "Core blaze", PrimitiveType.Sphere, _blazeMat);
            _blaze.position = SwingDam.JewelCentre;
            _blaze.localScale = Vector3.one * 0.9f;
            NoShadow(_blaze);
            _blaze.gameObject.SetActive(false);

            // his line
            var lo = new GameObject("His line (the signal)");
            lo.transform.SetParent(_set, false);
            _line = lo.AddComponent<LineRenderer>();
            // A two-point line in world space, hidden until it is cued.
            _line.positionCount = 2;
            _line.useWorldSpace = true;
            _line.widthMultiplier = LineWidth;
            _line.numCapVertices = 4;
            _line.numCornerVertices = 3;
            _line.material = new Material(Shader.Find("Sprites/Default"))
                { color = new Color(1.25f, 1.25f, 1.25f, 1f) };
            _line.startColor = Color.white;
            _line.endColor = new Color(0.82f, 0.9f, 1f, 1f);
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.enabled = false;

            // the steel off the core — a prong with a foot and a hot torn end
            _steel = new GameObject("Steel off the core").transform;
            _steel.SetParent(_set, false);
            SwingPrimitives.Create(_steel, "Prong", PrimitiveType.Cube, Steel())
                .localScale = new Vector3(0.12f, 0.16f, 0.9f);
            var foot = SwingPrimitives.Create(_steel, "Prong foot", PrimitiveType.Cube, Steel());
            foot.localPosition = new Vector3(0f, -0.02f, -0.44f);
            foot.localScale = new Vector3(0.36f, 0.26f, 0.07f);
            foot.localRotation = Quaternion.Euler(0f, 0f, 14f);
            var tip = SwingPrimitives.Create(_steel, "Torn end", PrimitiveType.Cube,
                Emissive("SignalHotSteel", new Color(1f, 0.42f, 0.1f) * 3f));
            tip.localPosition = new Vector3(0f, -0.02f, -0.485f);
            tip.localScale = new Vector3(0.3f, 0.2f, 0.03f);
            tip.localRotation = Quaternion.Euler(0f, 0f, 14f);
            NoShadow(tip);
            // its sound source
            var so = _steel.gameObject.AddComponent<AudioSource>();
            so.priority = 32;
            so.playOnAwake = false;
            so.spatialBlend = 1f;
            so.spread = 110f;
            so.dopplerLevel = 0f;
            so.priority = 16;
            so.rolloffMode = AudioRolloffMode.Logarithmic;
            so.minDistance = 6f;
            so.maxDistance = 200f;
            _steel.gameObject.SetActive(false);

            // the steel's way: from the core, to where it hangs, the whip
            _steelFrom = P(0.75f, 0.55f, 3.35f);
            _steelHang = P(6.45f, 0.05f, 1.6f);
            _whipPivot = P(HimStands, 0.33f, 1.38f);
            _hangBack = -_e;
            _hangSide = _n;
            _hangTo = P(7.75f, 0.3f, ClearOfHim);
            _whipFwd = -_e;
            _whipUp = Vector3.up;
            _whipSide = _n;
            _whipWind = 14f;
            _whipEnd = 66f;
            // Called after the points and whip axes above are set, since it reads all of them.
            SteelWay();

            // the top-end anchor, version A only: the ceiling above the aisle
            if (!_b)
            {
                var top = Ring(38f, 12.5f, 3f);
                RaycastHit hit;
                _anchor2 = Physics.Raycast(top, Vector3.up, out hit, 40f,
                    Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                    && hit.point.y > _C.y + 10f && hit.point.y < _C.y + 20f
                    ? hit.point
                    : Ring(38f, 12.5f, 16.72f);
            }
        }

        // the steel's launch, its wind at the pivot and the throw to where
        // it comes to rest
        void SteelWay()
        {
            // Launch time counts back from THit1 by the time needed to cover the path length, less
            // 0.90000916 m, at 12 m/s. A 12.9 m path gives 1 s, so the launch falls at 31.85.
            _steelDir = (_steelHang - _steelFrom).normalized;
            _steelLen = Vector3.Distance(_steelHang, _steelFrom);
            _tLaunch = THit1 - (_steelLen - 0.90000916f) / SteelSpeed;
            // Where the hanging steel sits at TWind, relative to the pivot; its length is the whip
            // radius.
            var wind = HangAt(TWind) - _whipPivot;
            _whipR = wind.magnitude;
            // Start angle in the plane of the forward and up axes: 0° along forward, 90° straight
            // up.
            _whip0 = Mathf.Atan2(Vector3.Dot(wind, _whipUp),
                Vector3.Dot(wind, _whipFwd)) * Mathf.Rad2Deg;
            // The throw begins where the whip has the steel at TLoose.
            _throwFrom = WhipAt(TLoose);
            var floorAt = P(14.3f, 0.5f, 6.4f);
            _throwDir = (floorAt - _throwFrom).normalized;
            // it sticks where the throw meets something high enough, else
            // at the aimed point
            RaycastHit hit;
            _spearTip = Physics.Raycast(_throwFrom, _throwDir, out hit, 30f,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                && hit.point.y > _C.y + 4.8f
                ? hit.point
                : floorAt;
            // It rests 0.22 m short of the tip along the throw, reached at ThrowSpeed; a 7 m throw
            // lands 0.5 s after TLoose, at 36.2.
            _throwTo = _spearTip - _throwDir * 0.22f;
            _tSpear = TLoose + Vector3.Distance(_throwTo, _throwFrom) / ThrowSpeed;
        }

        // the wall of witnesses at the control room's window posts, and the
        // blue man at the middle post
        void Cast()
        {
            var posts = SwingDam.WindowPosts;
            // the blue man's post: the middle of the row, when there is one
            int blue = posts.Count > 0 ? Mathf.Min(posts.Count - 1, posts.Count / 2) : -1;
            var fist = SwingCharacterSkin.Default();
            fist.outfitPreset = 46;
            fist.skinColor = "#2C2D33";
            fist.clothingColor = "";
            fist.parts.Clear();
            var gp = SwingCharacterSkin.Default();
            gp.outfitPreset = 47;
            gp.skinColor = "#3A3B42";
            gp.clothingColor = "";
            gp.parts.Clear();

            // the glass's normal, else facing back down the chamber
            var normalAt = Flat(SwingDam.ControlRoomWindowNormal);
            // A near-zero normal falls back to facing away from the door.
            normalAt = normalAt.sqrMagnitude > 0.01f
                ? normalAt.normalized : -_e;
            SwingActor other = null;
            _posts.Clear();
            for (int i = 0; i < posts.Count; i++)
                _posts.Add(posts[i].at + Vector3.up * 0.5f);

            _winGlass = normalAt;
            // A flat unit vector along the glass, perpendicular to its normal.
            _winAlong = Vector3.Cross(Vector3.up, normalAt).normalized;
            // Without posts, the blue man's place is the window point and the yaw comes from the
            // normal.
            _blueAt = blue >= 0 ? _posts[blue] + normalAt * 0.3f
                : SwingDam.ControlRoomWindow;
            _winYaw = blue >= 0 ? posts[blue].yaw : Yaw(normalAt);
            for (int i = 0; i < posts.Count; i++)
            {
                if (i == blue) continue;
                // the posts either side of the blue man stand by him
                var flank = Mathf.Abs(i - blue) == 1;
                // Among posts that don't flank him, every post whose index leaves 1 when divided
                // by 3 gets the plain skin.
                var plain = !flank && i % 3 == 1;
                // Tells which side of the blue man, along the glass, the post lies on.
                var side = Vector3.Dot(_posts[i] - _blueAt, _winAlong) < 0f ? -1f : 1f;
                var mark = flank
                    ? _blueAt + _winAlong * (side * FlankOut) - normalAt * FlankBack
                    : _posts[i];
                // Flankers start on their marks; the others start 2.2 m back from their posts,
                // behind their marks.
                var at = flank ? mark : mark - normalAt * 2.2f;
                // These lists run in window-actor order, skipping the blue man's post, not in post
                // order.
                _home.Add(mark);
                _markAt.Add(mark);
                _sideOf.Add(side);
                _flank.Add(flank);
                // A plain post gets the plain skin. The first other post gets the dark skin and
                // becomes `other`, which later non-plain posts receive in place of a skin.
                var rig = SwingActor.Create("Window " + i + " (the signal)",
                    (plain ? gp : other == null ? fist : null),
                    at, posts[i].yaw, plain ? null : other);
                if (!plain && other == null) other = rig;
                rig.transform.SetParent(_set, true);
                rig.keepHeight = true;
                // looking on at him
                rig.LookSpeed(0.08f, 0.3f);
                rig.LookAt(HimHead, 0f, 200f);
                // Only the flankers are shown at first.
                rig.Show(flank);
                _window.Add(rig);
            }
            // Without a post, there is no blue man, mic or window lights.
            if (blue < 0) return; // no window to stand at
            // The blue man: the mid post, at the rail.
            var blueSkin = SwingCharacterSkin.Default();
            blueSkin.outfitPreset = 48;
            blueSkin.skinColor = "#B07A55";
            blueSkin.clothingColor = "";
            blueSkin.parts.Clear();
            var blueAt = _posts[blue] + normalAt * 0.3f;
            _blue = SwingActor.Create("The blue man (the signal)",
                blueSkin, blueAt, posts[blue].yaw);
            _blue.transform.SetParent(_set, true);
            _blue.keepHeight = true;
            _blue.LookSpeed(0.6f, 1.2f);
            _blue.LookAt(HimHead, 0f, 200f);
            // the control room's mic, in front of him
            _mic = new GameObject("Control room mic").transform;
            _mic.SetParent(_set, false);
            // The mic sits 0.55 m in front of him and 1.12 m up.
            _mic.position = blueAt + normalAt * 0.55f + Vector3.up * 1.12f;
            var stem = SwingPrimitives.Create(_mic, "Mic stem", PrimitiveType.Cylinder, Dark());
            stem.localPosition = new Vector3(0f, -0.3f, 0f);
            stem.localScale = new Vector3(0.02f, 0.3f, 0.02f);
            SwingPrimitives.Create(_mic, "Mic", PrimitiveType.Sphere, Dark())
                .localScale = Vector3.one * 0.06f;
            // a key on the blue man from below, aimed at his face
            _winKey = NewLight("The core on the blue man", LightType.Spot,
                new Color(0.78f, 0.9f, 1f), 0f, 5f);
            // Placed low in front of him and aimed at a point 1.35 m up.
            _winKey.transform.position = blueAt + normalAt * 0.42f + Vector3.up * 0.1f;
            _winKey.transform.rotation = Quaternion.LookRotation(
                blueAt + Vector3.up * 1.35f - _winKey.transform.position);
            _winKey.spotAngle = 72f;
            _winKey.innerSpotAngle = 40f;
            // behind them: the control room wall
            _winWash = NewLight("Control room, behind them", LightType.Point,
                new Color(0.6f, 0.78f, 1f), 3.5f, 11f);
            // A wash 3 m behind him and 2.4 m up; the red light sits 1 m in front of him.
            _winWash.transform.position = blueAt - normalAt * 3f + Vector3.up * 2.4f;
            _winRed = NewLight("Strobe on his shades", LightType.Point,
                new Color(1f, 0.08f, 0.05f), 0f, 4.5f);
            _winRed.transform.position = blueAt + normalAt * 1f + Vector3.up * 2.1f;
        }
    }
}
