/*
 * Records the player's movement, rig pose, web lines, camera and a few world values, and writes
 * them as JSON takes under the persistent data folder. One persistent instance advances its own
 * clock in each LateUpdate. It always keeps a rolling buffer of roughly the last minute, and while
 * a take runs it also appends samples to a separate list until the 45 s or 180 s limit or a stop.
 * K starts a take, L stops it, and J saves the last minute and replays it. Timed events from Mark
 * and the kill watcher are written only by takes that end through Stop. After a stop, sample times
 * are kept so WorldTime can map playback time back to game time for that file.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Runs late in the execution order, so LateUpdate samples transforms after components with
    /// lower order values have moved them this frame.
    /// </summary>
    [DefaultExecutionOrder(31000)]
    public sealed class SwingPathRecorder : MonoBehaviour
    {
        private const float PoseRate = 60f;
        /// <summary>
        /// Seconds of history that J saves; the rolling buffer keeps 5 s more than this.
        /// </summary>
        private const float Rolling = 60f;

        /// <summary>
        /// Time limit of a take started with K; ClipLength is the limit for takes started through
        /// StartClip.
        /// </summary>
        private const float Length = 45f;
        private const float ClipLength = 180f;
        /// <summary>
        /// The recorder's own time in seconds, and the source of every sample time; it stops while
        /// the time scale is zero or the director is open.
        /// </summary>
        private float _clock;
        /// <summary>
        /// The single instance; the static members return defaults while it is null.
        /// </summary>
        private static SwingPathRecorder _it;
        private bool _clip;

        private SwingWebSystem _webs;

        private const bool WebBuild = false;

        private SwingProceduralRig _rig;

        /// <summary>
        /// Path of the take whose world times are held in _wT and _wG, or null when none is held.
        /// </summary>
        private string _worldFile;

        private bool _recording;
        /// <summary>
        /// Clock value when the take began; take times are the clock minus this.
        /// </summary>
        private float _t0;
        /// <summary>
        /// Take time of the last kept sample, or -1 before the first.
        /// </summary>
        private float _lastT;
        /// <summary>
        /// Sum of straight-line steps between consecutive take samples.
        /// </summary>
        private float _dist;
        private Vector3 _last;

        /// <summary>
        /// Parallel arrays with the take time and Time.time of each sample of the last stopped
        /// take.
        /// </summary>
        private float[] _wT, _wG;

        private string _message;
        /// <summary>
        /// Seconds the current message stays on screen.
        /// </summary>
        private float _messageT;

        private SwingPlayerMotor _motor;
        private bool _padPrev;
        /// <summary>
        /// True only during Stop's Write call, so events go into real takes but not into J saves.
        /// </summary>
        private bool _writeEvents;
        private SwingTimeOfDay _tod;
        private SwingGunner _gunner;
        private GUIStyle _style;

        public static bool Recording => _it != null && _it._recording;

        public static float Elapsed => Recording ? _it._clock - _it._t0 : 0f;

        public static string LastFile { get; private set; }

        public static float LastSeconds { get; private set; }

        /// <summary>
        /// Starts a take with the longer 180 s limit unless one is already running; nothing happens
        /// before Boot has run.
        /// </summary>
        public static void StartClip()
        {
            if (_it != null && !_it._recording)
                _it.Begin(clip: true);
        }

        public static void StopClip()
        {
            if (_it != null && _it._recording)
                _it.Stop();
        }

        /// <summary>
        /// Returns only the first and last points of a hand's web line, in world space, or null
        /// when the line is missing, off or has fewer than two points.
        /// </summary>
        private static Vector3[] Line(SwingWebSystem.HandState h)
        {
            LineRenderer lr = h?.line;
            if (lr == null || !lr.enabled || lr.positionCount < 2)
                return null;
            Vector3 a = lr.GetPosition(0), b = lr.GetPosition(lr.positionCount - 1);
            if (!lr.useWorldSpace)
            {
                a = lr.transform.TransformPoint(a);
                b = lr.transform.TransformPoint(b);
            }
            return new[] { a, b };
        }

        /// <summary>
        /// Creates one recorder after the first scene load unless a scene already has one;
        /// DontDestroyOnLoad keeps it and its buffers across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot()
        {
            if (FindFirstObjectByType<SwingPathRecorder>() != null)
                return;
            var go = new GameObject("~SwingPathRecorder");
            DontDestroyOnLoad(go);
            _it = go.AddComponent<SwingPathRecorder>();
        }

        private void Awake()
        {
            // A recorder placed in a scene also becomes the instance here; OnDestroy removes the
            // Crash handler.
            _it = this;
            SwingDriver.Crash += OnCrash;
            useGUILayout = false;
        }

        private void OnDestroy() => SwingDriver.Crash -= OnCrash;

        /// <summary>
        /// Adds an event at the current take time and drops repeats of a kind within 0.6 s for
        /// "shot" or 0.25 s otherwise. Spacing counts from the last kept one, so shots at 2.0, 2.4
        /// and 2.7 keep 2.0 and 2.7.
        /// </summary>
        public static void Mark(string kind)
        {
            var p = _it;
            if (p == null || !p._recording || string.IsNullOrEmpty(kind))
                return;
            float t = p._clock - p._t0;
            float span = kind == "shot" ? 0.6f : 0.25f;
            if (p._eventLast.TryGetValue(kind, out float prev) && t - prev < span)
                return;
            p._eventLast[kind] = t;
            p._events.Add((t, kind));
        }

        private void OnCrash(SwingTraffic.Car car, float impact) => Mark("crash");

        /// <summary>
        /// Counts dead shown opponents plus dead bystanders on each recorded frame. The first call
        /// only sets the baseline, and any rise marks a single "kill" however many died. A fall,
        /// such as a corpse being removed, just lowers the baseline.
        /// </summary>
        private void WatchTheDead()
        {
            int dead = 0;
            var opponents = SwingOpponentDirector.Live;
            if (opponents != null && opponents.AnyShown)
                foreach (var o in opponents.Opponents)
                    if (o != null && !o.populationDisabled && !o.corpseRemoved && o.Dead && opponents.Shows(o))
                        dead++;
            var bystanders = SwingBystanders.Instance != null ? SwingBystanders.Instance.Civs : null;
            if (bystanders != null)
                for (int i = 0; i < bystanders.Count; i++)
                    if (bystanders[i] != null && bystanders[i].isDead)
                        dead++;
            if (_deadSeen >= 0 && dead > _deadSeen)
                Mark("kill");
            _deadSeen = dead;
        }

        private void Update()
        {
            bool toggle = false, save = false, replay = false, pad = false;
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null)
            {
                toggle = kb.kKey.wasPressedThisFrame;
                save = kb.lKey.wasPressedThisFrame;
                replay = kb.jKey.wasPressedThisFrame;
            }
            _padPrev = pad;


            // Recorder keys are ignored while the director is open, text is being typed or a
            // network room is joined.
            if (SwingDirector.On)
            {
                save = replay = toggle = false;
            }
            if (SwingHomeScreen.Typing)
            {
                save = replay = toggle = false;
            }
            if (SwingNet.InRoom)
            {
                save = replay = toggle = false;
            }
            // K only starts a take and L only stops one, so K during a take does nothing.
            if (toggle && !_recording)
                Begin(clip: false);
            else if (save && _recording)
                Stop();

            // SaveLast runs before the !_recording test, so J during a take still writes the last
            // minute but does not open it.
            if (replay && !SwingHomeScreen.HudSuppressed && SaveLast() && !_recording)
                SwingDirector.OpenTake(LastFile, fromMenu: false);

            // Counts down in unscaled time, so messages fade even while the game is paused.
            if (_messageT > 0f)
                _messageT -= Time.unscaledDeltaTime;
        }

        private void LateUpdate()
        {
            // Each step is capped at 0.1 s, so a 0.5 s hitch advances the clock by only 0.1 s.
            // Unscaled time keeps slow motion from slowing the clock; the time scale is stored per
            // sample instead.
            if (Time.timeScale > 0f && !SwingDirector.On)
                _clock += Mathf.Min(Time.unscaledDeltaTime, 0.1f);

            // The rolling buffer fills whether or not a take is running, so J has history at any
            // time.
            Roll();
            if (_recording)
            {
                Take(false);
                WatchTheDead();
            }
            // The limit is checked after sampling, and Stop's forced sample then ends the take at
            // or just past the limit.
            if (_recording && (_clock - _t0) >= (_clip ? ClipLength : Length))
                Stop();
        }


        /// <summary>
        /// Caches the motor; Unity's null check triggers a new search once the cached one is
        /// destroyed.
        /// </summary>
        private SwingPlayerMotor Motor =>
            _motor ? _motor : (_motor = FindFirstObjectByType<SwingPlayerMotor>());

        /// <summary>
        /// Rebuilds the bone list when the rig changes. It leaves out the rig root and transforms
        /// with a MeshFilter, and bone order fixes the layout of every pose array.
        /// </summary>
        private void EnsureBody()
        {
            var rig = Motor != null ? Motor.GetComponentInChildren<SwingProceduralRig>() : null;
            if (rig == _rig && (_bones.Count > 0 || rig == null))
                return;
            _rig = rig;
            _webs = Motor != null ? Motor.GetComponent<SwingWebSystem>() : null;
            _bones.Clear();
            _bonePaths.Clear();
            if (_rig != null)
                foreach (var t in _rig.GetComponentsInChildren<Transform>(true))
                    if (t != _rig.transform && t.GetComponent<MeshFilter>() == null)
                    {
                        _bones.Add(t);
                        _bonePaths.Add(PathOf(t, _rig.transform));
                    }
            // Points already in the buffer index the old bone list and would not match the bone
            // names written beside them.
            _rolling.Clear();
        }

        /// <summary>
        /// Adds one point of clock-timed history and trims old points; it skips frames without a
        /// player or while the director or a hidden HUD is up.
        /// </summary>
        private void Roll()
        {
            if (Motor == null || SwingDirector.On || SwingHomeScreen.HudSuppressed)
                return;
            // At most one point per 0.015 s of clock, which is about 66 per second.
            if (_clock - _rollLast < 0.015f)
                return;
            EnsureBody();
            _rollLast = _clock;
            _rolling.Add(Make(_clock));
            // Keeps 65 s: at clock 100, points before 35 are dropped. Times only grow, so removing
            // a prefix is enough.
            float cut = _clock - Rolling - 5f;
            int drop = 0;
            while (drop < _rolling.Count && _rolling[drop].t < cut)
                drop++;
            if (drop > 0)
                _rolling.RemoveRange(0, drop);
        }

        /// <summary>
        /// Writes points from the last 60 s with times rebased to the first kept one. With clock
        /// 100 and a point at 40.01, that point becomes t = 0. Distance is the sum of steps between
        /// kept points.
        /// </summary>
        private bool SaveLast()
        {
            if (_rolling.Count < 2)
            {
                Say("nothing to save yet");
                return false;
            }
            float from = _clock - Rolling;
            var head = new List<Point>(_rolling.Count);
            float shift = -1f, dist = 0f;
            Vector3 prev = default;
            foreach (var p in _rolling)
            {
                if (p.t < from)
                    continue;
                var q = p;
                if (shift < 0f)
                {
                    shift = q.t;
                    prev = q.p;
                }
                q.t -= shift;
                dist += (q.p - prev).magnitude;
                prev = q.p;
                head.Add(q);
            }
            // Events are not written here, because _writeEvents is false outside Stop.
            Write(head, dist, "saved the last " + (head.Count > 0 ? head[head.Count - 1].t : 0f).ToString("0") + " s");
            return true;
        }

        /// <summary>
        /// Builds one sample at time t; the caller has ensured Motor is not null.
        /// </summary>
        private Point Make(float t)
        {
            var m = Motor;
            var pos = m.transform.position;
            float[] pose = null;
            if (_rig != null && _bones.Count > 0)
            {
                // Seven floats per bone, stored as local position x, y, z then rotation x, y, z, w
                // at offset i * 7; a destroyed bone leaves zeros.
                pose = new float[_bones.Count * 7];
                for (int i = 0; i < _bones.Count; i++)
                {
                    var bone = _bones[i];
                    if (bone == null)
                        continue;
                    Vector3 lp = bone.localPosition;
                    Quaternion lr = bone.localRotation;
                    int o = i * 7;
                    pose[o] = lp.x;
                    pose[o + 1] = lp.y;
                    pose[o + 2] = lp.z;
                    pose[o + 3] = lr.x;
                    pose[o + 4] = lr.y;
                    pose[o + 5] = lr.z;
                    pose[o + 6] = lr.w;
                }
            }
            // Without a rig, the rig pose falls back to the motor's position and rotation.
            var s = new Point
            {
                t = t,
                p = pos,
                v = m.Velocity,
                grounded = m.Grounded,
                rp = _rig ? _rig.transform.position : pos,
                rr = _rig ? _rig.transform.rotation : m.transform.rotation,
                pose = pose,
                wl = _webs ? Line(_webs.leftHand) : null,
                wr = _webs ? Line(_webs.rightHand) : null,
            };
            var cam = Camera.main;
            if (cam != null)
            {
                s.cam = true;
                cam.transform.GetPositionAndRotation(out s.cp, out s.cr);
                s.cf = cam.fieldOfView;
            }
            if (_tod == null)
                _tod = FindFirstObjectByType<SwingTimeOfDay>();
            // -1 marks a missing time-of-day object, and Write then omits "d".
            s.tod = _tod != null ? _tod.timeOfDay : -1f;
            s.ts = Time.timeScale;
            // Game time, used by HoldWorld to map take time back to world time.
            s.gt = Time.time;
            // Hidden means every renderer under the rig is off, not just one.
            if (_rig != null)
            {
                // Only renderers on active objects are gathered; an empty list counts as shown.
                _rig.GetComponentsInChildren<Renderer>(false, _drawn);
                bool shown = false;
                for (int i = 0; i < _drawn.Count && !shown; i++)
                    shown = _drawn[i] != null && _drawn[i].enabled;
                s.hid = _drawn.Count > 0 && !shown;
                if (_gunner == null)
                    _gunner = m.GetComponent<SwingGunner>();
                // Guns are recorded only while the body is visible.
                if (_gunner != null && !s.hid)
                    s.gn = _gunner.TakeGuns(_rig.transform);
            }
            return s;
        }

        /// <summary>
        /// Starts a take unless there is no player, clearing samples, events and their spacing
        /// state first.
        /// </summary>
        private void Begin(bool clip)
        {
            if (Motor == null)
            {
                Say("no player to record");
                return;
            }
            _samples.Clear();
            _events.Clear();
            _eventLast.Clear();
            // -1 makes the first WatchTheDead set a baseline instead of marking kills for bodies
            // already down.
            _deadSeen = -1;
            _recording = true;
            _clip = clip;
            EnsureBody();
            _t0 = _clock;
            _lastT = -1f;
            _dist = 0f;
            _last = Motor.transform.position;
            _worldFile = null;
            // Paired with StopTaping in Stop; HoldWorld later keeps world times only if
            // SwingReplay reports Ready.
            SwingReplay.StartTaping();
            // A forced sample at t = 0 makes every take begin at the starting position.
            Take(force: true);
            Say(clip
                ? "recording · stop it in Settings · GAME · record (three minutes at most)"
                : "recording 45 s — L to stop early · J any time saves the last minute and replays it");
            Debug.Log("[SWING] path recorder · recording from " + Fmt(_last));
        }

        private void Take(bool force)
        {
            var m = Motor;
            if (m == null)
                return;
            var pos = m.transform.position;
            float t = _clock - _t0;
            // d is measured from the last kept sample, and _last moves only when a sample is kept.
            // Movement in skipped frames is counted at the next sample.
            float d = (pos - _last).magnitude;
            if (!force && (t - _lastT) < 0.015f)
                return;
            _dist += d;

            _samples.Add(Make(t));

            _last = pos;
            _lastT = t;
        }

        /// <summary>
        /// Stop's order matters: Write sets LastFile, which HoldWorld then reads as the held file.
        /// </summary>
        private void Stop()
        {
            Take(force: true);
            _recording = false;
            _writeEvents = true;
            Write(_samples, _dist, _clip ? "saved · it's in CAMERA" : "saved");
            _writeEvents = false;
            _clip = false;
            SwingReplay.StopTaping();
            HoldWorld();
        }

        /// <summary>
        /// Copies sample and game times of the finished take for WorldTime; without samples or a
        /// ready replay, nothing is held.
        /// </summary>
        private void HoldWorld()
        {
            int n = _samples.Count;
            if (n == 0 || !SwingReplay.Ready)
            {
                _worldFile = null;
                return;
            }
            _wT = new float[n];
            _wG = new float[n];
            for (int i = 0; i < n; i++)
            {
                _wT[i] = _samples[i].t;
                _wG[i] = _samples[i].gt;
            }
            _worldFile = LastFile;
        }

        /// <summary>
        /// Matches on file name only, ignoring case, so the same name in another folder also
        /// matches; the result is false while recording.
        /// </summary>
        public static bool HasWorld(string file)
        {
            var p = _it;
            return p != null && p._worldFile != null && p._wT != null && !p._recording &&
                   !string.IsNullOrEmpty(file) &&
                   string.Equals(Path.GetFileName(file), Path.GetFileName(p._worldFile),
                       System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a take time to game time, clamping to the ends and otherwise interpolating between
        /// neighbours found by binary search. With times 0, 0.5, 1.0 and game times 10, 10.5, 11.5,
        /// t = 0.75 gives lo = 1, hi = 2, f = 0.5 and 11.0.
        /// </summary>
        public static bool WorldTime(string file, float t, out float gameT)
        {
            gameT = 0f;
            if (!HasWorld(file))
                return false;
            float[] at = _it._wT, wg = _it._wG;
            int n = at.Length;
            if (t <= at[0])
            {
                gameT = wg[0];
                return true;
            }
            if (t >= at[n - 1])
            {
                gameT = wg[n - 1];
                return true;
            }
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (at[mid] <= t)
                    lo = mid;
                else
                    hi = mid;
            }
            // Two equal neighbouring times give f = 0 instead of a division by zero.
            float f = at[hi] > at[lo] ? (t - at[lo]) / (at[hi] - at[lo]) : 0f;
            gameT = Mathf.Lerp(wg[lo], wg[hi], f);
            return true;
        }

        public static string Folder => Path.Combine(Application.persistentDataPath, "Recorded");

        // Takes left in the old folder under the game's data move into Folder before the first scene loads; the old folders go once they are empty.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void BringOldTakes()
        {
            string swing = Path.Combine(Application.dataPath, "SWING");
            string missions = Path.Combine(swing, "Missions");
            string from = Path.Combine(missions, "Recorded");
            try
            {
                if (!Directory.Exists(from))
                    return;
                foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                {
                    // Keeps the subpath, so from/Cameras/a.json goes to Folder/Cameras/a.json. A
                    // file whose target exists stays put, which keeps its folder from being
                    // deleted.
                    string to = Path.Combine(Folder, file.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    if (!File.Exists(to))
                        File.Move(file, to);
                }
                // Innermost folder first, so each parent can be empty by the time it is checked;
                // Directory.Delete here only removes empty folders.
                foreach (string dir in new[] { Path.Combine(from, "Cameras"), from, missions, swing })
                    if (Directory.Exists(dir) && Directory.GetFileSystemEntries(dir).Length == 0)
                        Directory.Delete(dir);
            }
            catch (System.Exception e)
            {
                // Any exception ends the remaining moves, and the error is only logged.
                Debug.LogWarning("[SWING] recorder · could not bring the old takes across: " + e.Message);
            }
        }

        /// <summary>
        /// The parameters shadow the fields, so this writes whichever list it is given, while bone
        /// names always come from the current _bonePaths.
        /// </summary>
        private void Write(List<Point> _samples, float _dist, string what)
        {
            string dir = Folder;
            Directory.CreateDirectory(dir);
            // Local time to the second names the file.
            string name = "path_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".json";
            string path = Path.Combine(dir, name);

            var sb = new StringBuilder(_samples.Count * 96);
            sb.Append("{\n  \"recorded\": \"").Append(System.DateTime.Now.ToString("s")).Append("\",\n");
            sb.Append("  \"units\": \"metres, Unity world\",\n");
            sb.Append("  \"guns\": ").Append(1).Append(",\n");
            sb.Append("  \"seconds\": ").Append(F(_samples.Count > 0 ? _samples[_samples.Count - 1].t : 0f)).Append(",\n");
            sb.Append("  \"distance\": ").Append(F(_dist)).Append(",\n");
            // Index of the current weather in SwingWeather.Names, or -1 when it is not listed.
            sb.Append("  \"weather\": ").Append(System.Array.IndexOf(SwingWeather.Names, SwingWeather.Now)).Append(",\n");
            sb.Append("  \"bones\": [");
            for (int i = 0; i < _bonePaths.Count; i++)
                sb.Append(i > 0 ? "," : "").Append('"').Append(_bonePaths[i]).Append('"');
            sb.Append("],\n");
            if (_writeEvents && _events.Count > 0)
            {
                sb.Append("  \"events\": [");
                for (int i = 0; i < _events.Count; i++)
                    sb.Append(i > 0 ? "," : "").Append("{\"t\":").Append(F(_events[i].t)).Append(",\"k\":\"").Append(_events[i].kind).Append("\"}");
                sb.Append("],\n");
            }
            sb.Append("  \"points\": [\n");

            for (int i = 0; i < _samples.Count; i++)
            {
                var s = _samples[i];
                sb.Append("    {\"t\":").Append(F(s.t))
                  .Append(",\"p\":[").Append(F(s.p.x)).Append(',').Append(F(s.p.y)).Append(',').Append(F(s.p.z)).Append(']')
                  .Append(",\"v\":[").Append(F(s.v.x)).Append(',').Append(F(s.v.y)).Append(',').Append(F(s.v.z)).Append(']')
                  .Append(",\"g\":").Append(s.grounded ? "true" : "false")
                  .Append(",\"rp\":[").Append(F(s.rp.x)).Append(',').Append(F(s.rp.y)).Append(',').Append(F(s.rp.z)).Append(']')
                  .Append(",\"rr\":[").Append(F4(s.rr.x)).Append(',').Append(F4(s.rr.y)).Append(',').Append(F4(s.rr.z)).Append(',').Append(F4(s.rr.w)).Append(']');
                // Web lines, camera, time of day, hidden, time scale, guns and pose are each
                // written only when present, so readers must treat them as optional.
                if (s.wl != null)
                    sb.Append(",\"wl\":[").Append(V(s.wl[0])).Append(',').Append(V(s.wl[1])).Append(']');
                if (s.wr != null)
                    sb.Append(",\"wr\":[").Append(V(s.wr[0])).Append(',').Append(V(s.wr[1])).Append(']');
                if (s.cam)
                    sb.Append(",\"cp\":[").Append(V(s.cp)).Append("],\"cr\":[").Append(F4(s.cr.x)).Append(',').Append(F4(s.cr.y)).Append(',').Append(F4(s.cr.z)).Append(',').Append(F4(s.cr.w)).Append("],\"cf\":[").Append(F(s.cf)).Append(']');
                if (s.tod >= 0f)
                    sb.Append(",\"d\":[").Append(F4(s.tod)).Append(']');
                if (s.hid)
                    sb.Append(",\"h\":[1]");
                // Time scale is written only with camera data and when it differs from 1 by more
                // than 0.001.
                if (s.cam && Mathf.Abs(s.ts - 1f) > 0.001f)
                    sb.Append(",\"s\":[").Append(F4(s.ts)).Append(']');
                if (s.gn != null)
                {
                    sb.Append(",\"gn\":[");
                    for (int k = 0; k < s.gn.Length; k++)
                        sb.Append(k > 0 ? "," : "").Append(F4(s.gn[k]));
                    sb.Append(']');
                }
                if (s.pose != null)
                {
                    sb.Append(",\"q\":[");
                    for (int k = 0; k < s.pose.Length; k++)
                        sb.Append(k > 0 ? "," : "").Append(F4(s.pose[k]));
                    sb.Append(']');
                }
                sb.Append('}').Append(i < _samples.Count - 1 ? ",\n" : "\n");
            }
            sb.Append("  ]\n}\n");
            File.WriteAllText(path, sb.ToString());
            // These record the latest file written by either a take or a J save.
            LastFile = path;
            LastSeconds = _samples.Count > 0 ? _samples[_samples.Count - 1].t : 0f;
            Say($"{what} · {_samples.Count} points · {_dist:0} m · {name}");
            Debug.Log($"[SWING] path recorder · saved {_samples.Count} points, {_dist:0} m over {(_samples.Count > 0 ? _samples[_samples.Count - 1].t : 0f):0.0} s to {path}");
        }

        /// <summary>
        /// Shows a message for 4 seconds of unscaled time.
        /// </summary>
        private void Say(string s)
        {
            _message = s;
            _messageT = 4f;
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark for JSON; at most three decimals, so
        /// 1.23456 gives "1.235" and 2 gives "2".
        /// </summary>
        private static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);

        private static string F4(float v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        private static string V(Vector3 v) => F(v.x) + "," + F(v.y) + "," + F(v.z);

        /// <summary>
        /// Builds a slash path from below root down to t, leaving out root itself, such as
        /// "Hips/Spine/Chest".
        /// </summary>
        private static string PathOf(Transform t, Transform root)
        {
            var sb = new StringBuilder(t.name);
            for (var p = t.parent; p != null && p != root; p = p.parent)
                sb.Insert(0, p.name + "/");
            return sb.ToString();
        }

        private static string Fmt(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        /// <summary>
        /// Draws the REC line while recording, or the current message otherwise, each with an
        /// offset shadow.
        /// </summary>
        private void OnGUI()
        {
            if (!_recording && _messageT <= 0f)
                return;
            if (_style == null)
                _style = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperCenter };
            string label;
            if (_recording)
            {
                // The dot shows for 0.6 s of each second.
                bool blink = (Time.unscaledTime % 1f) < 0.6f;
                int secs = Mathf.FloorToInt(_clock - _t0);
                // A clip at 75 s shows "1:15"; a normal take 12.3 s in shows "32.7 s left".
                label = _clip
                    ? (blink ? "● " : "  ") + $"REC  {secs / 60}:{secs % 60:00}"
                    : (blink ? "● " : "  ") + $"REC  {Mathf.Max(0f, Length - (_clock - _t0)):0.0} s left  ·  {_dist:0} m";
                _style.normal.textColor = new Color(1f, 0.25f, 0.25f);
            }
            else
            {
                label = _message;
                _style.normal.textColor = Color.white;
            }
            float drop = SwingHud.TopCentreBottom;
            var rect = new Rect(0f, 18f + drop, Screen.width, 40f);
            // A black copy drawn 2 px down and right, before the coloured text, forms the shadow.
            var shadow = new Rect(rect.x + 2f, rect.y + 2f, rect.width, rect.height);
            var col = _style.normal.textColor;
            _style.normal.textColor = new Color(0f, 0f, 0f, 0.8f);
            GUI.Label(shadow, label, _style);
            _style.normal.textColor = col;
            GUI.Label(rect, label, _style);
            if (_recording && _messageT > 0f)
            {
                // The current message, drawn in a smaller line below the REC count.
                var line = new Rect(0f, 52f + drop, Screen.width, 30f);
                // The font size is set back so the next frame's main line is drawn at 22 again.
                _style.fontSize = 16;
                _style.normal.textColor = Color.white;
                GUI.Label(line, _message, _style);
                _style.fontSize = 22;
            }
        }

        private readonly List<Transform> _bones = new List<Transform>(64);
        private readonly List<string> _bonePaths = new List<string>(64);
        private readonly List<Point> _samples = new List<Point>(4096);

        /// <summary>
        /// Rolling points carry clock time, not take time, until SaveLast rebases them.
        /// </summary>
        private readonly List<Point> _rolling = new List<Point>(4096);
        private float _rollLast = -1f;

        private readonly List<(float t, string kind)> _events = new List<(float, string)>(64);
        private readonly Dictionary<string, float> _eventLast = new Dictionary<string, float>(8);
        private int _deadSeen = -1;

        private readonly List<Renderer> _drawn = new List<Renderer>(64);

        /// <summary>
        /// One sample: player position, velocity and ground state, rig pose, web lines, camera,
        /// time of day, time scale, game time, visibility and guns.
        /// </summary>
        private struct Point
        {
            /// <summary>
            /// Seconds from take start, or clock time in the rolling buffer.
            /// </summary>
            public float t;
            public Vector3 p;
            public Vector3 v;
            public bool grounded;
            public Vector3 rp;
            public Quaternion rr;
            public float[] pose;
            public Vector3[] wl, wr; // two, or none at all
            public bool cam;
            public Vector3 cp;
            public Quaternion cr;
            public float cf;
            public float tod;
            public float ts;
            /// <summary>
            /// Time.time when the sample was made.
            /// </summary>
            public float gt;
            public bool hid;
            /// <summary>
            /// Whatever SwingGunner.TakeGuns returns, written as is under "gn".
            /// </summary>
            public float[] gn;
        }
    }
}
