/*
 * Records a rolling window of scene state while taping is on, and replays it by posing the live
 * objects again. Each new game frame, LateUpdate runs Record under a millisecond deadline. Record
 * samples transforms into per-transform key rings, with the objects scheduled through two heaps.
 * It also takes camera shots, line points and particle snapshots at fixed rates, and steps a
 * resumable coroutine that finds new objects a slice at a time. Other game code feeds in gore,
 * mesh, material, fade and instanced-draw changes through the static note, touch, adopt, ghost and
 * draw calls, and each of these does nothing unless Recording is true. Begin saves the live state,
 * Pose sets the time that LateUpdate applies every frame, and End puts the saved state back; one
 * instance held in a static field backs every static member.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace Swing.UnityPort
{
    // Keeps a tape of the player, the things around him, particle FX, lines and
    // gore changes while taping, and plays the kept window back in place.
    [DefaultExecutionOrder(32000)]
    public sealed class SwingReplay : MonoBehaviour
    {
        // When on, a replay leaves the player's own body and lines where they are now.
        public static bool LeaveHim;

        /// <summary>
        /// The one live instance, set by Boot and by Awake. Every static member reads through it
        /// and treats null as "no tape".
        /// </summary>
        static SwingReplay _it;

        /// <summary>
        /// Count of exceptions caught by Fault over the component's lifetime; Clear does not reset
        /// it.
        /// </summary>
        int _errors;

        /// <summary>
        /// True only while taping, enabled and not replaying. Every note call checks this, so
        /// nothing is logged during a replay or after Fault has switched the component off.
        /// </summary>
        public static bool Recording
        {
            get { return Taping && _it != null && _it.isActiveAndEnabled && !_it._replaying; }
        }

        bool _replaying;

        /// <summary>
        /// Set only by StartTaping and StopTaping. It stays true through a replay, which is why
        /// Recording also tests _replaying.
        /// </summary>
        public static bool Taping { get; private set; }

        /// <summary>
        /// While taping, this is the span from the take's start to the last recorded frame.
        /// Otherwise it is the frozen _takeLen. Right after StartTaping, _lastT is -1 (from Clear),
        /// so the guard falls back to _takeLen, which is 0. Example: _takeT 100 and _lastT 130 give
        /// 30 s.
        /// </summary>
        public static float TakeLength
        {
            get { return Taping && _it != null && _it._lastT >= _it._takeT ? _it._lastT - _it._takeT : _takeLen; }
        }
        /// <summary>
        /// Length of the last stopped take, kept for the readout and for Window once taping has
        /// stopped; StartTaping sets it back to 0.
        /// </summary>
        static float _takeLen;
        float _takeT;   // Time.time at the moment the take was started, for its length.
        /// <summary>
        /// Ignored with no instance or during a replay. Clear wipes every track, particle, line and
        /// gore log, so a new take starts empty. StopTaping leaves the data in place, so a stopped
        /// take can still be replayed.
        /// </summary>
        public static void StartTaping()
        {
            if (_it == null || _it._replaying) return;
            _it.Clear();
            _it._takeT = Time.time;
            _takeLen = 0f;
            Taping = true;
            Debug.Log("[SWING] tape · recording");
        }
        public static void StopTaping()
        {
            if (!Taping) return;
            _takeLen = TakeLength;   // keep the length for the readout
            Taping = false;
            // The summary is printed only if frames were summed since the last periodic report, so
            // a stop right after a report adds no empty line.
            if (_it != null && _it._sumFrames > 0) _it.Report();
            Debug.Log($"[SWING] tape · stopped after {_takeLen:0.0} s ({To - From:0.0} s kept)");
        }

        /// <summary>
        /// Seconds of history kept: the take length plus 5, clamped to 60..190. Examples: a 20 s
        /// take keeps 60 s, a 100 s take keeps 105 s, a 300 s take keeps 190 s. StartT, both trims
        /// (cut at now - Window - 1) and PruneGore (now - Window - 5) all derive from it.
        /// </summary>
        public static float Window
        {
            get { return Mathf.Clamp((Taping ? TakeLength : _takeLen) + 5f, 60f, 190f); }
        }

        /// <summary>
        /// Needs more than 2 s between StartT and the last frame. With nothing recorded, _firstT is
        /// float.MaxValue, so StartT is MaxValue and the difference is hugely negative, which means
        /// not ready.
        /// </summary>
        public static bool Ready
        {
            get { return _it != null && _it._lastT - _it.StartT > 2f; }
        }
        /// <summary>
        /// From and To bound the times Pose accepts; both read 0 with no instance.
        /// </summary>
        public static float From
        {
            get { return _it != null ? _it.StartT : 0f; }
        }
        public static float To
        {
            get { return _it != null ? _it._lastT : 0f; }
        }
        public static bool Replaying
        {
            get { return _it != null && _it._replaying; }
        }
        /// <summary>
        /// The later of the first recorded time and the window start. Example: first frame at 10,
        /// last at 200, Window 60 gives 140. TrimTape also raises _firstT to its cut, so both
        /// bounds move together.
        /// </summary>
        float StartT
        {
            get { return Mathf.Max(_firstT, _lastT - Window); }
        }

        /// <summary>
        /// Next time TrimTape may run; it runs at most once a second.
        /// </summary>
        float _trimAt;
        /// <summary>
        /// Times the particle, line and camera samplers last ran; each is compared with Every(rate)
        /// in Record.
        /// </summary>
        float _psAt, _lnAt, _shotAt;

        /// <summary>
        /// The playback time LateUpdate applies every frame of a replay; Pose clamps it and
        /// BeginReplay starts it at _lastT.
        /// </summary>
        float _poseT;
        /// <summary>
        /// Bumped by each Apply, so Eval computes each track once per frame even when a track is
        /// reached again as another track's parent.
        /// </summary>
        int _stamp;
        SwingPlayerMotor _motor;
        SwingProceduralRig _rig;
        Camera _cam;
        /// <summary>
        /// Parent of the playback particle systems and lines. AddUnit refuses it and Ours rejects
        /// anything under it, so the tape never records its own playback objects.
        /// </summary>
        Transform _pool;

        // ─── How much it costs ──────────────────────────────────────────
        const float Budget = 8f;       // milliseconds a frame for the whole tape
        const float PsMs = 1.5f;       // of that, for particle FX
        const float FindMs = 0.25f;    // and what finding new things may spend a game frame on
        // Measured cost of taking one particle, in ms; starts at a guess.
        float _psMsEach = 0.0005f;

        /// <summary>
        /// Distance bands in metres, measured from a unit's anchor to the player. Below Near a unit
        /// is looked at NearRate times a second, below Mid at MidRate, below Far at FarRate, and
        /// beyond Far not at all.
        /// </summary>
        const float Near = 90f, Mid = 260f, Far = 800f;   // metres
        const float NearRate = 30f, MidRate = 10f, FarRate = 2f;
        /// <summary>
        /// Fixed sampling rates, in samples per second, for the particle, line and camera samplers.
        /// Every turns each rate into a gap in game time.
        /// </summary>
        const float PsRate = 30f, LineRate = 30f, ShotRate = 30f;
        // How often a woken thing is looked at while it stays hot.
        const float HotRate = 60f;
        /// <summary>
        /// PsRange is both the particle sampling radius (the 25600 in PreparePs is 160 squared) and
        /// the reach given to loose rigidbodies and woken objects. LineRange is the furthest a
        /// line's first point may be from the player.
        /// </summary>
        const float PsRange = 160f, LineRange = 220f;

        // Key flags: visible, stored in world space, out of the tape.
        const byte FVis = 1, FWorld = 2, FOut = 4;

        /// <summary>
        /// Scales look rates between 0.12 and 1, adjusted once a second in LateUpdate. In Look its
        /// floors make it bite only on the Far band.
        /// </summary>
        float _rateK = 1f;

        /// <summary>
        /// Min-heaps of units keyed by their next due time. _hot holds units within 30 m that are
        /// still changing; _cold holds the rest. The player is in neither.
        /// </summary>
        readonly Lane _hot = new Lane(), _cold = new Lane();
        /// <summary>
        /// _costMs is a smoothed per-frame cost in ms, _budgetAt is when _rateK is next adjusted,
        /// and _reportAt is when the next periodic log line is due.
        /// </summary>
        float _costMs, _budgetAt, _reportAt = 30f;
        float _sumMs, _maxMs, _lateHot, _lateCold;   // since the last report, reset when it prints
        /// <summary>
        /// _frames and _behind count frames since the last _rateK adjustment, and how many of them
        /// ended with a lane still overdue. _sumFrames feeds the report average.
        /// </summary>
        int _sumFrames, _frames, _behind;
        /// <summary>
        /// Written by Update and read by the LateUpdate of the same frame, so particle time counts
        /// against the shared Budget.
        /// </summary>
        long _psTicks;   // spent on particles since the last frame; counted into its cost
        long _tkHim, _tkPs, _tkFind, _tkLooks;   // ticks since the last report, per kind of work
        /// <summary>
        /// PreparePs, in LateUpdate, sets _psDue and _psT. Update in the next frame then takes the
        /// particles stamped with that earlier time.
        /// </summary>
        bool _psDue;
        float _psT;

        // ─── Looking for what's there ──────────────────────────────────
        const float SystemEvery = 5f;
        /// <summary>
        /// The component types searched for. By default each found object is a container whose
        /// direct children become units. Passing false makes the found object itself the unit. A
        /// fleet name picks a named child as the container instead.
        /// </summary>
        readonly Kind[] _kinds = new[]
        {
            new Kind(typeof(SwingOpponentDirector)), new Kind(typeof(SwingBystanders)), new Kind(typeof(SwingTraffic)), new Kind(typeof(SwingCopCars)),
            new Kind(typeof(SwingShark)), new Kind(typeof(SwingHeli)), new Kind(typeof(SwingRival)), new Kind(typeof(SwingCarGore)),
            new Kind(typeof(SwingBoats), fleet: "Boats"),
            new Kind(typeof(SwingVanController)),
            new Kind(typeof(SwingFleshDummy), false),
        };

        /// <summary>
        /// Transforms whose children were added as units. Such children refresh every 1 s instead
        /// of 3. The set is emptied once it passes 64 and refills on later passes.
        /// </summary>
        readonly HashSet<int> _containerIds = new HashSet<int>();

        /// <summary>
        /// The running Finder coroutine, stepped a slice at a time by Find. Null makes the next
        /// Find start a fresh one.
        /// </summary>
        IEnumerator _finder;
        /// <summary>
        /// _findNow and _findMe carry the time and player position into the coroutine on each step.
        /// _passAt is the earliest time the next pass may begin.
        /// </summary>
        float _findNow, _passAt;
        Vector3 _findMe;

        /// <summary>
        /// Until this time, particles are prepared every frame instead of at PsRate; -1 means off.
        /// </summary>
        float _denseUntil = -1f;

        /// <summary>
        /// The unit for the motor's transform. It is looked at directly by Record and never pushed
        /// onto a lane while it is the player.
        /// </summary>
        Unit _player;
        readonly List<Unit> _units = new List<Unit>(256);
        /// <summary>
        /// Every tracked transform by instance id. It stops a transform from being tracked twice
        /// (AddUnit and Refresh both check it), lets Refresh find parent tracks, and maps ghost
        /// copies after MakeGhost rekeys them.
        /// </summary>
        readonly Dictionary<int, Track> _byId = new Dictionary<int, Track>(4096);
        /// <summary>
        /// Instance ids of unit roots only; Drop removes them, so the same transform can become a
        /// unit again later.
        /// </summary>
        readonly HashSet<int> _unitIds = new HashSet<int>();
        /// <summary>
        /// Ids of transforms holding a Camera, plus their direct children; Refresh skips them for
        /// good. Emptied by Finder once past 512.
        /// </summary>
        readonly HashSet<int> _cameras = new HashSet<int>();
        readonly List<Shot> _shots = new List<Shot>(2048);

        /// <summary>
        /// Ceiling on the particle ring's capacity. Room refuses to grow beyond it, and Capture
        /// then drops that system's frame.
        /// </summary>
        const int CpMax = 2097152;
        /// <summary>
        /// Ring of taken particles: _cpTail is the oldest slot and _cpLen the count. Frames are
        /// appended in time order with their slots in the same order, so TrimTape frees old frames
        /// simply by advancing the tail.
        /// </summary>
        CP[] _cp = new CP[16384];
        int _cpTail, _cpLen;
        /// <summary>
        /// Particle frames in time order. Each points at a run of slots in _cp for one system.
        /// </summary>
        readonly List<PsFrame> _psf = new List<PsFrame>(4096);
        readonly List<Ps> _pss = new List<Ps>(64);
        /// <summary>
        /// A null value marks a system already seen and rejected, so AddPs never checks it again.
        /// </summary>
        readonly Dictionary<int, Ps> _psById = new Dictionary<int, Ps>(128);
        /// <summary>
        /// Reused buffer for GetParticles. It grows to the next power of two when a read needs more
        /// room.
        /// </summary>
        ParticleSystem.Particle[] _pbuf = new ParticleSystem.Particle[1024];
        /// <summary>
        /// One render profile per distinct material, render mode, mesh and 3D-rotation flag.
        /// _lookBy maps that key to an index, and playback draws every system sharing a profile
        /// through one pooled particle system.
        /// </summary>
        readonly List<PsLook> _looks = new List<PsLook>(32);
        readonly Dictionary<(int, int, int, bool), int> _lookBy = new Dictionary<(int, int, int, bool), int>(32);
        /// <summary>
        /// Round-robin start for SamplePs. When time runs out, the first system skipped becomes
        /// next frame's first.
        /// </summary>
        int _psFirst;
        /// <summary>
        /// Bumped per ApplyPs pass, so each system contributes only its newest frame in a pass.
        /// </summary>
        int _psShown;
        /// <summary>
        /// Seed-to-slot map of the next frame's particles, rebuilt for each frame drawn in ApplyPs.
        /// </summary>
        readonly Dictionary<uint, int> _next = new Dictionary<uint, int>(256);

        readonly List<Ln> _lns = new List<Ln>(32);
        readonly Dictionary<int, Ln> _lnById = new Dictionary<int, Ln>(64);
        /// <summary>
        /// Rejected particle systems (line false) and lines (line true) with their objects.
        /// TrimTape drops their ids from the lookup maps once the object is destroyed.
        /// </summary>
        readonly List<(int id, Object obj, bool line)> _notOurs = new List<(int, Object, bool)>(64);
        /// <summary>
        /// Shared point buffer for reading, resampling and interpolating line points.
        /// </summary>
        Vector3[] _lbuf = new Vector3[256];

        /// <summary>
        /// float.MaxValue here, with _lastT at -1, means nothing is recorded yet. Record, Ready and
        /// StartT all test this.
        /// </summary>
        float _firstT = float.MaxValue;
        float _lastT = -1f;
        /// <summary>
        /// Last Time.time recorded, so each game time is recorded at most once. EndReplay sets it
        /// to now so the frame a replay ends on is not recorded.
        /// </summary>
        float _prevNow = -1f;
        /// <summary>
        /// Cursor for TrimUnits; it walks _units from the end down and wraps.
        /// </summary>
        int _trimNext;

        readonly List<Transform> _tmpT = new List<Transform>(128);

        /// <summary>
        /// Markers yielded by Finder. Idle means the pass is done and waiting for _passAt. Search
        /// comes just before a FindObjectsByType call, so Find can end its slice there.
        /// </summary>
        static readonly object Idle = new object(), Search = new object();

        /// <summary>
        /// Creates one persistent instance after the first scene loads. Nothing is made on WebGL,
        /// or when an instance already exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer) return;
            if (FindFirstObjectByType<SwingReplay>() != null) return;
            var go = new GameObject("~SwingReplay");
            DontDestroyOnLoad(go);
            _it = go.AddComponent<SwingReplay>();
        }

        /// <summary>
        /// Whichever instance wakes last becomes the one the static API uses. GUI layout is off
        /// because OnGUI only draws on Repaint events.
        /// </summary>
        void Awake()
        {
            _it = this;
            useGUILayout = false;
        }

        /// <summary>
        /// A few xor-shift and multiply rounds that scatter a particle's random seed. A given seed
        /// always mixes to the same value, so Capture's keep test picks the same particles frame
        /// after frame.
        /// </summary>
        static uint Mix(uint x)
        {
            x ^= x >> 16;
            x *= 2146121005u;
            x ^= x >> 15;
            x *= 2221713035u;
            x ^= x >> 16;
            return x;
        }

        /// <summary>
        /// Finds the motor again once it is destroyed, and clears the rig so it is looked up under
        /// the new motor.
        /// </summary>
        SwingPlayerMotor Motor
        {
            get
            {
                if (_motor == null)
                {
                    _motor = FindFirstObjectByType<SwingPlayerMotor>();
                    _rig = null;
                }
                // Each call retries the rig lookup while it is missing, so a rig added later is
                // still found.
                if (_motor != null && _rig == null) _rig = _motor.GetComponentInChildren<SwingProceduralRig>();
                return _motor;
            }
        }

        /// <summary>
        /// Gap in game time between samples at a rate, shortened by 4 ms so a frame arriving a hair
        /// early still counts as due. It is scaled by timeScale, clamped to 0.02..1, so slow motion
        /// takes the same samples per real second. Example: rate 30 at timeScale 1 gives 1/30 -
        /// 0.004 ≈ 0.0293 s; at 0.5 it gives ≈ 0.0147 s.
        /// </summary>
        static float Every(float rate)
        {
            return Mathf.Clamp(Time.timeScale, 0.02f, 1f) * (1f / rate - 0.004f);
        }

        // Takes particle FX every frame for the next few seconds.
        public static void Dense(float seconds)
        {
            // Keeps the later of the current and requested end, so a short request never cuts a
            // longer one short.
            if (_it != null) _it._denseUntil = Mathf.Max(_it._denseUntil, Time.time + seconds);
        }

        /// <summary>
        /// High-resolution timestamp used for every deadline. Ticks converts milliseconds into its
        /// units; for example, 8 ms at a frequency of 10,000,000 is 80,000 ticks.
        /// </summary>
        static long Clock
        {
            get { return Stopwatch.GetTimestamp(); }
        }

        static long Ticks(float ms)
        {
            return (long)(ms * 0.001 * Stopwatch.Frequency);
        }

        /// <summary>
        /// While replaying, this only poses the scene at _poseT. While taping, it records one frame
        /// under the Budget deadline, then updates the cost average, the rate factor and the
        /// periodic report.
        /// </summary>
        void LateUpdate()
        {
            if (_replaying)
            {
                Apply(_poseT);
                return;
            }
            if (!Taping) return;
            // Nothing is taped while the home screen hides the HUD or the director is on. The home
            // screen case also throws away whatever was recorded.
            if (SwingHomeScreen.HudSuppressed || SwingDirector.On)
            {
                if (SwingHomeScreen.HudSuppressed && _lastT >= 0f) Clear();
                return;
            }
            if (Motor == null) return;
            float now = Time.time;
            // Skips frames where game time has not advanced, such as while paused, so the tape
            // never holds two samples at one time.
            if (now <= _prevNow) return;
            _prevNow = now;
            long t0 = Clock;
            bool first = _firstT == float.MaxValue;
            // The deadline is Budget ms from now, minus the particle time Update already spent
            // this frame, so both halves share the 8 ms. Exceptions go to Fault, so one bad object
            // cannot stop the loop.
            try { Record(now, t0 + Ticks(Budget) - _psTicks); }
            catch (System.Exception e) { Fault(e); }
            // This frame's cost includes the particle ticks, which are then zeroed for the next
            // frame.
            float ms = (Clock - t0 + _psTicks) * 1000f / Stopwatch.Frequency;
            _psTicks = 0;
            // The first frame runs a full synchronous find and is usually expensive. It is logged
            // but kept out of the averages, and the per-kind counters are zeroed.
            if (first)
            {
                Debug.Log($"[SWING] tape · the take starts with {_units.Count} things ({ms:0} ms to find them all)");
                _tkHim = _tkPs = _tkFind = _tkLooks = 0;
                return;
            }
            // Exponential average with weight 0.05, so one slow frame moves it only slightly.
            _costMs = Mathf.Lerp(_costMs, ms, 0.05f);
            _sumMs += ms;
            _maxMs = Mathf.Max(_maxMs, ms);
            _sumFrames++;
            // Once a second, _rateK is adjusted. If more than a quarter of frames ended behind, it
            // shrinks by 20%. Otherwise it scales by sqrt(Budget/cost), capped at 1.25 a step and
            // clamped to 0.12..1. Example: cost 2 ms gives sqrt(4) = 2, capped to 1.25; cost 16 ms
            // gives sqrt(0.5) ≈ 0.71.
            if (now >= _budgetAt)
            {
                _budgetAt = now + 1f;
                float gain = _behind * 4 > _frames ? 0.8f : Mathf.Sqrt(Budget / Mathf.Max(0.2f, _costMs));
                _rateK = Mathf.Clamp(_rateK * Mathf.Min(gain, 1.25f), 0.12f, 1f);
                _behind = _frames = 0;
            }
            if (now >= _reportAt)
            {
                _reportAt = now + 30f;
                Report();
            }
        }

        /// <summary>
        /// Takes the particles prepared in the previous LateUpdate, under the PsMs deadline. The
        /// time used feeds _psTicks for LateUpdate's budget and _tkPs for the report.
        /// </summary>
        void Update()
        {
            if (!_psDue) return;
            _psDue = false;
            // The same gates as LateUpdate are checked again, because state may have changed
            // between PreparePs and this frame.
            if (_replaying || !Taping || SwingHomeScreen.HudSuppressed || SwingDirector.On) return;
            long t0 = Clock;
            try { SamplePs(_psT, t0 + (long)(PsMs * 0.001 * Stopwatch.Frequency)); }
            catch (System.Exception e) { Fault(e); }
            long used = Clock - t0;
            _psTicks += used;
            _tkPs += used;
        }

        // Logs the first few faults and switches the tape off if they keep coming.
        void Fault(System.Exception e)
        {
            // Only the first three faults are logged, so a fault that repeats every frame cannot
            // flood the log.
            if (++_errors <= 3) Debug.LogWarning("[SWING] tape · " + e);
            // Past 30 faults the component disables itself. That makes Recording false and stops
            // LateUpdate and Update, so every note call becomes a no-op.
            if (_errors > 30) { Debug.LogWarning("[SWING] tape · switched off after repeated errors"); enabled = false; }
        }
        /// <summary>
        /// Logs averages since the last report, then zeroes the sums. w turns summed ticks into ms
        /// per frame; for example, with 1,800 frames each kind's ticks are divided by 1,800 after
        /// the ms conversion.
        /// </summary>
        void Report()
        {
            int far = 0;
            foreach (var u in _units) if (u.dormant) far++;
            float n = Mathf.Max(1, _sumFrames), w = 1000f / Stopwatch.Frequency / n;
            // Lateness notes appear only when the cold lane ran more than 0.05 s late, or the hot
            // lane more than 0.02 s late.
            string notes = _lateCold > 0.05f || _lateHot > 0.02f
                ? $" · looks up to {_lateCold:0.0} s late ({_lateHot:0.00} s within 30 m)" : "";
            Debug.Log($"[SWING] tape · {_sumMs / n:0.00} ms a frame at {_rateK:0.00} of full rate · " +
                      $"{_units.Count} things ({far} still), {_byId.Count} parts, {_pss.Count} particle systems, {_lns.Count} lines" +
                      $" · him {_tkHim * w:0.00}, looks {_tkLooks * w:0.00}, particles {_tkPs * w:0.00}, finding {_tkFind * w:0.00}; worst frame {_maxMs:0.0} ms{notes}");
            _sumMs = _maxMs = _lateHot = _lateCold = 0f; _sumFrames = 0;
            _tkHim = _tkPs = _tkFind = _tkLooks = 0;
        }

        /// <summary>
        /// One recording step. It hatches last frame's ghosts, handles a change of player, looks at
        /// the player, serves woken units, and runs the shot, line and particle samplers when due.
        /// Then it gives Find a slice of at most FindMs, serves the lanes until the deadline, and
        /// trims. Time before Find counts as "him", and time from Looks onward counts as "looks".
        /// </summary>
        void Record(float now, long deadline)
        {
            // Ghosts made in an earlier frame move from the inactive nursery to the grave before
            // anything else runs.
            if (_hatching.Count > 0) Hatch();
            bool first = _firstT == float.MaxValue;
            if (first) _firstT = now;
            _lastT = now;
            Vector3 me = _motor.transform.position;
            long t0 = Clock;
            // When the motor's transform differs from the player unit's root, the old unit is
            // closed out if destroyed. Otherwise it becomes an ordinary unit with Far reach on the
            // cold lane.
            if (_player == null || _player.root != _motor.transform)
            {
                if (_player != null)
                {
                    if (_player.root == null) Gone(_player, now);
                    else
                    {
                        _player.player = false;
                        _player.reach = Far;
                        _cold.Push(_player);
                    }
                }
                // AddUnit returns null if the transform is already tracked as part of another
                // unit; _player then stays null and the next frame tries again.
                _player = AddUnit(_motor.transform, true, now, Far);
            }
            // On the take's first frame, every kind is found at once, so the tape starts complete
            // rather than filling in over several passes.
            if (first) FindAll(now, me);
            // The player bypasses the lanes and is looked at whenever its own next time comes due.
            if (_player != null && now >= _player.next) Look(_player, now, me);
            if (_woken.Count > 0) Wakes(now);
            if (now - _shotAt >= Every(ShotRate))
            {
                _shotAt = now;
                TakeShot(now);
            }
            if (now - _lnAt >= Every(LineRate))
            {
                _lnAt = now;
                SampleLines(now, me);
            }
            // During a Dense window the gap is 0, so particle prep runs every recorded frame.
            if (now - _psAt >= (now < _denseUntil ? 0f : Every(PsRate)))
            {
                _psAt = now;
                PreparePs(now, me);
            }
            long t1 = Clock;
            _tkHim += t1 - t0;
            // The finder gets FindMs at most, and never beyond the frame deadline.
            Find(now, me, System.Math.Min(deadline, t1 + Ticks(FindMs)));
            long t2 = Clock;
            _tkFind += t2 - t1;
            // Looks spends what is left of the deadline. TrimUnits cuts one second older than the
            // window, so a key just before the window start survives for interpolation.
            Looks(now, me, deadline);
            TrimUnits(now - Window - 1f, deadline);
            // TrimTape also walks particles, lines, ghosts and draws, so it runs only once a
            // second.
            if (now >= _trimAt)
            {
                _trimAt = now + 1f;
                TrimTape(now - Window - 1f);
            }
            _tkLooks += Clock - t2;
        }

        /// <summary>
        /// Samples one unit and schedules its next look. Returns false only when the root is
        /// destroyed; callers then leave it off the lanes.
        /// </summary>
        bool Look(Unit u, float now, Vector3 me)
        {
            if (u.root == null)
            {
                Gone(u, now);
                return false;
            }
            if (u.anchor == null) u.anchor = u.root;
            // Distance is measured from the anchor, the first rendered transform under the root,
            // because a root may sit far from what is drawn.
            float dist = u.player ? 0f : (u.anchor.position - me).magnitude;
            // Picks the rate by distance band: 30 below 90 m, 10 below 260 m, 2 below 800 m, and 0
            // beyond the unit's reach or beyond 800 m. An inactive unit gets 0.
            float rate = dist > u.reach ? 0f : dist < Near ? NearRate : dist < Mid ? MidRate : dist < Far ? FarRate : 0f;
            if (!u.player && !u.root.gameObject.activeInHierarchy) rate = 0f;
            // The player always gets 30. For others, rate × _rateK is floored at 30 near and 10
            // mid, so the factor only slows the Far band. Example: far at _rateK 0.12 gives 0.24,
            // floored to 0.5.
            if (u.player) rate = NearRate;
            else if (rate > 0f) rate = Mathf.Max(rate * _rateK, dist < Near ? NearRate : dist < Mid ? MidRate : 0.5f);
            u.near = false;
            // A unit that stops being sampled gets an Out key on every track once, so playback
            // hides it past that point. It is checked again each second.
            if (rate <= 0f)
            {
                if (!u.far)
                {
                    u.far = true;
                    u.farSince = now;
                    for (int i = 0; i < u.tracks.Count; i++) Out(u.tracks[i], now);
                }
                u.next = now + 1f;
                return true;
            }
            u.far = false;
            // A periodic Refresh picks up children added under the root since the last one.
            if (now >= u.refresh)
            {
                Refresh(u, now);
                u.refresh = now + u.refreshEvery;
            }
            // Renderer visibility is read on every third look only; the looks between reuse the
            // last key's flag. The player reads it every time.
            bool look = u.player || ++u.visTick % 3 == 0;
            bool changed = false;
            for (int i = 0; i < u.tracks.Count; i++) changed |= SampleTrack(u.tracks[i], now, look);
            if (changed)
            {
                u.lastChange = now;
                u.dormant = false;
            }
            else if (now - u.lastChange > 2f) u.dormant = true;
            // After 2 s without change a unit is dormant: at most 4 looks a second within 30 m,
            // and 1 beyond.
            if (u.dormant && !u.player) rate = Mathf.Min(rate, dist < 30f ? 4f : 1f);
            u.next = now + Every(rate);
            // Only units within 30 m that are changing go to the hot lane on re-push.
            u.near = !u.player && !u.dormant && dist < 30f;
            return true;
        }

        /// <summary>
        /// The hot lane may use up to 70% of the remaining time first, the cold lane then runs
        /// until the deadline, and the hot lane gets any leftover. A frame counts as behind if
        /// either lane still has a unit due.
        /// </summary>
        void Looks(float now, Vector3 me, long deadline)
        {
            long t0 = Clock;
            // Example: 5 ms left gives the hot lane a 3.5 ms end; integer division floors
            // (deadline - t0)/10 before the multiply.
            Serve(_hot, now, me, t0 + (deadline - t0) / 10 * 7);
            Serve(_cold, now, me, deadline);
            Serve(_hot, now, me, deadline);
            _frames++;
            if (_hot.Due(now) || _cold.Due(now)) _behind++;
            _lateHot = Mathf.Max(_lateHot, _hot.Late(now));
            _lateCold = Mathf.Max(_lateCold, _cold.Late(now));
        }

        /// <summary>
        /// Pops due units until the end time passes, but always serves one, so a lane advances even
        /// on an overrun frame. Units dropped or gone since being pushed are thrown away here,
        /// because a heap cannot remove from the middle.
        /// </summary>
        void Serve(Lane lane, float now, Vector3 me, long end)
        {
            for (int i = 0; lane.Due(now) && (i == 0 || Clock < end); i++)
            {
                var u = lane.Pop();
                if (!u.dropped && !u.gone && Look(u, now, me)) (u.near ? _hot : _cold).Push(u);
            }
        }

        /// <summary>
        /// Endless discovery coroutine. A pass starts at most every 0.5 s, and every third pass is
        /// a sweep that also covers the self-unit kinds, breakables, lamps, props, rigidbodies,
        /// lines and trails. It yields null after each object handled so Find can check the clock,
        /// and yields Search before each FindObjectsByType call.
        /// </summary>
        IEnumerator Finder()
        {
            int pass = 0;
            while (true)
            {
                while (_findNow < _passAt) yield return Idle;
                // _passAt counts from when the pass starts, so a pass spread over many frames can
                // be followed at once by the next.
                _passAt = _findNow + 0.5f;
                // These caches are emptied when oversized and refill as later passes and refreshes
                // meet the objects again.
                if (_containerIds.Count > 64) _containerIds.Clear();
                if (_cameras.Count > 512) _cameras.Clear();
                // Pass 0 is a sweep, so the synchronous FindAll covers everything.
                bool sweep = pass % 3 == 0;
                for (int k = 0; k < _kinds.Length; k++)
                {
                    var kind = _kinds[k];
                    // Kinds whose found object is the unit itself are searched only on sweeps.
                    if (!kind.children && !sweep) continue;
                    // Container kinds are searched again at most every SystemEvery seconds.
                    // Between searches their cached result is walked, to catch new children.
                    if (!kind.children || _findNow - kind.at >= SystemEvery)
                    {
                        yield return Search;
                        kind.found = FindObjectsByType(kind.type, FindObjectsSortMode.None);
                        kind.at = _findNow;
                    }
                    for (int i = 0; i < kind.found.Length; i++)
                    {
                        var c = kind.found[i] as Component;
                        Transform t = c != null ? c.transform : null;
                        // With a fleet name, the container is that named child; a missing child
                        // makes t null, and the object is skipped.
                        if (t != null && kind.fleet != null) t = t.Find(kind.fleet);
                        if (t == null) continue;
                        if (!kind.children)
                        {
                            AddUnit(t, false, _findNow, Far);
                            // AddUnit refuses already-known transforms, so walking the same
                            // objects each pass adds only the new ones.
                            yield return null;
                        }
                        else
                        {
                            _containerIds.Add(t.GetInstanceID());
                            for (int j = 0; t != null && j < t.childCount; j++)
                            {
                                AddUnit(t.GetChild(j), false, _findNow, Far);
                                yield return null;
                            }
                        }
                    }
                }
                // Aircraft and shark carcasses come from their own static lists, so no search is
                // needed; null entries are skipped.
                for (int k = 0; k < SwingAircraft.All.Count; k++)
                {
                    var plane = SwingAircraft.All[k];
                    if (plane != null) AddUnit(plane.transform, false, _findNow, Far);
                    yield return null;
                }
                for (int k = 0; k < SwingSharkCarcass.All.Count; k++)
                {
                    var carcass = SwingSharkCarcass.All[k];
                    if (carcass != null) AddUnit(carcass.transform, false, _findNow, Far);
                    yield return null;
                }
                // Particle systems are searched on every pass, not only on sweeps.
                yield return Search;
                var pss = FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None);
                for (int k = 0; k < pss.Length; k++)
                {
                    AddPs(pss[k]);
                    yield return null;
                }
                // Sweep-only work: standing breakables, lamps and props near the player, loose
                // rigidbodies, and every line and trail renderer.
                if (sweep)
                {
                    for (int k = 0; k < SwingBreakable.Standing.Count; k++)
                    {
                        Stands(SwingBreakable.Standing[k]);
                        yield return null;
                    }
                    for (int k = 0; k < SwingLooseLamp.All.Count; k++)
                    {
                        Stands(SwingLooseLamp.All[k]);
                        yield return null;
                    }
                    for (int k = 0; k < SwingProp.Live.Count; k++)
                    {
                        Stands(SwingProp.Live[k]);
                        yield return null;
                    }
                    yield return Search;
                    var rbs = FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);
                    for (int k = 0; k < rbs.Length; k++)
                    {
                        Loose(rbs[k]);
                        yield return null;
                    }
                    yield return Search;
                    var lrs = FindObjectsByType<LineRenderer>(FindObjectsSortMode.None);
                    for (int k = 0; k < lrs.Length; k++)
                    {
                        if (lrs[k] != null) AddLine(lrs[k], lrs[k], null);
                        yield return null;
                    }
                    yield return Search;
                    var trs = FindObjectsByType<TrailRenderer>(FindObjectsSortMode.None);
                    for (int k = 0; k < trs.Length; k++)
                    {
                        if (trs[k] != null) AddLine(trs[k], null, trs[k]);
                        yield return null;
                    }
                }
                pass++;
            }
        }

        /// <summary>
        /// Steps the finder until it waits (Idle), until the time end passes, or until it is about
        /// to search again. Each FindObjectsByType call therefore runs as the first step of a
        /// slice, and at most one runs per call.
        /// </summary>
        void Find(float now, Vector3 me, long end)
        {
            _findNow = now; _findMe = me;
            if (_finder == null) _finder = Finder();
            for (int steps = 0; ; steps++)
            {
                // The first step always runs, even past the deadline, so discovery keeps
                // advancing.
                if (steps > 0 && (_finder.Current == Search || Clock >= end)) return;
                if (!_finder.MoveNext())
                {
                    _finder = null;
                    return;
                }
                // Idle ends the slice without spending more; the next pass begins once _findNow
                // reaches _passAt.
                if (_finder.Current == Idle) return;
            }
        }

        /// <summary>
        /// Runs one whole pass at once: _passAt 0 lets it start now, and it stops at the first
        /// Idle. _finder is then nulled; the fresh coroutine Find makes waits for the _passAt this
        /// pass set.
        /// </summary>
        void FindAll(float now, Vector3 me)
        {
            _findNow = now; _findMe = me; _passAt = 0;
            var it = Finder();
            do { } while (it.MoveNext() && it.Current != Idle);
            _finder = null;
        }

        /// <summary>
        /// A rigidbody within 120 m of the player (14400 is 120 squared) that is not yet tracked
        /// becomes a unit whose reach is PsRange.
        /// </summary>
        void Loose(Rigidbody rb)
        {
            if (rb == null) return;
            var t = rb.transform;
            if (_byId.ContainsKey(t.GetInstanceID()) || (t.position - _findMe).sqrMagnitude > 14400f) return;
            AddUnit(t, false, _findNow, PsRange);
        }
        /// <summary>
        /// Standing objects within 60 m (3600 is 60 squared) become units reaching only to Near.
        /// </summary>
        void Stands(Component c)
        {
            if (c == null) return;
            var t = c.transform;
            if ((t.position - _findMe).sqrMagnitude < 3600f) AddUnit(t, false, _findNow, Near);
        }

        /// <summary>
        /// Makes a unit and takes its first keys. Returns null for a null root, for a root already
        /// a unit or already tracked as a part, and for the playback pool.
        /// </summary>
        Unit AddUnit(Transform root, bool player, float now, float reach = Far)
        {
            if (root == null) return null;
            int id = root.GetInstanceID();
            // The _byId test keeps a child of an existing unit from also becoming its own unit.
            if (_unitIds.Contains(id) || _byId.ContainsKey(id)) return null;
            if (root == _pool) return null;
            _unitIds.Add(id);
            var u = new Unit { root = root, id = id, player = player, next = now, refresh = now, lastChange = now, reach = player ? float.MaxValue : reach };
            // The player refreshes every 0.5 s, a child of a known container every 1 s, and
            // anything else every 3 s.
            u.refreshEvery = player ? 0.5f : root.parent != null && _containerIds.Contains(root.parent.GetInstanceID()) ? 1f : 3f;
            // Ancestor count; BeginReplay recomputes it and sorts units by it.
            for (var p = root.parent; p != null; p = p.parent) u.depth++;
            _units.Add(u);
            // Refresh creates and samples every track now, so the unit has a pose from this
            // moment.
            Refresh(u, now);
            // next is now, so the unit is due at once on the cold lane. The player is kept off the
            // lanes.
            if (!player) _cold.Push(u);
            return u;
        }

        /// <summary>
        /// Walks every descendant of the root, inactive ones included, and makes a track for each
        /// transform not yet tracked. GetComponentsInChildren lists parents before their children,
        /// so a child's parent track already exists when it is reached.
        /// </summary>
        void Refresh(Unit u, float now)
        {
            // The list goes into _tmpT instead of a new array, so repeated refreshes allocate
            // nothing.
            u.root.GetComponentsInChildren(true, _tmpT);
            for (int i = 0; i < _tmpT.Count; i++)
            {
                var t = _tmpT[i];
                int id = t.GetInstanceID();
                if (_byId.ContainsKey(id) || _cameras.Contains(id)) continue;
                // A transform holding a Camera, or directly under one, is remembered in _cameras
                // and never tracked.
                if (t.TryGetComponent<Camera>(out _) || t.parent != null && _cameras.Contains(t.parent.GetInstanceID()))
                {
                    _cameras.Add(id);
                    continue;
                }
                var tr = new Track { t = t, id = id, parentT = t.parent, unit = u };
                // Particle, line and trail renderers are left out, because their own samplers
                // record them.
                if (t.TryGetComponent<Renderer>(out var r) && !(r is ParticleSystemRenderer) && !(r is LineRenderer) && !(r is TrailRenderer)) tr.r = r;
                // A track is stored in its parent's space when the parent is tracked. Otherwise,
                // and always for the unit root, it is stored in world space.
                if (t != u.root && tr.parentT != null && _byId.TryGetValue(tr.parentT.GetInstanceID(), out var parent)) tr.parent = parent;
                else tr.world = true;
                // The player's root track is sampled but never written back at playback.
                if (u.player && t == u.root) tr.skip = true;
                // The anchor becomes the first rendered transform met, used by Look for distance.
                if (u.anchor == null && tr.r != null) u.anchor = t;
                _byId[id] = tr;
                u.tracks.Add(tr);
                // The first sample is forced, so every new track starts with a key at the time it
                // was found.
                SampleTrack(tr, now, true);
            }
        }

        void Gone(Unit u, float now)
        {
            for (int i = 0; i < u.tracks.Count; i++) Out(u.tracks[i], now);
            u.gone = true;
        }

        /// <summary>
        /// Adds a pose key when the transform moved, rescaled, or changed visibility, and returns
        /// whether it did. Buried tracks belong to a ghost and are no longer sampled; a destroyed
        /// transform gets an Out key.
        /// </summary>
        bool SampleTrack(Track tr, float now, bool look)
        {
            if (tr.buried) return false;
            var t = tr.t;
            if (t == null)
            {
                Out(tr, now);
                return true;
            }
            bool fresh = tr.n == 0 || tr.outNow;
            // Visibility means the renderer is enabled and active. It is read fresh on a forced
            // look or a fresh track; otherwise the last key's flag is reused. A track with no
            // renderer always counts as visible.
            bool vis = tr.r == null || (look || fresh ? tr.r.enabled && tr.r.gameObject.activeInHierarchy : (tr.Last.f & FVis) != 0);
            // The cheap skip: hasChanged unset and visibility unchanged means no key, only
            // lastSample advances to mark the pose confirmed up to now.
            if (!fresh && !t.hasChanged && ((tr.Last.f & FVis) != 0) == vis)
            {
                tr.lastSample = now;
                return false;
            }
            // If the transform moved to another parent, the track switches to world space for
            // good, so old parent-relative keys are not read against the wrong parent.
            if (!tr.world && t.parent != tr.parentT)
            {
                tr.world = true;
                tr.parent = null;
            }
            Vector3 p, s;
            Quaternion q;
            if (tr.world)
            {
                t.GetPositionAndRotation(out p, out q);
                s = t.lossyScale;
            }
            else
            {
                t.GetLocalPositionAndRotation(out p, out q);
                s = t.localScale;
            }
            // Cleared here, so the next skip test sees only later moves. EndReplay clears it too
            // after putting poses back.
            t.hasChanged = false;
            var key = Make(now, p, q, s, (byte)((vis ? FVis : 0) | (tr.world ? FWorld : 0)));
            if (!fresh)
            {
                var last = tr.Last;
                // The rotation and scale are compared after packing, so differences below the
                // packing's precision do not add keys. Position uses a 1e-4 m threshold (1e-8
                // squared).
                if (last.f == key.f && (last.p - p).sqrMagnitude < 1e-8f && last.qx == key.qx && last.qy == key.qy && last.qz == key.qz && last.qw == key.qw
                    && last.sx == key.sx && last.sy == key.sy && last.sz == key.sz)
                {
                    tr.lastSample = now;
                    return false;
                }
                // Once scale has changed, playback also writes scale for this track; otherwise it
                // leaves scale alone.
                if (last.sx != key.sx || last.sy != key.sy || last.sz != key.sz) tr.scaled = true;
                // Holds the pose still: when the last key is older than the last confirmed time, a
                // copy stamped at lastSample is added first. Example: a key at 10.0, unchanged
                // through 12.0, then moved at 12.1, gives keys at 10.0, 12.0 and 12.1, so the move
                // plays only between 12.0 and 12.1.
                if (last.t < tr.lastSample - 0.0001f)
                {
                    last.t = tr.lastSample;
                    tr.Add(last);
                }
            }
            tr.Add(key);
            tr.outNow = false;
            tr.lastSample = now;
            return true;
        }

        /// <summary>
        /// Closes a track with an Out key at now, after the same hold key as in SampleTrack. outNow
        /// stops a second Out until a real key arrives.
        /// </summary>
        void Out(Track tr, float now)
        {
            if (tr.n == 0 || tr.outNow) return;
            var last = tr.Last;
            if (last.t < tr.lastSample - 0.0001f)
            {
                last.t = tr.lastSample;
                tr.Add(last);
            }
            // The Out key keeps the last pose but carries only FOut, so Eval treats the track as
            // absent from this time on.
            last.t = now;
            last.f = FOut;
            tr.Add(last);
            tr.outNow = true;
        }

        /// <summary>
        /// Packs a pose. The rotation is normalised and scaled so each component fits a short, a
        /// near-zero quaternion becomes identity, and scale goes to halves. Example: identity packs
        /// to (0, 0, 0, 32767).
        /// </summary>
        static Key Make(float t, Vector3 p, Quaternion q, Vector3 s, byte f)
        {
            float len = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            if (len < 1e-6f)
            {
                q = Quaternion.identity;
                len = 1f;
            }
            len = 32767f / len;
            return new Key
            {
                t = t, p = p, f = f,
                qx = (short)Mathf.RoundToInt(q.x * len), qy = (short)Mathf.RoundToInt(q.y * len),
                qz = (short)Mathf.RoundToInt(q.z * len), qw = (short)Mathf.RoundToInt(q.w * len),
                sx = Mathf.FloatToHalf(s.x), sy = Mathf.FloatToHalf(s.y), sz = Mathf.FloatToHalf(s.z),
            };
        }

        /// <summary>
        /// Unpacks a rotation; normalising restores unit length, which lets the short components be
        /// used directly.
        /// </summary>
        static Quaternion Q(in Key k)
        {
            return new Quaternion(k.qx, k.qy, k.qz, k.qw).normalized;
        }

        static Vector3 S(in Key k)
        {
            return new Vector3(Mathf.HalfToFloat(k.sx), Mathf.HalfToFloat(k.sy), Mathf.HalfToFloat(k.sz));
        }

        /// <summary>
        /// Takes the camera's pose and field of view, plus the point to follow: the thoracic bone
        /// when the rig has one, else 1.1 m above the motor. Camera.main is looked up again
        /// whenever the cached camera is gone or disabled.
        /// </summary>
        void TakeShot(float now)
        {
            if (_cam == null || !_cam.isActiveAndEnabled) _cam = Camera.main;
            if (_cam == null) return;
            var ct = _cam.transform;
            Vector3 him = _rig != null && _rig.BoneThoracic != null ? _rig.BoneThoracic.position : _motor.transform.position + Vector3.up * 1.1f;
            _shots.Add(new Shot { t = now, p = ct.position, q = ct.rotation, fov = _cam.fieldOfView, s = him });
        }

        /// <summary>
        /// Registers a particle system once. Systems under the pool, a camera, weather or space,
        /// and systems with no renderer, are remembered as null. The rest get a shared render
        /// profile.
        /// </summary>
        void AddPs(ParticleSystem ps)
        {
            if (ps == null) return;
            int id = ps.GetInstanceID();
            if (_psById.ContainsKey(id)) return;
            // Both rejections also go into _notOurs, so their ids can be forgotten once the
            // objects are destroyed.
            if (!Ours(ps.transform))
            {
                _psById[id] = null;
                _notOurs.Add((id, ps, false));
                return;
            }
            var s = new Ps { ps = ps, pr = ps.GetComponent<ParticleSystemRenderer>(), id = id };
            if (s.pr == null)
            {
                _psById[id] = null;
                _notOurs.Add((id, ps, false));
                return;
            }
            s.profile = LookFor(ps, s.pr);
            _psById[id] = s;
            _pss.Add(s);
        }

        // Not ours: the tape's own pool, cameras, weather and space.
        bool Ours(Transform t)
        {
            for (var p = t; p != null; p = p.parent)
            {
                if (p == _pool) return false;
                if (p.TryGetComponent<Camera>(out _) || p.TryGetComponent<SwingWeather>(out _) || p.TryGetComponent<SwingSpace>(out _)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the profile index for a system and creates the profile on first sight. Only
        /// material, render mode, mesh and the 3D-rotation flag form the key; every other renderer
        /// and sheet setting is copied from the first system seen with that key.
        /// </summary>
        int LookFor(ParticleSystem ps, ParticleSystemRenderer pr)
        {
            var mat = pr.sharedMaterial;
            // Missing material or mesh contributes id 0 to the key.
            var key = (mat != null ? mat.GetInstanceID() : 0, (int)pr.renderMode, pr.mesh != null ? pr.mesh.GetInstanceID() : 0, ps.main.startRotation3D);
            if (_lookBy.TryGetValue(key, out int found)) return found;
            var look = new PsLook
            {
                mat = mat, trail = pr.trailMaterial, mode = pr.renderMode, mesh = pr.mesh, rot3D = ps.main.startRotation3D,
                vScale = pr.velocityScale, lScale = pr.lengthScale, cvScale = pr.cameraVelocityScale, normalDir = pr.normalDirection,
                fudge = pr.sortingFudge, minSize = pr.minParticleSize, maxSize = pr.maxParticleSize, align = pr.alignment,
                sort = pr.sortMode, pivot = pr.pivot, shadows = pr.shadowCastingMode, recv = pr.receiveShadows,
            };
            var sheet = ps.textureSheetAnimation;
            // Texture-sheet settings are kept only for grid mode.
            if (sheet.enabled && sheet.mode == ParticleSystemAnimationMode.Grid)
            {
                look.sheet = true;
                look.tilesX = sheet.numTilesX;
                look.tilesY = sheet.numTilesY;
                look.sheetType = sheet.animation;
                look.frames = sheet.frameOverTime;
            }
            // The active vertex streams are copied, so the pooled renderer feeds the shader the
            // same per-particle data.
            look.streams = new List<ParticleSystemVertexStream>(8);
            pr.GetActiveVertexStreams(look.streams);
            _looks.Add(look);
            _lookBy[key] = _looks.Count - 1;
            return _looks.Count - 1;
        }

        /// <summary>
        /// Runs in LateUpdate and decides which systems Update will sample: renderer enabled,
        /// object active, and within 160 m (25600 is 160 squared). For local or custom simulation
        /// space, it takes the space's matrix now, so Capture can turn positions into world space.
        /// </summary>
        void PreparePs(float now, Vector3 me)
        {
            for (int i = 0; i < _pss.Count; i++)
            {
                var s = _pss[i];
                s.want = s.ps != null && s.pr != null && s.pr.enabled
                         && s.ps.gameObject.activeInHierarchy && (s.ps.transform.position - me).sqrMagnitude < 25600f;
                if (s.want)
                {
                    var main = s.ps.main;
                    // Local space uses the system's own transform, custom uses its custom
                    // transform, and world leaves space null, so no conversion is done.
                    var space = main.simulationSpace == ParticleSystemSimulationSpace.Local ? s.ps.transform
                        : main.simulationSpace == ParticleSystemSimulationSpace.Custom ? main.customSimulationSpace : null;
                    s.local = space != null;
                    if (s.local) s.m = space.localToWorldMatrix;
                }
            }
            // Hands the work to the next Update, stamped with this frame's time.
            _psDue = true; _psT = now;
        }

        /// <summary>
        /// Counts live systems, then finds the largest per-system cap whose total fits the particle
        /// budget. Systems are then captured round-robin until the deadline. A system that had
        /// particles but now has none gets an empty frame, so playback stops drawing it.
        /// </summary>
        void SamplePs(float now, long end)
        {
            int live = 0;
            for (int i = 0; i < _pss.Count; i++)
            {
                var s = _pss[i];
                // n is the live count for systems PreparePs wanted, and 0 otherwise.
                s.n = s.want && s.ps != null ? s.ps.particleCount : 0;
                if (s.n > 0) live++;
                else if (s.had)
                {
                    AddPsFrame(now, s, 0);
                    s.had = false;
                }
            }
            // With nothing live, no frames are added and the cost estimate is left alone.
            if (live == 0) return;
            // The budget is PsMs divided by the measured cost per particle, clamped to 200..2500.
            // At the starting guess of 0.0005 ms it is 3000, clamped to 2500.
            int budget = Mathf.Clamp((int)(PsMs / _psMsEach), 200, 2500);
            // Binary search for the largest cap in 1..1000 with PsSum(cap) ≤ budget. Example:
            // counts 50, 400 and 2000 with a budget of 1000 give cap 550, since 50+400+550 = 1000
            // and 551 would exceed it.
            int lo = 1, hi = 1000;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) >> 1;
                if (PsSum(mid) <= budget) lo = mid;
                else hi = mid - 1;
            }
            long t0 = Clock;
            int taken = 0, resume = -1;
            // After the deadline, the remaining systems are skipped for this frame; the first one
            // skipped becomes next frame's first.
            for (int k = 0; k < _pss.Count; k++)
            {
                int i = (_psFirst + k) % _pss.Count;
                var s = _pss[i];
                if (s.n <= 0) continue;
                // At least one system is always captured, even past the end.
                if (taken > 0 && Clock >= end)
                {
                    if (resume < 0) resume = i;
                }
                else taken += Capture(s, now, Mathf.Min(s.n, lo));
            }
            if (resume >= 0) _psFirst = resume;
            // The measured cost per particle is folded in at weight 0.3 and clamped to 1e-5..0.01
            // ms, so one odd frame cannot swing the budget far.
            if (taken > 0)
                _psMsEach = Mathf.Clamp(Mathf.Lerp(_psMsEach, (Clock - t0) * 1000f / Stopwatch.Frequency / taken, 0.3f), 1e-5f, 0.01f);
        }

        /// <summary>
        /// Total particles taken if each system is limited to cap.
        /// </summary>
        int PsSum(int cap)
        {
            int sum = 0;
            for (int i = 0; i < _pss.Count; i++) sum += Mathf.Min(_pss[i].n, cap);
            return sum;
        }

        /// <summary>
        /// Copies up to take particles of one system into the ring as one frame. When thinning, it
        /// reads up to four times take and keeps those whose mixed seed passes a threshold, so a
        /// spread-out and repeatable subset is taken. Returns the number stored.
        /// </summary>
        int Capture(Ps s, float now, int take)
        {
            // All particles are read when take covers them; otherwise at most 4 × take.
            int read = take >= s.n ? s.n : Mathf.Min(s.n, take * 4);
            // The buffer grows to a power of two; for example, 1500 needed gives 2048.
            if (_pbuf.Length < read) _pbuf = new ParticleSystem.Particle[Mathf.NextPowerOfTwo(read)];
            read = s.ps.GetParticles(_pbuf, read);
            take = Mathf.Min(take, read);
            // With nothing to take, or the ring unable to grow, the system is closed with an empty
            // frame if it had particles.
            if (take <= 0 || !Room(take))
            {
                if (s.had)
                {
                    AddPsFrame(now, s, 0);
                    s.had = false;
                }
                return 0;
            }
            // New particles go right after the newest stored one.
            int start = (_cpTail + _cpLen) % _cp.Length;
            // The keep threshold is out of 1024. Example: take 100 of 400 read gives 256, so about
            // a quarter pass the mixed-seed test. The loop stops once take are kept, and may keep
            // fewer if too few pass.
            uint keep = (uint)(take >= read ? 1024 : Mathf.CeilToInt(1024f * take / read));
            int got = 0;
            for (int i = 0; i < read && got < take; i++)
            {
                ref ParticleSystem.Particle p = ref _pbuf[i];
                // Only the low 10 bits of the mixed seed are compared, giving a value in 0..1023.
                if (keep < 1024u && (Mix(p.randomSeed) & 1023u) >= keep) continue;
                int slot = got++;
                Vector3 pos = p.position;
                Vector3 vel = p.totalVelocity;
                // Positions and velocities in local or custom space go through the matrix taken in
                // PreparePs, so stored particles are always in world space.
                if (s.local)
                {
                    pos = s.m.MultiplyPoint3x4(pos);
                    vel = s.m.MultiplyVector(vel);
                }
                Vector3 size = p.GetCurrentSize3D(s.ps);
                Vector3 rot = p.rotation3D;
                // Age as a 0..1 fraction of life; 0 when the start lifetime is near zero.
                float age = p.startLifetime > 0.0001f ? Mathf.Clamp01(1f - p.remainingLifetime / p.startLifetime) : 0f;
                _cp[(start + slot) % _cp.Length] = new CP
                {
                    p = pos, c = p.GetCurrentColor(s.ps), age = Mathf.FloatToHalf(age),
                    vx = Mathf.FloatToHalf(vel.x), vy = Mathf.FloatToHalf(vel.y), vz = Mathf.FloatToHalf(vel.z),
                    sx = Mathf.FloatToHalf(size.x), sy = Mathf.FloatToHalf(size.y), sz = Mathf.FloatToHalf(size.z),
                    rx = Mathf.FloatToHalf(rot.x), ry = Mathf.FloatToHalf(rot.y), rz = Mathf.FloatToHalf(rot.z),
                    seed = p.randomSeed,
                };
            }
            // The frame's count is the number actually kept, which can be fewer than requested.
            take = got;
            _cpLen += take;
            _psf.Add(new PsFrame { t = now, ps = s, start = start, count = take });
            s.had = true;
            return take;
        }

        /// <summary>
        /// Appends an empty frame at the ring head, marking that a system has stopped showing
        /// particles.
        /// </summary>
        void AddPsFrame(float now, Ps s, int count)
        {
            _psf.Add(new PsFrame { t = now, ps = s, start = (_cpTail + _cpLen) % _cp.Length, count = count });
        }

        /// <summary>
        /// Makes room for n more particles. It doubles the capacity until they fit, copies the ring
        /// out oldest-first so the tail is 0, and shifts every frame's start by the old tail.
        /// Returns false, changing nothing, if the size would pass CpMax.
        /// </summary>
        bool Room(int n)
        {
            if (_cpLen + n <= _cp.Length) return true;
            int size = _cp.Length;
            while (size < _cpLen + n) size *= 2;
            // Example: length 16384 holding 16000 needs 17000, so it grows to 32768. Any size
            // above CpMax is refused.
            if (size > CpMax) return false;
            var grown = new CP[size];
            for (int i = 0; i < _cpLen; i++) grown[i] = _cp[(_cpTail + i) % _cp.Length];
            for (int i = 0; i < _psf.Count; i++)
            {
                var f = _psf[i];
                // Rebases each frame's start. Example: with length 16384 and tail 1000, a start of
                // 1500 becomes 500, and a start of 200 that wrapped becomes 15584.
                f.start = (f.start - _cpTail + _cp.Length) % _cp.Length;
                _psf[i] = f;
            }
            _cp = grown;
            _cpTail = 0;
            return true;
        }

        /// <summary>
        /// Registers a line or trail once by renderer id. Renderers under excluded roots are
        /// remembered as null, so they are never checked again.
        /// </summary>
        void AddLine(Renderer r, LineRenderer lr, TrailRenderer tr)
        {
            int id = r.GetInstanceID();
            if (_lnById.ContainsKey(id)) return;
            if (!Ours(r.transform))
            {
                _lnById[id] = null;
                _notOurs.Add((id, r, true));
                return;
            }
            var ln = new Ln { r = r, lr = lr, tr = tr, id = id };
            _lnById[id] = ln;
            _lns.Add(ln);
        }

        /// <summary>
        /// Records a line frame only when something changed. A shown line whose points, width and
        /// colors match the last frame is skipped, and a hidden frame is added only on the switch
        /// from shown to hidden.
        /// </summary>
        void SampleLines(float now, Vector3 me)
        {
            for (int i = 0; i < _lns.Count; i++)
            {
                var ln = _lns[i];
                // shown is whether the newest frame is visible; a line with no frames counts as
                // hidden.
                bool shown = ln.f.Count > 0 && ln.f[ln.f.Count - 1].vis;
                int n = 0;
                if (ln.r != null && ln.r.enabled && ln.r.gameObject.activeInHierarchy) n = Points(ln);
                // Fewer than two points, or a first point beyond LineRange, counts as hidden.
                if (n >= 2 && (_lbuf[0] - me).sqrMagnitude > LineRange * LineRange) n = 0;
                if (n < 2)
                {
                    if (shown) ln.f.Add(new LnFrame { t = now, vis = false });
                    continue;
                }
                float w = ln.lr != null ? ln.lr.widthMultiplier : ln.tr.widthMultiplier;
                Color32 c0 = ln.lr != null ? (Color32)ln.lr.startColor : (Color32)ln.tr.startColor;
                Color32 c1 = ln.lr != null ? (Color32)ln.lr.endColor : (Color32)ln.tr.endColor;
                // Change test: point count, width within 1e-5, both end colors, and each point
                // within 1e-3 m (1e-6 squared).
                if (shown)
                {
                    var last = ln.f[ln.f.Count - 1];
                    bool same = last.pts.Length == n && Mathf.Abs(last.w - w) < 1e-5f && last.c0.Equals(c0) && last.c1.Equals(c1);
                    for (int k = 0; same && k < n; k++) same = (last.pts[k] - _lbuf[k]).sqrMagnitude < 1e-6f;
                    if (same) continue;
                }
                // Each frame keeps its own copy of the points, because _lbuf is overwritten by the
                // next line.
                var pts = new Vector3[n];
                System.Array.Copy(_lbuf, pts, n);
                ln.f.Add(new LnFrame { t = now, pts = pts, w = w, c0 = c0, c1 = c1, vis = true });
            }
        }

        /// <summary>
        /// Reads a line's points into _lbuf and returns how many, or 0 below two. Local-space line
        /// points are turned into world space. More than 64 points are resampled evenly down to 64.
        /// </summary>
        int Points(Ln ln)
        {
            int n = ln.lr != null ? ln.lr.positionCount : ln.tr.positionCount;
            if (n < 2) return 0;
            if (_lbuf.Length < n) _lbuf = new Vector3[Mathf.NextPowerOfTwo(n)];
            n = ln.lr != null ? ln.lr.GetPositions(_lbuf) : ln.tr.GetPositions(_lbuf);
            // Only LineRenderer has a space flag; trail points are used as read.
            if (ln.lr != null && !ln.lr.useWorldSpace)
                for (int i = 0; i < n; i++) _lbuf[i] = ln.lr.transform.TransformPoint(_lbuf[i]);
            // Example: 128 points give indices round(i × 127/63), so index 0 maps to 0 and index
            // 63 to 127, keeping both ends. Each read index is at or after the write index, so
            // resampling in place reads no overwritten value.
            if (n > 64)
            {
                for (int i = 0; i < 64; i++) _lbuf[i] = _lbuf[Mathf.RoundToInt(i * (n - 1) / 63f)];
                n = 64;
            }
            return n;
        }

        /// <summary>
        /// Trims a slice of units per frame, walking the cursor downward and wrapping. The slice is
        /// at least 16 units, or half the units per second scaled by frame time. Example: 600 units
        /// at 60 fps gives 600 × 0.0167 × 0.5 = 5, so 16. Going downward means Drop's swap-remove
        /// only ever moves an already-visited unit into the freed slot.
        /// </summary>
        void TrimUnits(float cut, long end)
        {
            int count = Mathf.Min(_units.Count, Mathf.Max(16, Mathf.CeilToInt(_units.Count * Time.deltaTime * 0.5f)));
            for (int i = 0; i < count; i++)
            {
                // The first 16 are always trimmed; beyond that, only until the deadline.
                if (i >= 16 && Clock >= end) return;
                // Wraps to the end when the cursor reaches 0 or the list has shrunk below it.
                if (_trimNext <= 0 || _trimNext > _units.Count) _trimNext = _units.Count;
                TrimUnit(--_trimNext, cut);
            }
        }

        /// <summary>
        /// Drops a unit that has been far since well before the cut, taking its parts out of _byId.
        /// Otherwise it trims each track's keys older than the cut, keeping the newest of those so
        /// a pose still exists at the cut, and removes tracks of destroyed transforms with nothing
        /// left to show.
        /// </summary>
        void TrimUnit(int i, float cut)
        {
            var u = _units[i];
            // The extra 5 s means a unit is dropped only once its far time is well outside the
            // window.
            if (u.far && !u.player && u.farSince < cut - 5f)
            {
                foreach (var tr in u.tracks) _byId.Remove(tr.id);
                Drop(i);
                return;
            }
            for (int k = u.tracks.Count - 1; k >= 0; k--)
            {
                var tr = u.tracks[k];
                int old = 0;
                while (old < tr.n && tr.K(old).t < cut) old++;
                // Example: keys at 5, 8 and 12 with a cut of 10 give old 2; one key is dropped and
                // 8 stays, so Eval has a pose at 10.
                tr.Drop(old - 1);
                // A destroyed transform with no keys, or with only an Out key, is removed.
                if (tr.t == null && (tr.n == 0 || tr.n == 1 && (tr.K(0).f & FOut) != 0))
                {
                    _byId.Remove(tr.id);
                    u.tracks.RemoveAt(k);
                }
            }
            // A gone unit is dropped once every one of its tracks has been removed.
            if (u.gone && u.tracks.Count == 0) Drop(i);
        }

        /// <summary>
        /// Swap-remove. The dropped flag makes lanes and the woken list discard the unit when they
        /// next meet it, since neither can remove from the middle.
        /// </summary>
        void Drop(int i)
        {
            var u = _units[i];
            _unitIds.Remove(u.id);
            // Removing the root id from _unitIds lets the same transform become a unit again
            // later.
            u.dropped = true;
            int last = _units.Count - 1;
            _units[i] = _units[last];
            _units.RemoveAt(last);
        }

        /// <summary>
        /// Once-a-second trim of shots, particle frames, dead systems, lines, rejected ids, ghosts
        /// and instanced draws, all against the same cut. It then raises _firstT to the cut.
        /// </summary>
        void TrimTape(float cut)
        {
            int shots = 0;
            while (shots < _shots.Count && _shots[shots].t < cut) shots++;
            if (shots > 0) _shots.RemoveRange(0, shots);
            int frames = 0;
            // Frames are in time order and their slots follow in ring order, so each old frame
            // frees its count from the tail. Example: tail 100 and a frame of 40 move the tail to
            // 140.
            for (; frames < _psf.Count && _psf[frames].t < cut; frames++)
            {
                _cpTail = (_cpTail + _psf[frames].count) % _cp.Length;
                _cpLen -= _psf[frames].count;
            }
            if (frames > 0) _psf.RemoveRange(0, frames);
            // A destroyed system is forgotten only once its last capture was closed; otherwise it
            // stays until it is.
            for (int i = _pss.Count - 1; i >= 0; i--)
            {
                if (_pss[i].ps == null && !_pss[i].had)
                {
                    _psById.Remove(_pss[i].id);
                    _pss.RemoveAt(i);
                }
            }
            for (int i = _lns.Count - 1; i >= 0; i--)
            {
                var ln = _lns[i];
                int old = 0;
                while (old < ln.f.Count && ln.f[old].t < cut) old++;
                // One frame older than the cut is kept, so the line has a state at the window
                // start.
                if (old > 1) ln.f.RemoveRange(0, old - 1);
                // A line whose renderer is destroyed is removed once its newest frame is hidden,
                // or it has none; its playback copy is destroyed with it.
                if (ln.r == null && (ln.f.Count == 0 || !ln.f[ln.f.Count - 1].vis))
                {
                    if (ln.pool != null) Destroy(ln.pool.gameObject);
                    _lnById.Remove(ln.id);
                    _lns.RemoveAt(i);
                }
            }
            // Compacts _notOurs in place, dropping entries whose object is destroyed and removing
            // their ids from the lookup maps.
            int kept = 0;
            for (int i = 0; i < _notOurs.Count; i++)
            {
                var n = _notOurs[i];
                if (n.obj == null)
                {
                    if (n.line) _lnById.Remove(n.id);
                    else _psById.Remove(n.id);
                }
                else _notOurs[kept++] = n;
            }
            _notOurs.RemoveRange(kept, _notOurs.Count - kept);
            // Ghosts whose object is gone, or that were made more than 5 s before the cut, are
            // destroyed and their shared meshes handed back.
            for (int i = _ghosts.Count - 1; i >= 0; i--)
            {
                if (_ghosts[i].go == null || _ghosts[i].t < cut - 5f)
                {
                    if (_ghosts[i].go != null) Destroy(_ghosts[i].go);
                    SwingFidelityCar.Unshare(_ghosts[i].lent);
                    _ghosts.RemoveAt(i);
                }
            }
            // Drawn logs are trimmed here as well; the gore logs are pruned separately by
            // PruneGore.
            TrimDrawn(cut);
            // Keeps From inside what is still stored.
            if (_firstT < cut) _firstT = cut;
        }

        // ─── The wounds ─────────────────────────────────────────────────
        //
        // What has been cut into the meat, what has been laid down on it, and what
        // has changed its meshes and materials: noted as it happens and put back
        // while the tape plays.

        readonly List<Holes> _holes = new List<Holes>();
        /// <summary>
        /// Each log is keyed by the instance id of what changed. It holds the state from before the
        /// first noted change, plus a time-ordered list of later states.
        /// </summary>
        readonly Dictionary<int, Holes> _holesById = new Dictionary<int, Holes>();
        readonly List<Laid> _laid = new List<Laid>();
        readonly List<Shape> _shapes = new List<Shape>();
        readonly Dictionary<int, Shape> _shapeById = new Dictionary<int, Shape>();
        readonly List<MeshLog> _meshLogs = new List<MeshLog>();
        readonly Dictionary<int, MeshLog> _meshById = new Dictionary<int, MeshLog>();
        readonly List<VertLog> _vertLogs = new List<VertLog>();
        readonly Dictionary<int, VertLog> _vertById = new Dictionary<int, VertLog>();
        readonly List<MatLog> _matLogs = new List<MatLog>();
        readonly Dictionary<int, MatLog> _matById = new Dictionary<int, MatLog>();
        readonly List<BlockLog> _blockLogs = new List<BlockLog>();
        readonly Dictionary<int, BlockLog> _blockById = new Dictionary<int, BlockLog>();
        readonly List<FloatLog> _floatLogs = new List<FloatLog>();
        readonly Dictionary<long, FloatLog> _floatById = new Dictionary<long, FloatLog>();
        readonly List<FadeLog> _fadeLogs = new List<FadeLog>();
        readonly Dictionary<int, FadeLog> _fadeById = new Dictionary<int, FadeLog>();
        /// <summary>
        /// Units touched recently and sampled by Wakes at HotRate until their hot time runs out.
        /// </summary>
        readonly List<Unit> _woken = new List<Unit>(32);
        readonly List<Transform> _ghostSrc = new List<Transform>(64);
        readonly List<Transform> _ghostDst = new List<Transform>(64);
        /// <summary>
        /// Each ghost with the time it was made and any meshes lent to it, which are returned
        /// through Unshare when it is destroyed.
        /// </summary>
        readonly List<(float t, GameObject go, List<Mesh> lent)> _ghosts = new List<(float, GameObject, List<Mesh>)>();
        readonly List<Mesh> _ghostLent = new List<Mesh>(8);
        /// <summary>
        /// Ghosts with the frame they were made in; Hatch moves them to the grave in a later frame.
        /// </summary>
        readonly List<(int frame, GameObject go)> _hatching = new List<(int, GameObject)>();
        /// <summary>
        /// Instanced draw samples keyed by whatever object the caller passes.
        /// </summary>
        readonly Dictionary<object, DrawnLog> _drawn = new Dictionary<object, DrawnLog>();
        readonly List<object> _drawnGone = new List<object>(4);
        /// <summary>
        /// Parallel lists of live effect renderers hidden for a replay, and whether each was
        /// enabled, for EndReplay to put back.
        /// </summary>
        readonly List<Renderer> _hiddenLive = new List<Renderer>(64);
        readonly List<bool> _hiddenWas = new List<bool>(64);
        /// <summary>
        /// Player rig renderers switched from shadows-only to fully drawn during a replay, so the
        /// player's own body shows; ShowHead can flip them back.
        /// </summary>
        readonly List<Renderer> _shadowed = new List<Renderer>(8);

        static MaterialPropertyBlock _holeMpb;
        int _goreNotes;
        static MaterialPropertyBlock _growMpb;
        /// <summary>
        /// Changes noted closer together than this overwrite the last entry instead of adding one.
        /// </summary>
        const float LogGap = 0.08f;
        /// <summary>
        /// An inactive parent for new ghosts, so the copies never run their components before
        /// Strip's destroys take effect.
        /// </summary>
        Transform _nursery;
        Transform _grave;
        const float DrawnRate = 30f;
        /// <summary>
        /// Whether the shadowed rig renderers are currently fully drawn.
        /// </summary>
        bool _headShown;

        /// <summary>
        /// Callers note with beforeChange true before changing wounds and false after. The first
        /// before-call copies the starting wounds and birth times. Each after-call appends a
        /// snapshot stamped with Time.time and updates the live references RestoreGore rewrites. An
        /// after-call for an unknown renderer is ignored.
        /// </summary>
        public static void NoteWounds(Renderer r, Transform part, List<Vector4> wounds, List<float> born, SwingAnatomyFrame frame, int cap, bool beforeChange)
        {
            if (!Recording || r == null || wounds == null) return;
            var it = _it;
            int id = r.GetInstanceID();
            if (!it._holesById.TryGetValue(id, out var h))
            {
                // Without a prior before-call there is no starting state to return to, so nothing
                // is logged.
                if (!beforeChange) return;
                h = new Holes
                {
                    id = id, r = r, part = part, live = wounds, liveBorn = born, frame = frame, cap = Mathf.Max(1, cap),
                    start = wounds.ToArray(), bstart = born != null ? born.ToArray() : null,
                };
                // Buffer sized to the wound cap, reused by every WriteHoles for this renderer.
                h.buf = new Vector4[h.cap];
                it._holesById[id] = h;
                it._holes.Add(h);
            }
            if (!beforeChange)
            {
                h.ts.Add(Time.time);
                h.vs.Add(wounds.ToArray());
                h.bs.Add(born != null ? born.ToArray() : null);
                h.part = part;
                h.live = wounds;
                h.liveBorn = born;
                h.frame = frame;
            }
            // Every note call may trigger the periodic prune.
            it.PruneGore();
        }

        /// <summary>
        /// Writes wounds to the renderer's property block. It fills all cap slots, zeroing unused
        /// ones, turns part-local points into world space, and scales each wound's w by how open it
        /// is at time at. The rest of the block is read first and kept.
        /// </summary>
        void WriteHoles(Holes h, IList<Vector4> w, IList<float> born = null, float at = 0f)
        {
            if (_holeMpb == null) _holeMpb = new MaterialPropertyBlock();
            h.r.GetPropertyBlock(_holeMpb);
            int n = Mathf.Min(w.Count, h.cap);
            for (int i = 0; i < h.cap; i++)
            {
                if (i >= n)
                {
                    h.buf[i] = Vector4.zero;
                    continue;
                }
                Vector4 v = w[i];
                // Without a part, the wound's xyz is used as world space unchanged.
                Vector3 p = h.part != null ? h.part.TransformPoint(v) : (Vector3)v;
                // Openness depends on age, at minus birth time; wounds with no birth time are
                // fully open.
                float open = born != null && i < born.Count ? SwingFleshDummy.Opening(at - born[i]) : 1f;
                h.buf[i] = new Vector4(p.x, p.y, p.z, v.w * open);
            }
            _holeMpb.SetVectorArray("_Wounds", h.buf);
            _holeMpb.SetFloat("_WoundCount", n);
            // At gore style 4 and above, the anatomy frame also writes its values into the block.
            if (SwingBreakable.GoreStyle >= 4) h.frame.Set(_holeMpb, h.part);
            h.r.SetPropertyBlock(_holeMpb);
        }

        public static void NoteLaid(GameObject go)
        {
            NoteLaid(go, 0f);
        }

        /// <summary>
        /// Records something laid down at Time.time, with every renderer under it. A positive grow
        /// makes playback animate _Grow over that many seconds; objects with no renderer are not
        /// recorded.
        /// </summary>
        public static void NoteLaid(GameObject go, float grow)
        {
            if (!Recording || go == null) return;
            var rs = go.GetComponentsInChildren<Renderer>(true);
            if (rs.Length == 0) return;
            _it._laid.Add(new Laid { t = Time.time, go = go, rs = rs, grow = grow });
            _it.PruneGore();
        }

        /// <summary>
        /// Sets _Grow on every renderer of a laid item, reading each renderer's block first so its
        /// other values are kept.
        /// </summary>
        static void SetGrow(Laid l, float g)
        {
            if (_growMpb == null) _growMpb = new MaterialPropertyBlock();
            for (int i = 0; i < l.rs.Length; i++)
            {
                var r = l.rs[i];
                if (r == null) continue;
                r.GetPropertyBlock(_growMpb);
                _growMpb.SetFloat("_Grow", g);
                r.SetPropertyBlock(_growMpb);
            }
        }

        /// <summary>
        /// Needs a before-hit call first. That stores the mesh before the hit, the mesh now on the
        /// filter (which playback writes into) and its vertices. Each after-hit call appends the
        /// filter mesh's vertices with Time.time.
        /// </summary>
        public static void NoteShape(MeshFilter mf, Mesh before, bool beforeHit)
        {
            if (!Recording || mf == null || mf.sharedMesh == null) return;
            var it = _it;
            int id = mf.GetInstanceID();
            if (!it._shapeById.TryGetValue(id, out var s))
            {
                if (!beforeHit) return;
                // own is the mesh assigned at that moment; playback later writes recorded vertices
                // into this same mesh.
                s = new Shape { id = id, mf = mf, before = before, own = mf.sharedMesh, start = mf.sharedMesh.vertices };
                it._shapeById[id] = s;
                it._shapes.Add(s);
            }
            if (!beforeHit)
            {
                s.ts.Add(Time.time);
                s.vs.Add(mf.sharedMesh.vertices);
            }
            it.PruneGore();
        }

        // Index of the last entry at or before t, or -1.
        static int At(List<float> ts, float t)
        {
            // Binary search for the last time ≤ t. Example: times 1, 2 and 3 give 1 for t 2.5, and
            // -1 for t 0.5, meaning "use the start state".
            int lo = 0, hi = ts.Count - 1, found = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) >> 1;
                if (ts[mid] <= t)
                {
                    found = mid;
                    lo = mid + 1;
                }
                else hi = mid - 1;
            }
            return found;
        }

        /// <summary>
        /// An independent copy of a mesh for the log. DontSave keeps it out of saved scenes, and
        /// PruneLogs, ClearLogs or NoteMesh destroy it.
        /// </summary>
        static Mesh CopyMesh(Mesh src)
        {
            var copy = Instantiate(src);
            copy.name = src.name + " (tape)";
            copy.hideFlags = HideFlags.DontSave;
            return copy;
        }

        /// <summary>
        /// A fresh block filled from the renderer's current block, so later edits to the renderer
        /// do not change the stored one.
        /// </summary>
        static MaterialPropertyBlock CopyBlock(Renderer r)
        {
            var block = new MaterialPropertyBlock();
            r.GetPropertyBlock(block);
            return block;
        }

        // Adds a new entry unless the last one is closer than LogGap, which is moved up instead.
        static bool Fresh(List<float> ts, float now)
        {
            // Example: last entry at 1.00 and a note at 1.05 move the entry to 1.05 and return
            // false, so the caller overwrites the value; a note at 1.10 adds a new entry.
            int n = ts.Count;
            if (n > 0 && now - ts[n - 1] < LogGap)
            {
                ts[n - 1] = now;
                return false;
            }
            ts.Add(now);
            return true;
        }

        /// <summary>
        /// Logs meshes swapped or edited on a filter. A before-call with no log copies the current
        /// mesh as the start. Each after-call copies the mesh now assigned, adding it as a new
        /// entry or replacing the last one within LogGap.
        /// </summary>
        public static void NoteMesh(MeshFilter mf, bool beforeChange)
        {
            if (!Recording || mf == null) return;
            var it = _it;
            int id = mf.GetInstanceID();
            if (!it._meshById.TryGetValue(id, out var log))
            {
                // An after-call with no log, or a filter with no mesh, starts nothing.
                if (!beforeChange || mf.sharedMesh == null) return;
                log = new MeshLog { id = id, mf = mf, startRef = mf.sharedMesh, startCopy = CopyMesh(mf.sharedMesh) };
                it._meshById[id] = log;
                it._meshLogs.Add(log);
                it.PruneGore();
                return;
            }
            if (beforeChange) return;
            var mesh = mf.sharedMesh;
            if (mesh == null) return;
            // On the first after-call, if the filter now holds a different mesh object, the start
            // copy is discarded; Start then falls back to the original mesh reference, which was
            // left unedited.
            if (log.ts.Count == 0 && log.startCopy != null && mesh != log.startRef)
            {
                Destroy(log.startCopy);
                log.startCopy = null;
            }
            var copy = CopyMesh(mesh);
            // Within LogGap the previous copy is destroyed and replaced, so only one copy per gap
            // is kept.
            if (Fresh(log.ts, Time.time))
            {
                log.ms.Add(copy);
                return;
            }
            Destroy(log.ms[log.ms.Count - 1]);
            log.ms[log.ms.Count - 1] = copy;
        }

        /// <summary>
        /// Logs in-place vertex edits of one mesh, and its colors when the mesh started with a
        /// color per vertex. Entries closer than LogGap overwrite the last.
        /// </summary>
        public static void NoteVerts(Mesh mesh, bool beforeChange)
        {
            if (!Recording || mesh == null) return;
            var it = _it;
            int id = mesh.GetInstanceID();
            if (!it._vertById.TryGetValue(id, out var log))
            {
                if (!beforeChange) return;
                log = new VertLog { id = id, mesh = mesh, start = mesh.vertices };
                var colors = mesh.colors32;
                // Colors are tracked only if the start color array exists and matches the vertex
                // count; later entries keep null where colors no longer match.
                if (colors != null && colors.Length == log.start.Length && colors.Length != 0) log.cstart = colors;
                it._vertById[id] = log;
                it._vertLogs.Add(log);
                it.PruneGore();
                return;
            }
            if (beforeChange) return;
            var verts = mesh.vertices;
            Color32[] cs = null;
            if (log.cstart != null)
            {
                var colors = mesh.colors32;
                if (colors != null && colors.Length == verts.Length) cs = colors;
            }
            if (Fresh(log.ts, Time.time))
            {
                log.vs.Add(verts);
                log.cs.Add(cs);
                return;
            }
            log.vs[log.vs.Count - 1] = verts;
            log.cs[log.cs.Count - 1] = cs;
        }

        /// <summary>
        /// Logs the renderer's material array before and after changes; same-gap changes overwrite
        /// the last entry.
        /// </summary>
        public static void NoteMaterials(Renderer r, bool beforeChange)
        {
            if (!Recording || r == null) return;
            var it = _it;
            int id = r.GetInstanceID();
            if (!it._matById.TryGetValue(id, out var log))
            {
                if (!beforeChange) return;
                log = new MatLog { id = id, r = r, start = r.sharedMaterials };
                it._matById[id] = log;
                it._matLogs.Add(log);
                it.PruneGore();
                return;
            }
            if (beforeChange) return;
            var mats = r.sharedMaterials;
            if (Fresh(log.ts, Time.time))
            {
                log.ms.Add(mats);
                return;
            }
            log.ms[log.ms.Count - 1] = mats;
        }

        /// <summary>
        /// Logs copies of the renderer's property block, so playback can set each recorded state
        /// back.
        /// </summary>
        public static void NoteBlock(Renderer r, bool beforeChange)
        {
            if (!Recording || r == null) return;
            var it = _it;
            int id = r.GetInstanceID();
            if (!it._blockById.TryGetValue(id, out var log))
            {
                if (!beforeChange) return;
                log = new BlockLog { id = id, r = r, start = CopyBlock(r) };
                it._blockById[id] = log;
                it._blockLogs.Add(log);
                it.PruneGore();
                return;
            }
            if (beforeChange) return;
            var block = CopyBlock(r);
            if (Fresh(log.ts, Time.time))
            {
                log.bs.Add(block);
                return;
            }
            log.bs[log.bs.Count - 1] = block;
        }

        /// <summary>
        /// Logs one float property of one material. The key is the material id shifted into the
        /// high 32 bits, xor the property id as unsigned. Example: material 5 and property 7 give 5
        /// &lt;&lt; 32 ^ 7.
        /// </summary>
        public static void NoteMatFloat(Material mat, string prop, bool beforeChange)
        {
            if (!Recording || mat == null) return;
            var it = _it;
            int pid = Shader.PropertyToID(prop);
            long id = (long)mat.GetInstanceID() << 32 ^ (uint)pid;
            if (!it._floatById.TryGetValue(id, out var log))
            {
                if (!beforeChange) return;
                log = new FloatLog { id = id, m = mat, prop = pid, start = mat.GetFloat(pid) };
                it._floatById[id] = log;
                it._floatLogs.Add(log);
                it.PruneGore();
                return;
            }
            if (beforeChange) return;
            float v = mat.GetFloat(pid);
            if (Fresh(log.ts, Time.time))
            {
                log.vs.Add(v);
                return;
            }
            log.vs[log.vs.Count - 1] = v;
        }

        /// <summary>
        /// Logs corpse fade alpha over time; a log is created on the first call, with no
        /// before-call needed.
        /// </summary>
        public static void NoteFade(Transform root, float alpha)
        {
            if (!Recording || root == null) return;
            var it = _it;
            int id = root.GetInstanceID();
            if (!it._fadeById.TryGetValue(id, out var log))
            {
                log = new FadeLog { id = id, root = root };
                it._fadeById[id] = log;
                it._fadeLogs.Add(log);
                it.PruneGore();
            }
            int n = log.ts.Count;
            float now = Time.time;
            if (n > 0)
            {
                float last = log.vs[n - 1];
                // A second note at the same time is ignored.
                if (now <= log.ts[n - 1]) return;
                // Steps under 0.02 are skipped unless they reach 0 from above or 1 from below, so
                // the end points are always kept. Example: 0.5 to 0.51 is skipped, 0.01 to 0 is
                // kept.
                if (Mathf.Abs(last - alpha) < 0.02f && !(alpha <= 0f && last > 0f) && !(alpha >= 1f && last < 1f)) return;
            }
            log.ts.Add(now);
            log.vs.Add(alpha);
        }

        /// <summary>
        /// For an existing object the game moves. Wake makes sure it is tracked and samples it at
        /// HotRate for a while. Faults go to Fault, so the caller is never interrupted.
        /// </summary>
        public static void Touch(Transform t)
        {
            if (!Recording || t == null) return;
            try { _it.Wake(t, Time.time, true); }
            catch (System.Exception e) { _it.Fault(e); }
        }

        /// <summary>
        /// Like Touch, but for a newly made object; its first keys are not back-dated.
        /// </summary>
        public static void Adopt(GameObject go)
        {
            if (!Recording || go == null) return;
            try { _it.Wake(go.transform, Time.time, false); }
            catch (System.Exception e) { _it.Fault(e); }
        }

        /// <summary>
        /// Finds the unit owning t or its nearest tracked ancestor, or makes a new unit at t with
        /// PsRange reach. It then refreshes, samples every track, and marks the unit awake and hot
        /// for 3 s.
        /// </summary>
        void Wake(Transform t, float now, bool existing)
        {
            if (Motor == null) return;
            Unit u = null;
            // A buried ancestor belongs to a ghost, so the walk keeps going past it.
            for (var p = t; p != null && u == null; p = p.parent)
            {
                if (_byId.TryGetValue(p.GetInstanceID(), out var owner) && owner.unit != null && !owner.buried) u = owner.unit;
            }
            if (u == null)
            {
                u = AddUnit(t, false, now, PsRange);
                if (u == null) return;
                u.wakeRefresh = now + 0.2f;
                // For an existing object found mid-take, a track holding a single key is
                // back-dated to the take's first time. The object then shows in place from the
                // tape's start instead of appearing when touched.
                if (existing && _firstT < now)
                {
                    foreach (var tr in u.tracks)
                        if (tr.n == 1) tr.k[tr.k0 % tr.k.Length].t = Mathf.Min(tr.K(0).t, _firstT);
                }
            }
            // The player and removed units are left alone.
            if (u.player || u.dropped || u.root == null) return;
            // A refresh runs at most every 0.2 s, unless t itself is not yet tracked.
            if (now >= u.wakeRefresh || !_byId.ContainsKey(t.GetInstanceID()))
            {
                Refresh(u, now);
                u.wakeRefresh = now + 0.2f;
            }
            for (int i = 0; i < u.tracks.Count; i++) SampleTrack(u.tracks[i], now, true);
            u.dormant = false;
            u.far = false;
            u.lastChange = now;
            // A unit already hot is not listed again; its hot time is only extended.
            if (now >= u.hotUntil)
            {
                _woken.Add(u);
                u.wokeAt = now;
            }
            u.hotUntil = Mathf.Max(u.hotUntil, now + 3f);
        }

        /// <summary>
        /// Samples each hot unit at up to HotRate, refreshing it at most every 0.25 s. Units whose
        /// root is gone, that were dropped, or whose hot time ran out leave the list.
        /// </summary>
        void Wakes(float now)
        {
            for (int i = _woken.Count - 1; i >= 0; i--)
            {
                var u = _woken[i];
                if (u.root == null || u.dropped || now >= u.hotUntil)
                {
                    _woken.RemoveAt(i);
                    continue;
                }
                // Shares HotRate's gap per unit.
                if (now - u.wakeLook < Every(HotRate)) continue;
                u.wakeLook = now;
                if (now >= u.wakeRefresh)
                {
                    Refresh(u, now);
                    u.wakeRefresh = now + 0.25f;
                }
                bool changed = false;
                for (int k = 0; k < u.tracks.Count; k++) changed |= SampleTrack(u.tracks[k], now, true);
                if (changed)
                {
                    u.lastChange = now;
                    u.dormant = false;
                    // Each change extends hot time to at least 1 s from now, but never past 8 s
                    // after waking. Example: woken at 10 and changing constantly, it stays hot
                    // until 18.
                    u.hotUntil = Mathf.Min(Mathf.Max(u.hotUntil, now + 1f), u.wokeAt + 8f);
                }
            }
        }

        // Keeps a stripped copy of something that is about to go, for the tape to show.
        public static void Ghost(GameObject go)
        {
            if (!Recording || go == null) return;
            try { _it.MakeGhost(go, Time.time); }
            catch (System.Exception e) { _it.Fault(e); }
        }

        /// <summary>
        /// Copies an object about to be destroyed, so the tape can still show it. The copy is made
        /// only if a part of it is tracked with keys, or it was laid and not yet ghosted. Tracked
        /// parts get a final key and an Out, then their tracks are moved onto the copy and buried.
        /// </summary>
        void MakeGhost(GameObject go, float now)
        {
            var root = go.transform;
            root.GetComponentsInChildren(true, _ghostSrc);
            bool tracked = false;
            // Stops at the first tracked part that has keys.
            for (int i = 0; i < _ghostSrc.Count && !tracked; i++)
                tracked = _byId.TryGetValue(_ghostSrc[i].GetInstanceID(), out var tr) && !tr.buried && tr.n > 0;
            Laid laid = null;
            if (!tracked)
            {
                foreach (var l in _laid)
                {
                    if (l.ghost == null && l.go == go)
                    {
                        laid = l;
                        break;
                    }
                }
            }
            // Anything neither tracked nor laid leaves no trace on the tape.
            if (!tracked && laid == null) return;
            if (_nursery == null)
            {
                var nursery = new GameObject("~SwingReplayNursery");
                // The nursery is created inactive, so copies placed in it stay inactive in the
                // hierarchy.
                nursery.SetActive(false);
                _nursery = nursery.transform;
                _nursery.SetParent(transform, false);
            }
            if (_grave == null)
            {
                _grave = new GameObject("~SwingReplayGhosts").transform;
                _grave.SetParent(transform, false);
            }
            // Samples each part one last time, then closes it with an Out at now.
            if (tracked)
            {
                for (int i = 0; i < _ghostSrc.Count; i++)
                {
                    if (_byId.TryGetValue(_ghostSrc[i].GetInstanceID(), out var tr) && !tr.buried)
                    {
                        SampleTrack(tr, now, true);
                        Out(tr, now);
                    }
                }
            }
            // Instantiated under the inactive nursery, so the copy's scripts are not woken by
            // becoming active.
            var ghost = Instantiate(go, root.position, root.rotation, _nursery);
            ghost.name = go.name + " (tape)";
            // The copy's local scale takes the original's world scale, so it matches the
            // original's size under the nursery.
            ghost.transform.localScale = root.lossyScale;
            // Removes or switches off scripts, physics, audio, lights and effects on the copy.
            Strip(ghost);
            ghost.GetComponentsInChildren(true, _ghostDst);
            // Tracks are matched to copies by list position, so the copy must have exactly the
            // same transforms; otherwise it is thrown away.
            if (_ghostDst.Count != _ghostSrc.Count)
            {
                Destroy(ghost);
                return;
            }
            bool rootTracked = _byId.TryGetValue(root.GetInstanceID(), out var rootTrack) && !rootTrack.buried;
            // Each live track is repointed at the copy's matching transform and rekeyed in _byId
            // under the new id. Burying stops live sampling and makes Wake skip it, while playback
            // poses the copy from the recorded keys.
            if (tracked)
            {
                for (int i = 0; i < _ghostSrc.Count; i++)
                {
                    int id = _ghostSrc[i].GetInstanceID();
                    var dst = _ghostDst[i];
                    if (_byId.TryGetValue(id, out var tr) && !tr.buried)
                    {
                        _byId.Remove(id);
                        tr.t = dst;
                        tr.id = dst.GetInstanceID();
                        tr.buried = true;
                        // The renderer is re-read from the copy only for tracks that had one.
                        if (tr.r != null) tr.r = dst.GetComponent<Renderer>();
                        _byId[tr.id] = tr;
                    }
                }
            }
            // A laid item now shows through its ghost until now; ApplyGore toggles the ghost on
            // and off.
            if (laid != null)
            {
                laid.ghost = ghost;
                laid.end = now;
                laid.rs = ghost.GetComponentsInChildren<Renderer>(true);
            }
            // Ghosts of laid items and tracked roots start inactive; otherwise only their
            // renderers are turned off, and playback turns them on.
            if (laid != null || rootTracked) ghost.SetActive(false);
            else
            {
                foreach (var r in ghost.GetComponentsInChildren<Renderer>(true)) r.enabled = false;
            }
            // Kept in the nursery for at least this frame.
            _hatching.Add((Time.frameCount, ghost));
            // Share may lend meshes, which are listed with the ghost so trimming can hand them
            // back.
            SwingFidelityCar.Share(ghost, _ghostLent);
            _ghosts.Add((now, ghost, _ghostLent.Count > 0 ? new List<Mesh>(_ghostLent) : null));
            _ghostLent.Clear();
        }

        // Ghosts made this frame move from the nursery to the grave a frame later.
        void Hatch()
        {
            // Walks backwards so entries can be removed during the loop.
            for (int i = _hatching.Count - 1; i >= 0; i--)
            {
                var h = _hatching[i];
                // Ghosts made this frame wait. Destroy is deferred to the frame's end, so by the
                // next frame the stripped components are really gone.
                if (h.go != null && h.frame >= Time.frameCount) continue;
                // Moved keeping world pose; destroyed ghosts are just dropped from the list.
                if (h.go != null && _grave != null) h.go.transform.SetParent(_grave, true);
                _hatching.RemoveAt(i);
            }
        }

        // Logs what moving things near him and what particles are not on the tape.
        void Census()
        {
            // A diagnostic logged when a replay begins. It lists what is near the player and
            // moving but untracked, and what nearby particles are unrecorded.
            if (Motor == null) return;
            Vector3 me = _motor.transform.position;
            var missed = new Dictionary<string, int>();
            foreach (var r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                // Counts only enabled renderers within 60 m that are untracked, under a rigidbody,
                // and not excluded.
                if ((r.transform.position - me).sqrMagnitude > 3600f || _byId.ContainsKey(r.transform.GetInstanceID())
                    || r.GetComponentInParent<Rigidbody>() == null || !Ours(r.transform)) continue;
                string name = Clean(r.name);
                missed[name] = missed.TryGetValue(name, out int n) ? n + 1 : 1;
            }
            // Counts nearby systems with particles that are not registered, or were rejected.
            var missedPs = new Dictionary<string, int>();
            foreach (var ps in FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None))
            {
                if (ps == null || ps.particleCount == 0) continue;
                if ((ps.transform.position - me).sqrMagnitude > 25600f) continue;
                if (_psById.TryGetValue(ps.GetInstanceID(), out var s) && s != null) continue;
                string name = Clean(ps.name);
                missedPs[name] = missedPs.TryGetValue(name, out int n) ? n + 1 : 1;
            }
            Debug.Log("[SWING] tape · not on it, near him: " + Top(missed) + " · particles not on it: " + Top(missedPs) +
                      $" · ghosts {_ghosts.Count}, meshes {_meshLogs.Count}, points {_vertLogs.Count}, materials {_matLogs.Count}, blocks {_blockLogs.Count}, fades {_fadeLogs.Count}, holes {_holes.Count}, laid {_laid.Count}");
        }

        /// <summary>
        /// Groups names by cutting a " (…" suffix and trailing digits, underscores and spaces.
        /// Example: "Crate_12 (Clone)" becomes "Crate".
        /// </summary>
        static string Clean(string n)
        {
            int cut = n.IndexOf(" (", System.StringComparison.Ordinal);
            if (cut > 0) n = n.Substring(0, cut);
            return n.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '_', ' ');
        }

        /// <summary>
        /// Lists up to 12 names by count, highest first, then how many more there are.
        /// </summary>
        static string Top(Dictionary<string, int> d)
        {
            if (d.Count == 0) return "nothing";
            var list = new List<KeyValuePair<string, int>>(d);
            list.Sort((a, b) => b.Value.CompareTo(a.Value));
            var sb = new StringBuilder();
            for (int i = 0; i < list.Count && i < 12; i++) sb.Append(i > 0 ? ", " : "").Append(list[i].Key).Append(" ×").Append(list[i].Value);
            if (list.Count > 12) sb.Append(" … ").Append(list.Count - 12).Append(" more");
            return sb.ToString();
        }

        /// <summary>
        /// Every script, joint, rigidbody, collider and audio source is destroyed. Lights, lines,
        /// trails and particle renderers are turned off, and particles are kept from playing on
        /// awake.
        /// </summary>
        static void Strip(GameObject g)
        {
            foreach (var c in g.GetComponentsInChildren<MonoBehaviour>(true)) if (c != null) Destroy(c);
            foreach (var c in g.GetComponentsInChildren<Joint>(true)) if (c != null) Destroy(c);
            foreach (var c in g.GetComponentsInChildren<Rigidbody>(true)) if (c != null) Destroy(c);
            foreach (var c in g.GetComponentsInChildren<Collider>(true)) if (c != null) Destroy(c);
            foreach (var c in g.GetComponentsInChildren<AudioSource>(true)) if (c != null) Destroy(c);
            foreach (var c in g.GetComponentsInChildren<Light>(true)) if (c != null) c.enabled = false;
            foreach (var c in g.GetComponentsInChildren<LineRenderer>(true)) if (c != null) c.enabled = false;
            foreach (var c in g.GetComponentsInChildren<TrailRenderer>(true)) if (c != null) c.enabled = false;
            foreach (var ps in g.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (ps == null) continue;
                var main = ps.main;
                main.playOnAwake = false;
                if (ps.TryGetComponent<ParticleSystemRenderer>(out var pr)) pr.enabled = false;
            }
        }

        /// <summary>
        /// Removes logs whose object is destroyed, or whose last change is older than old. Logs
        /// with no change yet are kept while their object lives. Mesh logs also destroy their
        /// copies.
        /// </summary>
        void PruneLogs(float old)
        {
            for (int i = _meshLogs.Count - 1; i >= 0; i--)
            {
                var log = _meshLogs[i];
                if (log.mf != null && !(log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)) continue;
                if (log.startCopy != null) Destroy(log.startCopy);
                foreach (var m in log.ms) if (m != null) Destroy(m);
                _meshById.Remove(log.id);
                _meshLogs.RemoveAt(i);
            }
            for (int i = _vertLogs.Count - 1; i >= 0; i--)
            {
                var log = _vertLogs[i];
                if (log.mesh == null || log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)
                {
                    _vertById.Remove(log.id);
                    _vertLogs.RemoveAt(i);
                }
            }
            for (int i = _matLogs.Count - 1; i >= 0; i--)
            {
                var log = _matLogs[i];
                if (log.r == null || log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)
                {
                    _matById.Remove(log.id);
                    _matLogs.RemoveAt(i);
                }
            }
            for (int i = _blockLogs.Count - 1; i >= 0; i--)
            {
                var log = _blockLogs[i];
                if (log.r == null || log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)
                {
                    _blockById.Remove(log.id);
                    _blockLogs.RemoveAt(i);
                }
            }
            for (int i = _floatLogs.Count - 1; i >= 0; i--)
            {
                var log = _floatLogs[i];
                if (log.m == null || log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)
                {
                    _floatById.Remove(log.id);
                    _floatLogs.RemoveAt(i);
                }
            }
            for (int i = _fadeLogs.Count - 1; i >= 0; i--)
            {
                var log = _fadeLogs[i];
                if (log.root == null || log.ts.Count > 0 && log.ts[log.ts.Count - 1] < old)
                {
                    _fadeById.Remove(log.id);
                    _fadeLogs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Snapshots each log's live value for RestoreLogs. shown = -2 forces ApplyLogs to write on
        /// its first frame, since At never returns -2.
        /// </summary>
        void SaveLogs()
        {
            foreach (var log in _meshLogs)
            {
                if (log.mf == null) continue;
                log.live0 = log.mf.sharedMesh;
                log.shown = -2;
            }
            foreach (var log in _vertLogs)
            {
                if (log.mesh == null) continue;
                log.end0 = log.mesh.vertices;
                log.cend0 = log.cstart != null ? log.mesh.colors32 : null;
                log.shown = -2;
            }
            foreach (var log in _matLogs)
            {
                if (log.r == null) continue;
                log.live0 = log.r.sharedMaterials;
                log.shown = -2;
            }
            // Blocks have no shown field and are written every frame.
            foreach (var log in _blockLogs)
            {
                if (log.r != null) log.live0 = CopyBlock(log.r);
            }
            foreach (var log in _floatLogs)
            {
                if (log.m == null) continue;
                log.live0 = log.m.GetFloat(log.prop);
                log.shown = -2;
            }
            // Fades save whether the corpse was fading and its alpha, so they can be put back
            // either way.
            foreach (var log in _fadeLogs)
            {
                if (log.root == null) continue;
                log.live0 = SwingCorpseFade.IsFading(log.root);
                log.alpha0 = SwingCorpseFade.AlphaOf(log.root);
                log.shownA = -1f;
            }
        }

        /// <summary>
        /// For each log, finds the entry in force at t (-1 means the start state) and writes it
        /// only when that index changed since the last call. Blocks are rewritten every frame, and
        /// fades interpolate between entries.
        /// </summary>
        void ApplyLogs(float t)
        {
            foreach (var log in _meshLogs)
            {
                if (log.mf == null) continue;
                int i = At(log.ts, t);
                // Skipping an unchanged index means a mesh, material or float is set only when the
                // playback time crosses an entry.
                if (i == log.shown) continue;
                log.shown = i;
                var mesh = i < 0 ? log.Start : log.ms[i];
                if (mesh != null) log.mf.sharedMesh = mesh;
            }
            foreach (var log in _vertLogs)
            {
                if (log.mesh == null) continue;
                int i = At(log.ts, t);
                if (i == log.shown) continue;
                log.shown = i;
                WriteVerts(log, i < 0 ? log.start : log.vs[i], i < 0 ? log.cstart : log.cs[i]);
            }
            foreach (var log in _matLogs)
            {
                if (log.r == null) continue;
                int i = At(log.ts, t);
                if (i == log.shown) continue;
                log.shown = i;
                log.r.sharedMaterials = i < 0 ? log.start : log.ms[i];
            }
            foreach (var log in _blockLogs)
            {
                if (log.r == null) continue;
                int i = At(log.ts, t);
                log.r.SetPropertyBlock(i < 0 ? log.start : log.bs[i]);
            }
            foreach (var log in _floatLogs)
            {
                if (log.m == null) continue;
                int i = At(log.ts, t);
                if (i == log.shown) continue;
                log.shown = i;
                log.m.SetFloat(log.prop, i < 0 ? log.start : log.vs[i]);
            }
            // Before the first entry alpha is 1. Between entries it interpolates, and after the
            // last it holds. A difference under 0.004 is not rewritten.
            foreach (var log in _fadeLogs)
            {
                if (log.root == null) continue;
                int i = At(log.ts, t);
                float a = i < 0 ? 1f
                    : i + 1 < log.ts.Count ? Mathf.Lerp(log.vs[i], log.vs[i + 1], Mathf.InverseLerp(log.ts[i], log.ts[i + 1], t))
                    : log.vs[i];
                if (Mathf.Abs(a - log.shownA) < 0.004f) continue;
                log.shownA = a;
                // At nearly full alpha the corpse is released from fading instead of set to 1.
                if (a >= 0.999f) SwingCorpseFade.Release(log.root);
                else SwingCorpseFade.Apply(log.root, a);
            }
        }

        /// <summary>
        /// Writes stored vertices, and colors when they match. A stored array whose length no
        /// longer matches the mesh's vertex count is skipped.
        /// </summary>
        static void WriteVerts(VertLog v, Vector3[] vs, Color32[] cs)
        {
            if (vs == null || vs.Length != v.mesh.vertexCount) return;
            v.mesh.vertices = vs;
            if (cs != null && cs.Length == vs.Length) v.mesh.colors32 = cs;
            v.mesh.RecalculateBounds();
        }

        /// <summary>
        /// Puts every live value saved by SaveLogs back, and resets shown.
        /// </summary>
        void RestoreLogs()
        {
            foreach (var log in _meshLogs)
            {
                if (log.mf != null && log.live0 != null) log.mf.sharedMesh = log.live0;
                log.shown = -2;
            }
            foreach (var log in _vertLogs)
            {
                if (log.mesh != null && log.end0 != null) WriteVerts(log, log.end0, log.cend0);
                log.shown = -2;
            }
            foreach (var log in _matLogs)
            {
                if (log.r != null && log.live0 != null) log.r.sharedMaterials = log.live0;
                log.shown = -2;
            }
            foreach (var log in _blockLogs)
            {
                if (log.r != null && log.live0 != null) log.r.SetPropertyBlock(log.live0);
            }
            foreach (var log in _floatLogs)
            {
                if (log.m != null) log.m.SetFloat(log.prop, log.live0);
                log.shown = -2;
            }
            // A corpse that was fading gets its saved alpha back; one that was not is released.
            foreach (var log in _fadeLogs)
            {
                if (log.root == null) continue;
                if (log.live0) SwingCorpseFade.Apply(log.root, log.alpha0);
                else SwingCorpseFade.Release(log.root);
            }
        }

        /// <summary>
        /// Copies a float array, keeping null.
        /// </summary>
        static float[] CopyOf(float[] x)
        {
            if (x == null) return null;
            var copy = new float[x.Length];
            System.Array.Copy(x, copy, x.Length);
            return copy;
        }

        // Instanced draws that are not game objects: their matrices and per-instance values, at most DrawnRate a second.
        public static void Drawn(object key, Matrix4x4[] m, float[] a, float[] b, int count)
        {
            // Samples are throttled to DrawnRate per key; a call within 1/30 s of the last one is
            // dropped.
            if (!Recording || key == null || m == null) return;
            var it = _it;
            float now = Time.time;
            if (!it._drawn.TryGetValue(key, out var log))
            {
                log = new DrawnLog();
                it._drawn[key] = log;
            }
            int n = log.ts.Count;
            if (n > 0 && now - log.ts[n - 1] < 1f / DrawnRate) return;
            int used = Mathf.Min(count, m.Length);
            // The copy has the input's full length, but only the first used entries are filled.
            var copy = new Matrix4x4[m.Length];
            System.Array.Copy(m, copy, used);
            log.ts.Add(now);
            log.ms.Add(copy);
            log.a.Add(CopyOf(a));
            log.b.Add(CopyOf(b));
            log.n.Add(used);
            // The six lists run in parallel, one index per sample. Matrix samples hold null
            // vectors.
            log.v.Add(null);
        }

        /// <summary>
        /// Vector samples share the key's lists and throttle with matrix samples, and hold null in
        /// the matrix columns.
        /// </summary>
        public static void DrawnVectors(object key, Vector4[] v)
        {
            if (!Recording || key == null || v == null) return;
            var it = _it;
            float now = Time.time;
            if (!it._drawn.TryGetValue(key, out var log))
            {
                log = new DrawnLog();
                it._drawn[key] = log;
            }
            int n = log.ts.Count;
            if (n > 0 && now - log.ts[n - 1] < 1f / DrawnRate) return;
            var copy = new Vector4[v.Length];
            System.Array.Copy(v, copy, v.Length);
            log.ts.Add(now);
            log.v.Add(copy);
            log.ms.Add(null);
            log.a.Add(null);
            log.b.Add(null);
            log.n.Add(0);
        }

        /// <summary>
        /// Finds the samples around t and the blend between them. Returns false with no samples, or
        /// when t is more than 0.25 s before the first. Before the first sample both indices are 0;
        /// after the last, both are the last. Example: samples at 1.0 and 1.1 with t 1.05 give 0, 1
        /// and 0.5.
        /// </summary>
        static bool Span(DrawnLog d, float t, out int i0, out int i1, out float f)
        {
            i0 = i1 = 0;
            f = 0f;
            int n = d.ts.Count;
            if (n == 0 || t < d.ts[0] - 0.25f) return false;
            int i = 0;
            while (i < n && d.ts[i] < t) i++;
            if (i == 0) return true;
            if (i >= n)
            {
                i0 = i1 = n - 1;
                return true;
            }
            i0 = i - 1;
            i1 = i;
            float gap = d.ts[i1] - d.ts[i0];
            f = gap > 1e-5f ? Mathf.Clamp01((t - d.ts[i0]) / gap) : 0f;
            return true;
        }

        /// <summary>
        /// During a replay, returns the matrices and values blended at the pose time. The output
        /// arrays belong to the log and are overwritten on the next call.
        /// </summary>
        public static bool DrawnAt(object key, out Matrix4x4[] m, out float[] a, out float[] b, out int count, float aWrap = 0f, float maxGap = 0f)
        {
            m = null;
            a = b = null;
            count = 0;
            var it = _it;
            if (it == null || !it._replaying || key == null || !it._drawn.TryGetValue(key, out var d)) return false;
            // Either bracketing sample must be a matrix sample; a vector sample there makes this
            // return false.
            if (!Span(d, it._poseT, out int i0, out int i1, out float f) || d.ms[i0] == null || d.ms[i1] == null) return false;
            // With maxGap set, nothing is drawn when the nearer sample is more than maxGap from
            // the pose time.
            if (maxGap > 0f && Mathf.Min(Mathf.Abs(it._poseT - d.ts[i0]), Mathf.Abs(d.ts[i1] - it._poseT)) > maxGap) return false;
            // Samples more than 2 × maxGap apart are not blended; the nearer one is used.
            if (maxGap > 0f && d.ts[i1] - d.ts[i0] > maxGap * 2f) f = f < 0.5f ? 0f : 1f;
            var m0 = d.ms[i0];
            var m1 = d.ms[i1];
            count = Mathf.Min(d.n[i0], d.n[i1]);
            // The shared output buffer is resized only when the sample length changes.
            if (d.outM == null || d.outM.Length != m0.Length) d.outM = new Matrix4x4[m0.Length];
            for (int i = 0; i < count; i++)
            {
                Matrix4x4 x = m0[i], y = m1[i];
                var o = default(Matrix4x4);
                // Matrices are blended element by element.
                for (int e = 0; e < 16; e++) o[e] = x[e] + (y[e] - x[e]) * f;
                d.outM[i] = o;
            }
            m = d.outM;
            // Only a can wrap, for example an angle or phase; b is blended plainly.
            a = Blend(d.a[i0], d.a[i1], f, aWrap, ref d.outA);
            b = Blend(d.b[i0], d.b[i1], f, 0f, ref d.outB);
            return true;
        }

        /// <summary>
        /// Blends two arrays element by element. With wrap set, each difference takes the short way
        /// around. Example: wrap 1, x 0.9, y 0.1 give a difference of 0.2, so f 0.5 yields 1.0.
        /// Null or mismatched arrays return the nearer one.
        /// </summary>
        static float[] Blend(float[] x, float[] y, float f, float wrap, ref float[] into)
        {
            if (x == null || y == null || x.Length != y.Length) return f < 0.5f ? x : y;
            if (into == null || into.Length != x.Length) into = new float[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                float d = y[i] - x[i];
                if (wrap > 0f) d = Mathf.Repeat(d + wrap * 0.5f, wrap) - wrap * 0.5f;
                into[i] = x[i] + d * f;
            }
            return into;
        }

        /// <summary>
        /// Blends the vector samples at the pose time into the caller's array, over the shortest of
        /// the three lengths.
        /// </summary>
        public static bool DrawnVectorsAt(object key, Vector4[] into)
        {
            var it = _it;
            if (it == null || !it._replaying || key == null || into == null || !it._drawn.TryGetValue(key, out var d)) return false;
            if (!Span(d, it._poseT, out int i0, out int i1, out float f) || d.v[i0] == null || d.v[i1] == null) return false;
            var v0 = d.v[i0];
            var v1 = d.v[i1];
            int n = Mathf.Min(into.Length, Mathf.Min(v0.Length, v1.Length));
            for (int i = 0; i < n; i++) into[i] = Vector4.LerpUnclamped(v0[i], v1[i], f);
            return true;
        }

        /// <summary>
        /// Removes logs with no sample at or after the cut. Others keep one sample before the cut,
        /// so Span can still blend at the window start.
        /// </summary>
        void TrimDrawn(float cut)
        {
            foreach (var kv in _drawn)
            {
                var log = kv.Value;
                if (log.ts.Count == 0 || log.ts[log.ts.Count - 1] < cut)
                {
                    _drawnGone.Add(kv.Key);
                    continue;
                }
                int old = 0;
                while (old < log.ts.Count && log.ts[old] < cut) old++;
                if (old > 1)
                {
                    int n = old - 1;
                    log.ts.RemoveRange(0, n);
                    log.ms.RemoveRange(0, n);
                    log.a.RemoveRange(0, n);
                    log.b.RemoveRange(0, n);
                    log.n.RemoveRange(0, n);
                    log.v.RemoveRange(0, n);
                }
            }
            for (int i = 0; i < _drawnGone.Count; i++) _drawn.Remove(_drawnGone[i]);
            _drawnGone.Clear();
        }

        /// <summary>
        /// Empties every gore log, destroying mesh copies and ghosts and handing back lent meshes.
        /// </summary>
        void ClearLogs()
        {
            _drawn.Clear();
            foreach (var log in _meshLogs)
            {
                if (log.startCopy != null) Destroy(log.startCopy);
                foreach (var m in log.ms) if (m != null) Destroy(m);
            }
            _meshLogs.Clear();
            _meshById.Clear();
            _vertLogs.Clear();
            _vertById.Clear();
            _matLogs.Clear();
            _matById.Clear();
            _blockLogs.Clear();
            _blockById.Clear();
            _floatLogs.Clear();
            _floatById.Clear();
            _fadeLogs.Clear();
            _fadeById.Clear();
            foreach (var g in _ghosts)
            {
                if (g.go != null) Destroy(g.go);
                SwingFidelityCar.Unshare(g.lent);
            }
            _ghosts.Clear();
            _woken.Clear();
            _hatching.Clear();
        }

        // Every 64th note drops what fell out of the window.
        void PruneGore()
        {
            // Runs on every 64th note. The cutoff lies 5 s before the window start.
            if (++_goreNotes % 64 != 0) return;
            float old = Time.time - Window - 5f;
            // Laid items that were ghosted age from when they were ghosted, others from when they
            // were laid.
            _laid.RemoveAll(l => (l.ghost != null ? l.end : l.t) < old);
            PruneLogs(old);
            for (int i = _shapes.Count - 1; i >= 0; i--)
            {
                var s = _shapes[i];
                if (s.mf == null || s.ts.Count > 0 && s.ts[s.ts.Count - 1] < old)
                {
                    _shapeById.Remove(s.id);
                    _shapes.RemoveAt(i);
                }
            }
            for (int i = _holes.Count - 1; i >= 0; i--)
            {
                var h = _holes[i];
                if (h.r == null || h.ts.Count > 0 && h.ts[h.ts.Count - 1] < old)
                {
                    _holesById.Remove(h.id);
                    _holes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Saves what each laid renderer had enabled, and each shape's current mesh and vertices,
        /// for RestoreGore.
        /// </summary>
        void SaveGore()
        {
            SaveLogs();
            foreach (var l in _laid)
            {
                l.was = new bool[l.rs.Length];
                for (int i = 0; i < l.rs.Length; i++) l.was[i] = l.rs[i] != null && l.rs[i].enabled;
            }
            foreach (var s in _shapes)
            {
                if (s.mf == null) continue;
                // shown = -2 forces each shape to be written on the first ApplyGore.
                s.mesh0 = s.mf.sharedMesh;
                s.end0 = s.own != null ? s.own.vertices : null;
                s.shown = -2;
            }
        }

        /// <summary>
        /// Shows gore as it stood at t. Laid items appear from their time until ghosted, shapes
        /// show their vertices in force, and wounds show their latest snapshot. Logs, flesh, skin
        /// and car gore are then set to t as well.
        /// </summary>
        void ApplyGore(float t)
        {
            foreach (var l in _laid)
            {
                if (l.was == null) continue;
                // Laid renderers show only inside their span, and only if they were enabled when
                // the replay began.
                bool on = t >= l.t && t < l.end;
                if (l.ghost != null && l.ghost.activeSelf != on) l.ghost.SetActive(on);
                // _Grow runs from the laid time over grow seconds, passed through the glass
                // cracks' growth curve.
                if (on && l.grow > 0f) SetGrow(l, SwingGlassCracks.Growth((t - l.t) / l.grow));
                for (int i = 0; i < l.rs.Length; i++)
                    if (l.rs[i] != null) l.rs[i].enabled = on && l.was[i];
            }
            foreach (var s in _shapes)
            {
                if (s.mf == null || s.own == null) continue;
                int at = -1;
                // Linear scan for the last vertex entry at or before t.
                for (int i = 0; i < s.ts.Count && s.ts[i] <= t; i++) at = i;
                if (at == s.shown) continue;
                s.shown = at;
                // Before the first recorded hit, the mesh from before the hit goes back on when
                // known; otherwise the start vertices are written into the tracked mesh.
                if (at < 0 && s.before != null) s.mf.sharedMesh = s.before;
                else
                {
                    s.mf.sharedMesh = s.own;
                    s.own.vertices = at < 0 ? s.start : s.vs[at];
                    s.own.RecalculateNormals();
                    s.own.RecalculateBounds();
                }
            }
            SwingFleshDummy.PushEvery();
            SwingSkinOff.PushEvery();
            foreach (var h in _holes)
            {
                if (h.r == null) continue;
                var w = h.start;
                var born = h.bstart;
                // A wound snapshot in force at t replaces the start wounds and birth times.
                for (int i = 0; i < h.ts.Count && h.ts[i] <= t; i++)
                {
                    w = h.vs[i];
                    born = h.bs[i];
                }
                WriteHoles(h, w, born, t);
            }
            ApplyLogs(t);
            SwingCarGore.TracksAt(t);
        }

        /// <summary>
        /// Puts laid renderers, shapes, wounds and logs back to their live state, hides laid
        /// ghosts, and sets grow to full.
        /// </summary>
        void RestoreGore()
        {
            foreach (var l in _laid)
            {
                if (l.was == null) continue;
                for (int i = 0; i < l.rs.Length; i++)
                    if (l.rs[i] != null) l.rs[i].enabled = l.was[i];
                if (l.ghost != null) l.ghost.SetActive(false);
                if (l.grow > 0f) SetGrow(l, 1f);
                l.was = null;
            }
            foreach (var s in _shapes)
            {
                if (s.mf == null) continue;
                if (s.mesh0 != null) s.mf.sharedMesh = s.mesh0;
                if (s.own != null && s.end0 != null)
                {
                    s.own.vertices = s.end0;
                    s.own.RecalculateNormals();
                    s.own.RecalculateBounds();
                }
                s.shown = -2;
            }
            foreach (var h in _holes)
            {
                // Wounds are rewritten from the live lists, with openness at the current time.
                if (h.r != null && h.live != null) WriteHoles(h, h.live, h.liveBorn, Time.time);
            }
            RestoreLogs();
            SwingCarGore.TracksLive();
        }

        /// <summary>
        /// Forgets everything taped and resets the finder, lanes, rings, lines and times. Playback
        /// lines are destroyed; the next report is due 30 s later.
        /// </summary>
        void Clear()
        {
            _laid.Clear();
            _shapes.Clear();
            _shapeById.Clear();
            _holes.Clear();
            _holesById.Clear();
            ClearLogs();
            _units.Clear();
            _byId.Clear();
            _unitIds.Clear();
            _cameras.Clear();
            _containerIds.Clear();
            _shots.Clear();
            _hot.Clear();
            _cold.Clear();
            _player = null;
            _finder = null;
            _passAt = 0f;
            _trimNext = 0;
            // Every kind must be searched again in the next pass.
            foreach (var kind in _kinds)
            {
                kind.found = Kind.None;
                kind.at = float.MinValue;
            }
            _psf.Clear();
            _cpTail = 0;
            _cpLen = 0;
            _pss.Clear();
            _psById.Clear();
            _psDue = false;
            _psFirst = 0;
            foreach (var ln in _lns) if (ln.pool != null) Destroy(ln.pool.gameObject);
            _lns.Clear();
            _lnById.Clear();
            _notOurs.Clear();
            _firstT = float.MaxValue;
            _lastT = -1f;
            _prevNow = -1f;
            _reportAt = Time.time + 30f;
        }

        // ─── Playing it back ───────────────────────────────────────────

        public static bool Begin()
        {
            // Refuses with no instance, during a replay, or with under 2 s of tape.
            if (_it == null || _it._replaying || !Ready) return false;
            _it.BeginReplay();
            return true;
        }

        public static void Pose(float t)
        {
            // Clamped into the kept span; LateUpdate applies it on its next run.
            if (_it != null) _it._poseT = Mathf.Clamp(t, From, To);
        }

        public static void End()
        {
            if (_it != null && _it._replaying) _it.EndReplay();
        }

        /// <summary>
        /// Camera and followed point at time t. It finds the last shot at or before t (the first,
        /// if t is earlier) and interpolates toward the next. Velocity is a central difference over
        /// the shots on either side. Example: shots at 0, 1, 2 and 3 with t 1.5 give (s3 - s0) / 3.
        /// </summary>
        public static bool ShotAt(float t, out Vector3 camPos, out Quaternion camRot, out float fov, out Vector3 him, out Vector3 hisVel)
        {
            camPos = him = hisVel = Vector3.zero;
            camRot = Quaternion.identity;
            fov = 60f;
            if (_it == null || _it._shots.Count == 0) return false;
            var shots = _it._shots;
            int lo = 0, hi = shots.Count - 1;
            // Before the first shot the search is pinned to it.
            if (t <= shots[0].t) hi = 0;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) >> 1;
                if (shots[mid].t <= t) lo = mid;
                else hi = mid - 1;
            }
            var a = shots[lo];
            var b = shots[Mathf.Min(lo + 1, shots.Count - 1)];
            float f = b.t > a.t ? Mathf.Clamp01((t - a.t) / (b.t - a.t)) : 0f;
            camPos = Vector3.Lerp(a.p, b.p, f);
            camRot = Nlerp(a.q, b.q, f);
            fov = Mathf.Lerp(a.fov, b.fov, f);
            him = Vector3.Lerp(a.s, b.s, f);
            var before = shots[Mathf.Max(0, lo - 1)];
            var after = shots[Mathf.Min(shots.Count - 1, lo + 2)];
            hisVel = after.t > before.t ? (after.s - before.s) / (after.t - before.t) : Vector3.zero;
            return true;
        }

        public static void ShowHead(bool on)
        {
            // Only during a replay, and only when the state changes.
            if (_it == null || !_it._replaying || _it._headShown == on) return;
            _it._headShown = on;
            foreach (var r in _it._shadowed)
                if (r != null) r.shadowCastingMode = on ? ShadowCastingMode.On : ShadowCastingMode.ShadowsOnly;
        }

        void BeginReplay()
        {
            // Takes one more frame, so the tape reaches now. If this frame was already recorded,
            // it instead runs a full find and refreshes every live unit.
            if (Taping && Motor != null && Time.time > _prevNow)
            {
                _prevNow = Time.time;
                Record(Time.time, long.MaxValue);
            }
            else if (Taping && Motor != null)
            {
                FindAll(_lastT, _motor.transform.position);
                for (int i = 0; i < _units.Count; i++)
                    if (!_units[i].gone && _units[i].root != null) Refresh(_units[i], _lastT);
            }
            // Ghosts made this frame move to the grave before poses are saved.
            Hatch();
            foreach (var u in _units)
            {
                u.depth = 0;
                if (u.root != null)
                    for (var p = u.root.parent; p != null; p = p.parent) u.depth++;
            }
            // Parents come first, so when Apply sets world poses a parent moves before its
            // children are placed.
            _units.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var u in _units)
            {
                foreach (var tr in u.tracks)
                {
                    tr.saved = tr.t != null;
                    if (!tr.saved) continue;
                    tr.t.GetLocalPositionAndRotation(out tr.lp0, out tr.lq0);
                    tr.ls0 = tr.t.localScale;
                    if (tr.r != null) tr.re0 = tr.r.enabled;
                    // Saved local pose, scale, renderer state and whether the object was inactive,
                    // for EndReplay. Inactive objects are switched on by Apply only while posed.
                    tr.off0 = !tr.t.gameObject.activeSelf;
                    tr.lit = false;
                }
            }
            _shadowed.Clear();
            if (_rig != null)
            {
                foreach (var r in _rig.GetComponentsInChildren<Renderer>(true))
                {
                    // Rig renderers drawn only for shadows become fully drawn for the replay.
                    if (r.shadowCastingMode == ShadowCastingMode.ShadowsOnly)
                    {
                        _shadowed.Add(r);
                        r.shadowCastingMode = ShadowCastingMode.On;
                    }
                }
            }
            _headShown = true;
            _hiddenLive.Clear();
            _hiddenWas.Clear();
            // Live particles, lines and trails are hidden, because playback draws the recorded
            // ones. The pool and other excluded objects stay as they are.
            foreach (var ps in FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None))
                if (Ours(ps.transform) && ps.TryGetComponent<ParticleSystemRenderer>(out var pr)) Hide(pr);
            foreach (var lr in FindObjectsByType<LineRenderer>(FindObjectsSortMode.None))
                if (Ours(lr.transform)) Hide(lr);
            foreach (var tr in FindObjectsByType<TrailRenderer>(FindObjectsSortMode.None))
                if (Ours(tr.transform)) Hide(tr);
            SaveGore();
            _replaying = true;
            // Playback starts at the newest frame.
            _poseT = _lastT;
            // Logs what the tape is missing, for diagnosis.
            Census();
            Debug.Log($"[SWING] tape · replay of {_lastT - StartT:0.0} s: {_units.Count} things, {_byId.Count} parts, {_psf.Count} particle frames, {_lns.Count} lines");
        }

        void Hide(Renderer r)
        {
            // Each renderer is hidden once, so its first saved state is the one restored.
            if (r == null || _hiddenLive.Contains(r)) return;
            _hiddenLive.Add(r);
            _hiddenWas.Add(r.enabled);
            r.enabled = false;
        }

        void EndReplay()
        {
            // Restores each saved track. Objects switched on are switched off, poses are put back
            // (scale only if it was changed), and renderers get their saved state. hasChanged is
            // then cleared, so the restore does not read as movement on the next record.
            for (int i = 0; i < _units.Count; i++)
            {
                var u = _units[i];
                for (int k = 0; k < u.tracks.Count; k++)
                {
                    var tr = u.tracks[k];
                    if (!tr.saved || tr.t == null) continue;
                    if (tr.lit)
                    {
                        tr.t.gameObject.SetActive(false);
                        tr.lit = false;
                    }
                    if (!tr.skip)
                    {
                        tr.t.SetLocalPositionAndRotation(tr.lp0, tr.lq0);
                        if (tr.scaled) tr.t.localScale = tr.ls0;
                    }
                    if (tr.r != null) tr.r.enabled = tr.re0;
                    // saved false keeps a second EndReplay, or a later Apply, from touching this
                    // track.
                    tr.t.hasChanged = false;
                    tr.saved = false;
                }
            }
            for (int i = 0; i < _hiddenLive.Count; i++)
                if (_hiddenLive[i] != null) _hiddenLive[i].enabled = _hiddenWas[i];
            _hiddenLive.Clear();
            _hiddenWas.Clear();
            foreach (var r in _shadowed)
                if (r != null) r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            _shadowed.Clear();
            // Pools are emptied and switched off, ready for the next replay.
            foreach (var look in _looks)
            {
                if (look.pool == null) continue;
                look.count = 0;
                look.pool.Clear();
                look.pool.gameObject.SetActive(false);
            }
            foreach (var ln in _lns)
                if (ln.pool != null) ln.pool.enabled = false;
            RestoreGore();
            _replaying = false;
            // Marks this frame as recorded, so the restored scene is not sampled within the same
            // frame.
            _prevNow = Time.time;
            Debug.Log("[SWING] tape · replay over, everything back where it was");
        }

        void Apply(float t)
        {
            // Invalidates every Eval result from the last frame.
            _stamp++;
            for (int i = 0; i < _units.Count; i++)
            {
                var u = _units[i];
                // With LeaveHim set, the player's unit keeps its live pose.
                if (LeaveHim && u == _player) continue;
                for (int k = 0; k < u.tracks.Count; k++)
                {
                    var tr = u.tracks[k];
                    if (tr.t == null || !tr.saved) continue;
                    bool ok = Eval(tr, t);
                    // Objects inactive at Begin are switched on only while they have a pose and,
                    // if they render, are marked visible.
                    if (tr.off0)
                    {
                        bool lit = ok && (tr.r == null || tr.vis);
                        if (lit != tr.lit)
                        {
                            tr.t.gameObject.SetActive(lit);
                            tr.lit = lit;
                        }
                    }
                    if (tr.skip) continue;
                    // With no pose at t, only the renderer is hidden; the transform stays where it
                    // was.
                    if (!ok)
                    {
                        if (tr.r != null) tr.r.enabled = false;
                    }
                    else
                    {
                        tr.t.SetPositionAndRotation(tr.wp, tr.wq);
                        if (tr.scaled) tr.t.localScale = tr.ls;
                        if (tr.r != null) tr.r.enabled = tr.vis;
                    }
                }
            }
            // Live effects the game turned back on are hidden again every frame.
            for (int i = 0; i < _hiddenLive.Count; i++)
                if (_hiddenLive[i] != null && _hiddenLive[i].enabled) _hiddenLive[i].enabled = false;
            // Particles, lines and gore follow the transforms.
            ApplyPs(t);
            ApplyLines(t);
            ApplyGore(t);
        }

        /// <summary>
        /// World pose of a track at t, stored in wp, wq, ws, ls and vis; returns false when there
        /// is none. Results are memoised per Apply, so a parent shared by many children is computed
        /// once.
        /// </summary>
        bool Eval(Track tr, float t)
        {
            if (tr.stamp == _stamp) return tr.ok;
            tr.stamp = _stamp;
            tr.ok = false;
            // No pose before the first key.
            if (tr.n == 0 || tr.K(0).t > t) return false;
            int lo = 0, hi = tr.n - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) >> 1;
                if (tr.K(mid).t <= t) lo = mid;
                else hi = mid - 1;
            }
            var k = tr.K(lo);
            // An Out key means absent from that time until the next real key.
            if ((k.f & FOut) != 0) return false;
            Vector3 p = k.p;
            Vector3 s = S(in k);
            Quaternion q = Q(in k);
            if (lo + 1 < tr.n)
            {
                var next = tr.K(lo + 1);
                // Interpolation is allowed over up to 10 m plus 80 m per second of gap; farther is
                // treated as a jump and holds the earlier key. Example: a 0.1 s gap allows 18 m.
                float reach = 10f + 80f * (next.t - k.t);
                bool jump = (next.p - k.p).sqrMagnitude > reach * reach;
                // No blending into an Out key or across a change of space.
                if ((next.f & FOut) == 0 && (next.f & FWorld) == (k.f & FWorld) && next.t > k.t && !jump)
                {
                    float u = Mathf.Clamp01((t - k.t) / (next.t - k.t));
                    p = Vector3.LerpUnclamped(k.p, next.p, u);
                    q = Nlerp(q, Q(in next), u);
                    if (tr.scaled) s = Vector3.LerpUnclamped(s, S(in next), u);
                }
            }
            tr.ls = s;
            // World keys are used directly. Local keys are composed with the parent's pose at the
            // same time, and a parent with no pose leaves the child without one.
            if ((k.f & FWorld) != 0)
            {
                tr.wp = p;
                tr.wq = q;
                tr.ws = s;
            }
            else
            {
                var parent = tr.parent;
                if (parent == null || !Eval(parent, t)) return false;
                tr.wp = parent.wp + parent.wq * Vector3.Scale(parent.ws, p);
                tr.wq = parent.wq * q;
                tr.ws = Vector3.Scale(parent.ws, s);
            }
            // Visibility comes from the earlier key.
            tr.vis = (k.f & FVis) != 0;
            tr.ok = true;
            return true;
        }

        static Quaternion Nlerp(Quaternion a, Quaternion b, float u)
        {
            // Flips b into a's hemisphere, so the blend takes the shorter arc.
            if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f)
            {
                b.x = -b.x;
                b.y = -b.y;
                b.z = -b.z;
                b.w = -b.w;
            }
            // Blends linearly and renormalises; a near-zero result returns a.
            var c = new Quaternion(a.x + (b.x - a.x) * u, a.y + (b.y - a.y) * u, a.z + (b.z - a.z) * u, a.w + (b.w - a.w) * u);
            float len = Mathf.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + c.w * c.w);
            if (len < 1e-6f) return a;
            len = 1f / len;
            return new Quaternion(c.x * len, c.y * len, c.z * len, c.w * len);
        }

        void ApplyPs(float t)
        {
            // Rebuilds each profile's particle list from scratch every frame.
            for (int i = 0; i < _looks.Count; i++) _looks[i].count = 0;
            // Binary search for the last particle frame at or before t.
            int hi = _psf.Count - 1, lo = 0, last = -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) >> 1;
                if (_psf[mid].t <= t)
                {
                    last = mid;
                    lo = mid + 1;
                }
                else hi = mid - 1;
            }
            _psShown++;
            if (last >= 0)
            {
                // Walks back over frames up to 0.25 s old. Each system contributes only its newest
                // frame, and older frames of the same system are skipped.
                for (int f = last; f >= 0 && t - _psf[f].t < 0.25f; f--)
                {
                    var frame = _psf[f];
                    if (frame.ps.shown == _psShown) continue;
                    frame.ps.shown = _psShown;
                    // Empty frames still mark the system, which hides older particles of a stopped
                    // system.
                    if (frame.count == 0 || frame.ps.profile < 0) continue;
                    var look = _looks[frame.ps.profile];
                    // The profile buffer grows to a power of two as frames are added.
                    if (look.buf.Length < look.count + frame.count)
                        System.Array.Resize(ref look.buf, Mathf.NextPowerOfTwo(look.count + frame.count));
                    float since = t - frame.t;
                    int nextIdx = -1;
                    // Looks ahead up to 0.25 s for the same system's next frame. An empty next
                    // frame means no blending.
                    for (int m = last + 1; m < _psf.Count && _psf[m].t - frame.t < 0.25f; m++)
                    {
                        if (_psf[m].ps == frame.ps && _psf[m].t > frame.t)
                        {
                            if (_psf[m].count > 0) nextIdx = m;
                            break;
                        }
                    }
                    _next.Clear();
                    float blend = 0f;
                    if (nextIdx >= 0)
                    {
                        var nf = _psf[nextIdx];
                        for (int o = 0; o < nf.count; o++)
                        {
                            int slot = (nf.start + o) % _cp.Length;
                            _next[_cp[slot].seed] = slot;
                        }
                        // Blend is the fraction of the way from this frame to the next.
                        blend = Mathf.Clamp01(since / Mathf.Max(1e-5f, nf.t - frame.t));
                    }
                    float gap = nextIdx >= 0 ? _psf[nextIdx].t - frame.t : 0f;
                    for (int q = 0; q < frame.count; q++)
                    {
                        var cp = _cp[(frame.start + q) % _cp.Length];
                        var vel = new Vector3(Mathf.HalfToFloat(cp.vx), Mathf.HalfToFloat(cp.vy), Mathf.HalfToFloat(cp.vz));
                        // By default a particle coasts along its stored velocity.
                        var pos = cp.p + vel * since;
                        var size = new Vector3(Mathf.HalfToFloat(cp.sx), Mathf.HalfToFloat(cp.sy), Mathf.HalfToFloat(cp.sz));
                        var rot = new Vector3(Mathf.HalfToFloat(cp.rx), Mathf.HalfToFloat(cp.ry), Mathf.HalfToFloat(cp.rz));
                        float age = Mathf.HalfToFloat(cp.age);
                        Color32 color = cp.c;
                        // A particle with the same seed in the next frame is blended toward it
                        // instead. Velocity becomes the displacement over the gap, and angles
                        // blend the short way round.
                        if (nextIdx >= 0 && _next.TryGetValue(cp.seed, out int ni))
                        {
                            var nx = _cp[ni];
                            pos = Vector3.Lerp(cp.p, nx.p, blend);
                            vel = (nx.p - cp.p) / Mathf.Max(1e-5f, gap);
                            size = Vector3.Lerp(size, new Vector3(Mathf.HalfToFloat(nx.sx), Mathf.HalfToFloat(nx.sy), Mathf.HalfToFloat(nx.sz)), blend);
                            rot = new Vector3(Mathf.LerpAngle(rot.x, Mathf.HalfToFloat(nx.rx), blend), Mathf.LerpAngle(rot.y, Mathf.HalfToFloat(nx.ry), blend), Mathf.LerpAngle(rot.z, Mathf.HalfToFloat(nx.rz), blend));
                            age = Mathf.Lerp(age, Mathf.HalfToFloat(nx.age), blend);
                            color = Color32.Lerp(color, nx.c, blend);
                        }
                        // Lifetime is fixed at 1000 and remaining life set from the stored age, so
                        // anything driven by age sees the same fraction. Example: age 0.25 gives
                        // remaining 750. A zero seed gets one derived from its index.
                        look.buf[look.count++] = new ParticleSystem.Particle
                        {
                            position = pos, velocity = vel, startSize3D = size, rotation3D = rot, startColor = color,
                            startLifetime = 1000f, remainingLifetime = 1000f * (1f - Mathf.Min(0.999f, age)),
                            randomSeed = cp.seed != 0u ? cp.seed : (uint)(q * 2654435761L),
                        };
                    }
                }
            }
            for (int i = 0; i < _looks.Count; i++)
            {
                var look = _looks[i];
                // Profiles with no particles this frame have their pool cleared and switched off.
                if (look.count == 0)
                {
                    if (look.pool != null && look.pool.gameObject.activeSelf)
                    {
                        look.pool.Clear();
                        look.pool.gameObject.SetActive(false);
                    }
                    continue;
                }
                if (look.pool == null) look.pool = PoolFor(look);
                // A newly shown pool is played then paused, so it draws the particles set on it
                // without simulating them.
                if (!look.pool.gameObject.activeSelf)
                {
                    look.pool.gameObject.SetActive(true);
                    look.pool.Play();
                    look.pool.Pause();
                }
                // Replaces the pool's particles with exactly this frame's list.
                look.pool.SetParticles(look.buf, look.count);
            }
        }

        /// <summary>
        /// Created on first use, under this object.
        /// </summary>
        Transform Pool
        {
            get
            {
                if (_pool == null)
                {
                    _pool = new GameObject("~SwingReplayPool").transform;
                    _pool.SetParent(transform, false);
                }
                return _pool;
            }
        }

        /// <summary>
        /// A world-space, non-emitting particle system that copies a profile's renderer settings.
        /// It starts inactive; ApplyPs activates it and fills it by hand.
        /// </summary>
        ParticleSystem PoolFor(PsLook l)
        {
            var go = new GameObject("TapeParticles");
            go.transform.SetParent(Pool, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stopped and cleared before setup, so it holds no particles of its own.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.playOnAwake = false;
            main.loop = false;
            // Room for large profiles; ApplyPs does not limit how many particles one profile gets.
            main.maxParticles = 100000;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startRotation3D = l.rot3D;
            main.startSize3D = true;
            // No gravity or start speed, so nothing moves the particles between sets.
            main.gravityModifier = 0f;
            main.startSpeed = 0f;
            var emission = ps.emission;
            emission.enabled = false;
            var shape = ps.shape;
            shape.enabled = false;
            var pr = go.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = l.mat;
            pr.trailMaterial = l.trail;
            pr.renderMode = l.mode;
            if (l.mesh != null) pr.mesh = l.mesh;
            pr.velocityScale = l.vScale;
            pr.lengthScale = l.lScale;
            pr.cameraVelocityScale = l.cvScale;
            pr.normalDirection = l.normalDir;
            pr.sortingFudge = l.fudge;
            pr.minParticleSize = l.minSize;
            pr.maxParticleSize = l.maxSize;
            pr.alignment = l.align;
            pr.sortMode = l.sort;
            pr.pivot = l.pivot;
            pr.shadowCastingMode = l.shadows;
            pr.receiveShadows = l.recv;
            if (l.sheet)
            {
                var sheet = ps.textureSheetAnimation;
                sheet.enabled = true;
                sheet.mode = ParticleSystemAnimationMode.Grid;
                sheet.numTilesX = l.tilesX;
                sheet.numTilesY = l.tilesY;
                sheet.animation = l.sheetType;
                // The sheet runs once over life. A curve is kept, and any other mode becomes a
                // linear ramp from 0 to 1.
                sheet.frameOverTime = l.frames.mode == ParticleSystemCurveMode.Curve ? l.frames : new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
                sheet.cycleCount = 1;
            }
            if (l.streams != null && l.streams.Count > 0) pr.SetActiveVertexStreams(l.streams);
            go.SetActive(false);
            return ps;
        }

        /// <summary>
        /// Draws each line as it stood at t, through its own pooled line renderer. Consecutive
        /// frames with the same point count are blended point by point.
        /// </summary>
        void ApplyLines(float t)
        {
            for (int i = 0; i < _lns.Count; i++)
            {
                var ln = _lns[i];
                // With LeaveHim set, lines under the motor are not drawn from the tape.
                if (LeaveHim && ln.r != null && Motor != null && ln.r.transform.IsChildOf(Motor.transform))
                {
                    if (ln.pool != null && ln.pool.enabled) ln.pool.enabled = false;
                    continue;
                }
                var frames = ln.f;
                // Binary search for the last frame at or before t.
                int at = -1, lo = 0, hi = frames.Count - 1;
                while (lo <= hi)
                {
                    int mid = (lo + hi) >> 1;
                    if (frames[mid].t <= t)
                    {
                        at = mid;
                        lo = mid + 1;
                    }
                    else hi = mid - 1;
                }
                // Hidden, or before any frame: the pool copy is switched off.
                if (at < 0 || !frames[at].vis)
                {
                    if (ln.pool != null && ln.pool.enabled) ln.pool.enabled = false;
                    continue;
                }
                // LinePool returns null once the source renderer is gone, and the line is then
                // skipped.
                if (ln.pool == null) ln.pool = LinePool(ln);
                if (ln.pool == null) continue;
                var frame = frames[at];
                int n = frame.pts.Length;
                if (_lbuf.Length < n) _lbuf = new Vector3[Mathf.NextPowerOfTwo(n)];
                // Points are blended only toward a visible next frame with the same count and a
                // later time.
                bool lerp = at + 1 < frames.Count && frames[at + 1].vis && frames[at + 1].pts.Length == n && frames[at + 1].t > frame.t;
                float f = lerp ? Mathf.Clamp01((t - frame.t) / (frames[at + 1].t - frame.t)) : 0f;
                for (int k = 0; k < n; k++) _lbuf[k] = lerp ? Vector3.LerpUnclamped(frame.pts[k], frames[at + 1].pts[k], f) : frame.pts[k];
                ln.pool.positionCount = n;
                ln.pool.SetPositions(_lbuf);
                ln.pool.widthMultiplier = frame.w;
                ln.pool.startColor = frame.c0;
                ln.pool.endColor = frame.c1;
                ln.pool.enabled = true;
            }
        }

        /// <summary>
        /// A world-space line copying the source's materials, shadows, width curve, gradient,
        /// alignment, texture mode and caps, from either a line or a trail. It starts disabled.
        /// </summary>
        LineRenderer LinePool(Ln ln)
        {
            if (ln.r == null) return null;
            var go = new GameObject("TapeLine");
            go.transform.SetParent(Pool, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.sharedMaterials = ln.r.sharedMaterials;
            lr.shadowCastingMode = ln.r.shadowCastingMode;
            lr.receiveShadows = ln.r.receiveShadows;
            if (ln.lr != null)
            {
                lr.widthCurve = ln.lr.widthCurve;
                lr.colorGradient = ln.lr.colorGradient;
                lr.alignment = ln.lr.alignment;
                lr.textureMode = ln.lr.textureMode;
                lr.numCapVertices = ln.lr.numCapVertices;
                lr.numCornerVertices = ln.lr.numCornerVertices;
                lr.loop = ln.lr.loop;
            }
            else
            {
                lr.widthCurve = ln.tr.widthCurve;
                lr.colorGradient = ln.tr.colorGradient;
                lr.alignment = ln.tr.alignment;
                lr.textureMode = ln.tr.textureMode;
                lr.numCapVertices = ln.tr.numCapVertices;
                lr.numCornerVertices = ln.tr.numCornerVertices;
            }
            lr.enabled = false;
            return lr;
        }

        /// <summary>
        /// Draws a blinking REC counter, only on Repaint and only while taping outside a replay,
        /// director mode, path recording or a hidden HUD.
        /// </summary>
        void OnGUI()
        {
            if (!Taping || _replaying || SwingDirector.On || SwingPathRecorder.Recording || SwingHomeScreen.HudSuppressed
                || Event.current.type != EventType.Repaint) return;
            // Example: a take of 75.4 s shows 1:15.
            int sec = Mathf.FloorToInt(TakeLength);
            // Unscaled time keeps the blink steady in slow motion: on for 0.6 s of each second.
            bool blink = (Time.unscaledTime % 1f) < 0.6f;
            var box = new Rect(Screen.width - 210f, 88f, 202f, 26f);
            SwingUI.Fill(box, new Color(0, 0, 0, 0.55f));
            if (blink) SwingUI.Fill(new Rect(box.x + 10, box.y + 8f, 10, 10), new Color(1f, 0.16f, 0.12f));
            SwingUI.Text(new Rect(box.x + 28f, box.y, box.width - 36f, box.height),
                $"REC  {sec / 60}:{sec % 60:00}", 14, new Color(1f, 0.3f, 0.26f), TextAnchor.MiddleLeft, false);
        }

        // ─── What the tape is made of ──────────────────────────────────

        sealed class Track
        {
            /// <summary>
            /// One recorded transform. Its keys live in a ring: k0 is the oldest and n the count,
            /// so K(i) is the i-th oldest and Last the newest.
            /// </summary>
            public Transform t;
            public int id;
            public Renderer r;
            public Track parent;
            public Transform parentT;
            /// <summary>
            /// world: keys in world space. skip: never written back. scaled: scale is written on
            /// playback. off0: inactive at Begin. lit: switched on by playback.
            /// </summary>
            public bool world, skip, scaled, off0, lit;
            public Unit unit;
            /// <summary>
            /// Moved onto a ghost copy; no longer sampled or woken.
            /// </summary>
            public bool buried;
            /// <summary>
            /// Starts at four keys and doubles when full.
            /// </summary>
            public Key[] k = new Key[4];
            public int k0, n;
            /// <summary>
            /// True once an Out key is the newest, until a real key follows.
            /// </summary>
            public bool outNow;
            /// <summary>
            /// Last time the pose was seen or confirmed, used to stamp hold keys.
            /// </summary>
            public float lastSample = -1f;
            public int stamp;
            public bool ok, vis;
            /// <summary>
            /// The playback results of Eval: world pose, local scale, and the stamp they belong to.
            /// </summary>
            public Vector3 wp, ws, ls;
            public Quaternion wq;
            /// <summary>
            /// Local pose, scale and renderer state saved at Begin.
            /// </summary>
            public Vector3 lp0, ls0;
            public Quaternion lq0;
            public bool re0, saved;

            public Key K(int i)
            {
                return k[(k0 + i) % k.Length];
            }

            public Key Last
            {
                get { return k[(k0 + n - 1) % k.Length]; }
            }

            /// <summary>
            /// Appends a key. When full, it doubles and unrolls the ring so k0 becomes 0. Example:
            /// length 4 with k0 2 becomes [k2, k3, k0, k1] in a length-8 array.
            /// </summary>
            public void Add(Key key)
            {
                if (n == k.Length)
                {
                    var grown = new Key[k.Length * 2];
                    for (int i = 0; i < n; i++) grown[i] = k[(k0 + i) % k.Length];
                    k = grown;
                    k0 = 0;
                }
                k[(k0 + n) % k.Length] = key;
                n++;
            }

            /// <summary>
            /// Forgets the m oldest keys by moving k0; zero or negative does nothing.
            /// </summary>
            public void Drop(int m)
            {
                if (m <= 0) return;
                k0 = (k0 + m) % k.Length;
                n -= m;
            }
        }

        sealed class Unit
        {
            /// <summary>
            /// One tracked object: a root and every transform under it, scheduled as a whole.
            /// </summary>
            public Transform root;
            public int id;
            /// <summary>
            /// next: when it is due on a lane. refresh: next rediscovery of children. lastChange:
            /// for dormancy. farSince: when it went out of range.
            /// </summary>
            public float next, refresh, lastChange, farSince;
            /// <summary>
            /// far: out of range and closed with Out keys. dormant: unchanged for 2 s. near:
            /// belongs on the hot lane. dropped: removed from _units.
            /// </summary>
            public bool player, gone, far, dormant, near, dropped;
            public int visTick;
            /// <summary>
            /// Wake state: hot until this time, when it woke, its last hot look, and its next
            /// refresh.
            /// </summary>
            public float hotUntil, wokeAt, wakeLook, wakeRefresh;
            /// <summary>
            /// The first rendered transform, used for distance.
            /// </summary>
            public Transform anchor;
            public int depth;
            public readonly List<Track> tracks = new List<Track>(8);
            public float refreshEvery = 1f;
            public float reach = Far;
        }

        // Min-heap of units by when they are next due.
        sealed class Lane
        {
            /// <summary>
            /// Binary heap stored in a list; the root is the earliest due.
            /// </summary>
            readonly List<Unit> _h = new List<Unit>(256);

            public bool Due(float now)
            {
                return _h.Count > 0 && _h[0].next <= now;
            }

            /// <summary>
            /// How overdue the earliest unit is, 0 when none is due.
            /// </summary>
            public float Late(float now)
            {
                return _h.Count > 0 ? Mathf.Max(0f, now - _h[0].next) : 0f;
            }

            public void Clear()
            {
                _h.Clear();
            }

            /// <summary>
            /// Sift-up: parents later than the new unit move down until its place is found.
            /// </summary>
            public void Push(Unit u)
            {
                int i = _h.Count;
                _h.Add(u);
                while (i > 0)
                {
                    int parent = (i - 1) >> 1;
                    if (_h[parent].next <= u.next) break;
                    _h[i] = _h[parent];
                    i = parent;
                }
                _h[i] = u;
            }

            /// <summary>
            /// Removes the earliest unit; the heap must not be empty, and callers check Due first.
            /// </summary>
            public Unit Pop()
            {
                var top = _h[0];
                int last = _h.Count - 1;
                var moved = _h[last];
                _h.RemoveAt(last);
                // A single unit leaves an empty heap.
                if (last == 0) return top;
                int i = 0;
                while (true)
                {
                    int child = 2 * i + 1;
                    if (child >= last) break;
                    // Sift-down: the moved last unit sinks below any earlier child.
                    if (child + 1 < last && _h[child + 1].next < _h[child].next) child++;
                    if (_h[child].next >= moved.next) break;
                    _h[i] = _h[child];
                    i = child;
                }
                _h[i] = moved;
                return top;
            }
        }

        sealed class Ps
        {
            /// <summary>
            /// A registered particle system and its renderer.
            /// </summary>
            public ParticleSystem ps;
            public ParticleSystemRenderer pr;
            public bool had, re0, saved, want, local;
            public Matrix4x4 m;
            /// <summary>
            /// n: particles counted this frame. shown: last ApplyPs pass it was drawn in. id:
            /// instance id.
            /// </summary>
            public int n, shown, id;
            /// <summary>
            /// Index into _looks; -1 means no profile.
            /// </summary>
            public int profile = -1;
        }

        sealed class PsLook
        {
            /// <summary>
            /// A render profile copied onto a pooled particle system; the pool and its per-frame
            /// buffer are shared by every system with this profile.
            /// </summary>
            public Material mat, trail;
            public ParticleSystemRenderMode mode;
            public Mesh mesh;
            public bool rot3D;
            public float vScale, lScale, cvScale, normalDir, fudge, minSize, maxSize;
            public ParticleSystemRenderSpace align;
            public ParticleSystemSortMode sort;
            public Vector3 pivot;
            public ShadowCastingMode shadows;
            public bool recv;
            public bool sheet;
            public int tilesX = 1, tilesY = 1;
            public ParticleSystemAnimationType sheetType;
            public ParticleSystem.MinMaxCurve frames;
            public List<ParticleSystemVertexStream> streams;
            public ParticleSystem pool;
            /// <summary>
            /// Filled each ApplyPs; count is how many entries are in use.
            /// </summary>
            public ParticleSystem.Particle[] buf = new ParticleSystem.Particle[256];
            public int count;
        }

        sealed class Ln
        {
            /// <summary>
            /// A recorded line or trail: exactly one of lr and tr is set, r is whichever is set,
            /// and pool is its playback copy.
            /// </summary>
            public Renderer r;
            public LineRenderer lr;
            public TrailRenderer tr;
            public LineRenderer pool;
            public bool re0, saved;
            public int id;
            /// <summary>
            /// Frames in time order.
            /// </summary>
            public readonly List<LnFrame> f = new List<LnFrame>(16);
        }

        sealed class Kind
        {
            /// <summary>
            /// Shared empty result, so an unsearched kind walks nothing.
            /// </summary>
            public static readonly Object[] None = new Object[0];
            public readonly System.Type type;
            /// <summary>
            /// true: children of each found object become units. false: the object itself does.
            /// </summary>
            public readonly bool children;
            /// <summary>
            /// Name of a child to use as the container, or null for the object itself.
            /// </summary>
            public readonly string fleet;
            public Object[] found = None;
            /// <summary>
            /// When this kind was last searched; MinValue forces a search.
            /// </summary>
            public float at = float.MinValue;

            public Kind(System.Type type, bool children = true, string fleet = null)
            {
                this.type = type;
                this.children = children;
                this.fleet = fleet;
            }
        }

        sealed class Laid
        {
            /// <summary>
            /// t: when laid. grow: seconds of _Grow animation, 0 for none.
            /// </summary>
            public float t, grow;
            public GameObject go, ghost;
            public Renderer[] rs;
            public bool[] was;
            /// <summary>
            /// The time it was ghosted; stays MaxValue until then, so it shows to the tape's end.
            /// </summary>
            public float end = float.MaxValue;
        }

        sealed class Shape
        {
            public int id;
            public MeshFilter mf;
            /// <summary>
            /// before: mesh before the first hit. own: the mesh playback writes into. mesh0: the
            /// mesh assigned at Begin.
            /// </summary>
            public Mesh before, own, mesh0;
            public Vector3[] start, end0;
            /// <summary>
            /// The last vertex entry written, -1 for start, -2 to force a write.
            /// </summary>
            public int shown = -2;
            public readonly List<float> ts = new List<float>();
            public readonly List<Vector3[]> vs = new List<Vector3[]>();
        }

        sealed class Holes
        {
            /// <summary>
            /// Wound state for one renderer: live lists and part, the start snapshot, timed
            /// snapshots, and a reused output buffer.
            /// </summary>
            public int id;
            public Renderer r;
            public Transform part;
            public List<Vector4> live;
            public List<float> liveBorn;
            public SwingAnatomyFrame frame;
            public int cap;
            public Vector4[] start, buf;
            public float[] bstart;
            public bool kept;
            public readonly List<float> ts = new List<float>();
            public readonly List<Vector4[]> vs = new List<Vector4[]>();
            public readonly List<float[]> bs = new List<float[]>();
        }

        sealed class MeshLog
        {
            /// <summary>
            /// Mesh swaps on one filter, with a copy of the starting mesh and copies of each later
            /// one.
            /// </summary>
            public int id;
            public MeshFilter mf;
            public Mesh startRef, startCopy, live0;
            /// <summary>
            /// The start copy if kept, else the original mesh reference.
            /// </summary>
            public Mesh Start
            {
                get { return startCopy != null ? startCopy : startRef; }
            }
            public int shown = -2;
            public readonly List<float> ts = new List<float>();
            public readonly List<Mesh> ms = new List<Mesh>();
        }

        sealed class VertLog
        {
            /// <summary>
            /// Vertex edits of one mesh: start arrays, timed arrays, and the state at Begin (end0
            /// and cend0).
            /// </summary>
            public int id;
            public Mesh mesh;
            public Vector3[] start, end0;
            /// <summary>
            /// cstart is null when colors are not tracked, and then every color entry is null.
            /// </summary>
            public Color32[] cstart, cend0;
            public int shown = -2;
            public readonly List<float> ts = new List<float>();
            public readonly List<Vector3[]> vs = new List<Vector3[]>();
            public readonly List<Color32[]> cs = new List<Color32[]>();
        }

        sealed class MatLog
        {
            /// <summary>
            /// Material arrays of one renderer: the start array, timed arrays, and the array at
            /// Begin.
            /// </summary>
            public int id;
            public Renderer r;
            public Material[] start, live0;
            public int shown = -2;
            public readonly List<float> ts = new List<float>();
            public readonly List<Material[]> ms = new List<Material[]>();
        }

        sealed class BlockLog
        {
            /// <summary>
            /// Property blocks of one renderer: the start copy, timed copies, and the copy at
            /// Begin.
            /// </summary>
            public int id;
            public Renderer r;
            public MaterialPropertyBlock start, live0;
            public readonly List<float> ts = new List<float>();
            public readonly List<MaterialPropertyBlock> bs = new List<MaterialPropertyBlock>();
        }

        sealed class FloatLog
        {
            /// <summary>
            /// Material id and property id combined; see NoteMatFloat.
            /// </summary>
            public long id;
            public Material m;
            public int prop;
            public float start, live0;
            public int shown = -2;
            public readonly List<float> ts = new List<float>();
            public readonly List<float> vs = new List<float>();
        }

        sealed class FadeLog
        {
            /// <summary>
            /// Fade alpha of one corpse over time, with its state at Begin.
            /// </summary>
            public int id;
            public Transform root;
            public bool live0;
            public float alpha0;
            /// <summary>
            /// The last alpha applied; -1 forces the first write.
            /// </summary>
            public float shownA = -1f;
            public readonly List<float> ts = new List<float>();
            public readonly List<float> vs = new List<float>();
        }

        sealed class DrawnLog
        {
            /// <summary>
            /// Output buffers reused by DrawnAt, kept per key.
            /// </summary>
            public Matrix4x4[] outM;
            public float[] outA, outB;
            public readonly List<float> ts = new List<float>();
            public readonly List<Matrix4x4[]> ms = new List<Matrix4x4[]>();
            public readonly List<float[]> a = new List<float[]>();
            public readonly List<float[]> b = new List<float[]>();
            /// <summary>
            /// Count of matrices filled in each sample; 0 for vector samples.
            /// </summary>
            public readonly List<int> n = new List<int>();
            public readonly List<Vector4[]> v = new List<Vector4[]>();
        }

        // One taken particle: position in full, the rest as halves.
        struct CP
        {
            /// <summary>
            /// World-space position, stored in full.
            /// </summary>
            public Vector3 p;
            public ushort vx, vy, vz;
            public ushort sx, sy, sz;
            public ushort rx, ry, rz;
            /// <summary>
            /// Age as a 0..1 fraction of life, as a half.
            /// </summary>
            public ushort age;
            public Color32 c;
            /// <summary>
            /// The particle's own seed, used to pair the same particle across frames.
            /// </summary>
            public uint seed;
        }

        // One taken pose: rotation packed to shorts, scale to halves.
        struct Key
        {
            /// <summary>
            /// Time, position in world or parent space, packed rotation and scale.
            /// </summary>
            public float t;
            public Vector3 p;
            public short qx, qy, qz, qw;
            public ushort sx, sy, sz;
            /// <summary>
            /// Bits of FVis, FWorld and FOut. An Out key carries FOut alone.
            /// </summary>
            public byte f;
        }

        /// <summary>
        /// One stored state of a line; pts is null and vis false when it was hidden.
        /// </summary>
        struct LnFrame
        {
            public float t;
            public Vector3[] pts;
            public float w;
            public Color32 c0, c1;
            public bool vis;
        }

        /// <summary>
        /// One capture of one system.
        /// </summary>
        struct PsFrame
        {
            public float t;
            public Ps ps;
            /// <summary>
            /// First slot in the particle ring and how many follow; 0 marks the system stopping.
            /// </summary>
            public int start, count;
        }

        /// <summary>
        /// One camera sample.
        /// </summary>
        struct Shot
        {
            public float t;
            /// <summary>
            /// p: camera position. s: the followed point on the player.
            /// </summary>
            public Vector3 p, s;
            public Quaternion q;
            public float fov;
        }
    }
}
