using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// In-engine camera cutscenes.  A cutscene is a time-ordered list of
    /// <see cref="Shot"/>s (position + lens tweened between) plus <see cref="Cue"/>s
    /// that fire on their moment while the camera is still moving, and
    /// <see cref="Line"/>s of dialogue drawn over the frame.  One shared camera and
    /// one shared lens handle every set-piece; over the top it draws the black bars
    /// and the dialogue, and hands the player back intact when it ends.
    /// </summary>
    [DefaultExecutionOrder(998)]
    public sealed class SwingCutscene : MonoBehaviour
    {
        /// <summary>Writes a PNG partway through each shot's beat so a storyboard can
        /// be checked in one directory listing.  On in the editor.</summary>
        public static bool Stills = Application.isEditor;

        public static bool HidesHim;

        static SwingCutscene _now;

        /// <summary><c>{ at, len, eye, look, fov }</c> — the camera travels from
        /// <c>eye</c>/<c>look</c> to <c>eyeTo</c>/<c>lookTo</c> across the shot.  With
        /// <c>fovTo</c> set the lens runs across the travel; without it <c>fov</c> holds.
        /// <para/>
        /// <c>rackAt</c> delays the focus rack by that many seconds after the shot
        /// has started, and <c>rackLen</c> is how long the rack takes.</summary>
        public sealed class Shot
        {
            public float at;
            public float len;
            public Vector3 eye;
            /// <summary>
            /// Vector3.zero means "no travel", so a shot cannot travel to the world origin itself.
            /// </summary>
            public Vector3 eyeTo = Vector3.zero;        // = eye: no travel
            public Vector3 look;
            /// <summary>
            /// Vector3.zero means "no pan", so a shot cannot pan onto the world origin.
            /// </summary>
            public Vector3 lookTo = Vector3.zero;       // = look: no pan
            public float fov = 40f;
            public float fovTo = -1f;                   // -1: constant
            public float focus = 4f;
            public float focusTo = -1f;
            public float rackAt;                        // seconds into the shot
            public float rackLen = 0.6f;
            public float aperture = 9f;
            public float moveLen;                       // travel length (<=0: shot.len)
            public float ease = 1f;                     // 0 linear, 1 smooth: travel speed
            public bool easeOut;                        // whole travel: ease-out (decel)
            public float hand = 0.3f;                   // 0 tripod … 1 on foot
            public float handTo = -1f;                  // grip easing across the shot (<0: hold)
            public float handFade = 1f;                 //   …by this many seconds
            public Func<Vector3> focusOn;               // held focus follows this target each frame
            public Func<Vector3> lookOn;                // gaze follows this each frame
            public Func<Vector3> eyeOn;                 // viewpoint follows this each frame
            public bool cold;                           // eases the lens toward its cold look
            public string note;                         // logged, and names the still
        }

        /// <summary>Something that must <i>land</i> during a move rather than have
        /// the camera find it: runs once the cut reaches <c>at</c>, once.</summary>
        public sealed class Cue
        {
            public float at;
            public Action act;
            public bool done;
            public string note;
            public bool sound;   // not run when the cut jumps past it
        }

        /// <summary>Dialogue laid along the cutscene, drawn over the frame: a line
        /// is up from <c>at</c> until a quarter second after <c>len</c> ends.</summary>
        public sealed class Line
        {
            public float at;
            public float len;
            public string who;
            public string text;
            public Color colour = SwingUI.Ink;    // speaker colour for the name
        }

        /// <summary>True while a camera cutscene owns the screen.</summary>
        public static bool Playing => _now != null;

        /// <summary>The shape the cutscene was authored at: wider screens get
        /// pillarboxes, taller ones get letterbox bars.</summary>
        const float FrameAspect = 16f / 9f;

        static Rect FrameRect()
        {
            // Max(1, …) keeps a zero-height window from dividing by zero.
            float a = (float)Screen.width / Mathf.Max(1, Screen.height);
            // The 0.01 margin keeps screens a pixel or two off 16:9 from getting hairline bars.
            if (a > FrameAspect + 0.01f)
            {
                // Wider than 16:9: the frame keeps full height and its width is the fraction 16:9
                // takes of the screen. At 21:9 (a ≈ 2.333) w ≈ 0.762, leaving about 0.119 of black
                // on each side.
                float w = FrameAspect / a;
                return new Rect((1f - w) * 0.5f, 0f, w, 1f);
            }
            if (a < FrameAspect - 0.01f)
            {
                // Taller than 16:9: the frame keeps full width. At 4:3 (a ≈ 1.333) h = 0.75,
                // leaving a bar of 0.125 above and below.
                float h = a / FrameAspect;
                return new Rect(0f, (1f - h) * 0.5f, 1f, h);
            }
            return new Rect(0f, 0f, 1f, 1f);
        }

        readonly List<Shot> _shots = new List<Shot>();
        readonly List<Cue> _cues = new List<Cue>();
        readonly List<Line> _lines = new List<Line>();
        float _fadeIn = 0.45f, _fadeOut = 0.35f;
        Action _end, _skip;
        Func<Vector3> _earAt;
        float _t, _length;
        int _shot = -1;
        Camera _cam;
        SwingCutsceneLens _lens;
        SwingPostFX _post;
        bool _ae0;
        Rect _rect0;
        AudioListener _camEar, _sceneEar;
        SwingInput _input;
        bool _hidHud, _ending;
        float _hold = 0f;              // skip: hold the skip key for a second
        float _holdSeen = -9f;         // when the skip key was last seen down
        bool _armed;
        float _fov0, _near0;
        string _name;
        float _fadeBack = 0f, _fadeFrom;   // what ending leaves on screen

        /// <summary>Set to keep the player from skipping this cut.</summary>
        public bool noSkip;

        /// <summary>
        /// Play a cutscene.  <paramref name="ear"/> is asked each frame where a
        /// listener should sit for the shot.
        /// The camera's own listener is turned off for the duration.
        /// <paramref name="end"/> runs once when the cut finishes on its own;
        /// <paramref name="skip"/> once when the skip key is held — put the scene where
        /// the cut would have left it.
        /// </summary>
        public static SwingCutscene Play(string name, List<Shot> shots, List<Cue> cues,
            List<Line> lines, Func<Vector3> ear, Action end, Action skip = null)
        {
            // Only one cut plays at a time. A new one stops the old one without running its end
            // action.
            if (_now != null) _now.Stop(finished: false);
            var go = new GameObject("~Cutscene " + name);
            var c = go.AddComponent<SwingCutscene>();
            c._name = name;
            c._shots.AddRange(shots);
            c._cues.AddRange(cues);
            if (lines != null) c._lines.AddRange(lines);
            // Shots are sorted by start so LateUpdate can take the last one already begun, and the
            // gap jump can compare neighbours.
            c._shots.Sort((a, b) => a.at.CompareTo(b.at));
            var ordered = new List<Cue>(c._cues);
            // Cues are put in time order so cues due on the same frame run in that order.
            c._cues.Clear(); c._cues.AddRange(System.Linq.Enumerable.OrderBy(ordered, x => x.at));
            // The cut lasts until the latest shot ends. With no shots the length is 0 and the cut
            // stops on its first Update.
            foreach (var s in c._shots) c._length = Mathf.Max(c._length, s.at + s.len);
            c._earAt = ear;
            c._end = end;
            c._skip = skip;
            _now = c;
            c.Begin();
            return c;
        }

        void Begin()
        {
            _cam = Camera.main;
            if (_cam != null)
            {
                _fov0 = _cam.fieldOfView;
                _near0 = _cam.nearClipPlane;
                _lens = _cam.GetComponent<SwingCutsceneLens>();
                if (_lens == null) _lens = _cam.gameObject.AddComponent<SwingCutsceneLens>();
                _lens.enabled = true;
                // The near plane is pulled in to 0.05 at most so close framings do not clip. Stop
                // puts _near0 back.
                _cam.nearClipPlane = Mathf.Min(_near0, 0.05f);
                // Auto-exposure is off for the cut unless Exposed() turns it back on.
                _post = _cam.GetComponent<SwingPostFX>();
                if (_post != null) { _ae0 = _post.autoExposure; _post.autoExposure = false; }
                _rect0 = _cam.rect;
                _cam.rect = FrameRect();
            }
            _camEar = _cam != null ? _cam.GetComponent<AudioListener>() : null;
            // No listener on the camera — fall back to the scene's one.
            if (_camEar == null) _camEar = FindAnyObjectByType<AudioListener>();
            var go = new GameObject("~SceneEar");
            go.transform.SetParent(transform, false);
            if (_earAt != null) go.transform.position = _earAt();
            // The camera's listener is disabled only after the scene ear exists, so the two never
            // listen at once and the sound never has no listener.
            if (_camEar != null) _camEar.enabled = false;
            _sceneEar = go.AddComponent<AudioListener>();
            go.AddComponent<SwingMasterLimiter>();
            SwingSfx.EarChanged(_sceneEar);

            // The chase camera's HUD goes for the cut and comes back the moment it ends.
            if (!SwingHomeScreen.HudSuppressed) { SwingHomeScreen.HideHud(true); _hidHud = true; }

            var pl = FindFirstObjectByType<SwingPlayerMotor>();
            _input = pl != null ? pl.GetComponent<SwingInput>() : null;
            // Called every Update too, so controls stay paused even if something else reopens them
            // mid-cut.
            if (_input != null) _input.SetSettingsOpen(true);

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            Debug.Log($"[SWING] cutscene · {_name}: {_shots.Count} shots, {_cues.Count} cues, {_length:0.0} s");
        }

        void Update()
        {
            // After Stop the object lingers for 0.6 s to draw the fade back. Nothing else may
            // advance in that time.
            if (_ending) return;
            if (_holdLeft > 0f)
            {
                // Unscaled, so the held beat runs out in real time.
                _holdLeft -= Time.unscaledDeltaTime;
                // Once the held beat runs out, ApplyTime hands the clock back to _speed.
                if (_holdLeft <= 0f) { _holdLeft = 0f; ApplyTime(); }
            }
            if (_cam != null) _cam.rect = FrameRect(); // the window can be resized mid-cut
            float dt = Time.deltaTime;
            // Waits at the set moment until the condition is true.
            if (_waitUntil != null && _t + dt >= _waitAt)
            {
                bool go = true;
                try { go = _waitUntil(); } catch (Exception e) { Debug.LogException(e); }
                if (go) _waitUntil = null;
                else dt = Mathf.Max(0f, _waitAt - _t);   // hold the beat; _t lands on it
            }
            _t += dt;

            // In a gap between the end of one shot and the start of the next, the cut
            // jumps to the next shot; cues in between are marked done and run unless
            // they are sound cues.
            for (int i = 0; i + 1 < _shots.Count; i++)
            {
                float end = _shots[i].at + _shots[i].len;
                float next = _shots[i + 1].at;
                // Gaps under 0.02 s are treated as seamless and not jumped. Cues up to and
                // including the next shot's start are settled first, so nothing meant to land in
                // the gap is lost. Sound cues are only marked done, since they would play out of
                // place.
                if (_t >= end && _t < next && next - end > 0.02f)
                {
                    float from = _t;
                    for (int k = 0; k < _cues.Count; k++)
                    {
                        var cc = _cues[k];
                        if (cc.done || cc.at > next) continue;
                        cc.done = true;
                        if (cc.sound) continue;
                        try { cc.act?.Invoke(); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                    _t = next;
                    try { onJump?.Invoke(from, next); }
                    catch (Exception e) { Debug.LogException(e); }
                    Debug.Log($"[SWING] cutscene · cut from {from:0.00} to {next:0.00} s");
                    // Only one gap is jumped per frame.
                    break;
                }
            }

            for (int i = 0; i < _cues.Count; i++)
            {
                var c = _cues[i];
                if (c.done || _t < c.at) continue;
                c.done = true;
                try { c.act?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }

            // Pinned open for the whole cut.
            if (_input != null) _input.SetSettingsOpen(true);
            // The ear eases toward where the cut asks for it.
            if (_sceneEar != null && _earAt != null)
                _sceneEar.transform.position = Vector3.Lerp(
                    _sceneEar.transform.position, _earAt(), 1f - Mathf.Exp(-Time.deltaTime * 6f));
            Skipping();
            // Stop comes last, so cues due on the final frame still fire.
            if (_t >= _length) Stop(finished: true);
        }

        void LateUpdate()
        {
            // Drives the camera after every other driver that writes its transform.
            if (_ending || _cam == null || _shots.Count == 0) return;

            int i = 0;
            // The active shot is the last one that has started. Before the first shot starts, shot
            // 0 holds.
            for (int m = 0; m < _shots.Count; m++) if (_t >= _shots[m].at) i = m;
            var s = _shots[i];
            if (i != _shot)
            {
                _shot = i;
                _still = false;
                Debug.Log($"[SWING] cutscene · shot {i + 1}/{_shots.Count} at {_t:0.00} s{(s.note != null ? " — " + s.note : "")}");
            }
            // Stills: one PNG per shot past the middle of its beat, grouped by cutscene.
            if (Stills && !_still && s.len > 0f && _t - s.at >= s.len * 0.55f)
            {
                _still = true;
                try
                {
                    string stillDir = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "Movies", "SWING", "Stills", _name);
                    System.IO.Directory.CreateDirectory(stillDir);
                    ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(stillDir, $"{i + 1:00} {(s.note ?? "shot").Replace("/", "-").Replace(".", "")}.png"));
                }
                catch (Exception e) { Debug.LogWarning("[SWING] cutscene · no still: " + e.Message); }
            }

            float mv = s.moveLen > 0f ? s.moveLen : s.len;
            // With moveLen shorter than len, the travel finishes early and holds for the rest of
            // the shot. A zero-length move lands at once.
            float f = mv > 0f ? Mathf.Clamp01((_t - s.at) / mv) : 1f;
            // easeOut is a cubic deceleration: at f = 0.5, g = 1 − 0.125 = 0.875. Otherwise ease
            // blends linear with smoothstep; at ease 0.5 and f = 0.25, g = lerp(0.25, 0.156, 0.5)
            // ≈ 0.203.
            float g = s.easeOut ? 1f - (1f - f) * (1f - f) * (1f - f)
                                : Mathf.Lerp(f, f * f * (3f - 2f * f), s.ease);
            var eye = s.eyeOn != null ? s.eyeOn() : Vector3.Lerp(s.eye, s.eyeTo == Vector3.zero ? s.eye : s.eyeTo, g);
            var look = Vector3.Lerp(s.look, s.lookTo == Vector3.zero ? s.look : s.lookTo, g);
            if (s.lookOn != null)
            {
                // Eased toward the target, starting from its value on the shot's first frame.
                var p = s.lookOn();
                // The follow point is reset when the shot changes, so one shot's gaze never drifts
                // in from the last shot's target.
                if (_followShot != i) { _followShot = i; _follow = p; }
                // The blend depends on frame time: 1 − e^(−3.5·dt) gives about 5.7% per frame at
                // 60 fps, and the same smoothing at other rates.
                _follow = Vector3.Lerp(_follow, p, 1f - Mathf.Exp(-Time.deltaTime * 3.5f));
                look = _follow;
            }
            float h = s.handTo >= 0f
                ? Mathf.Lerp(s.hand, s.handTo, Mathf.Clamp01((_t - s.at) / Mathf.Max(0.05f, s.handFade)))
                : s.hand;
            // Time.time is scaled, so the sway freezes with a held beat and slows under Speed.
            float n = Time.time;
            var jitter = new Vector3(Mathf.PerlinNoise(n * 0.31f, 1.7f) - 0.5f,
                                     Mathf.PerlinNoise(n * 0.27f, 4.1f) - 0.5f,
                                     Mathf.PerlinNoise(n * 0.23f, 7.3f) - 0.5f) * (0.035f * h);
            var dir = look - eye;
            // If the eye and the look point coincide, LookRotation would get a zero vector, so
            // forward is used instead.
            if (dir.sqrMagnitude < 1e-6f) dir = Vector3.forward;
            var rot = Quaternion.LookRotation(dir.normalized, Vector3.up)
                      * Quaternion.Euler((Mathf.PerlinNoise(n * 0.41f, 9.2f) - 0.5f) * 0.9f * h,
                                         (Mathf.PerlinNoise(n * 0.37f, 2.6f) - 0.5f) * 1.1f * h,
                                         (Mathf.PerlinNoise(n * 0.29f, 5.4f) - 0.5f) * 0.5f * h);
            _cam.transform.SetPositionAndRotation(eye + jitter, rot);
            // fovTo is set only when it is above 0. The default −1, and 0, leave fov constant.
            _cam.fieldOfView = s.fovTo > 0f ? Mathf.Lerp(s.fov, s.fovTo, g) : s.fov;
            if (_lens != null)
            {
                // Measured distance to the lens's own subject when it has one;
                // otherwise the shot's held focus.
                float focus = s.focus;
                if (s.focusOn != null) focus = Vector3.Distance(eye, s.focusOn());
                if (s.focusTo > 0f)
                {
                    // A rack has a length of its own, starting rackAt into the shot.
                    float r = Mathf.Clamp01((_t - s.at - s.rackAt) / Mathf.Max(0.05f, s.rackLen));
                    // The rack follows smoothstep from rackAt to rackAt + rackLen. Before then
                    // focus stays at the held or measured value.
                    focus = Mathf.Lerp(focus, s.focusTo, r * r * (3f - 2f * r));
                }
                _lens.focus = focus;
                _lens.aperture = s.aperture;
                // cold moves 1 per 0.6 s, so a full change takes 0.6 s however the shots cut.
                _lens.cold = Mathf.MoveTowards(_lens.cold, s.cold ? 1f : 0f, Time.deltaTime / 0.6f);
            }
        }

        void Skipping()
        {
            if (noSkip) { _hold = 0f; return; }
            bool down = false;
            // Keyboard.current and Gamepad.current can be null, so both are guarded.
            var kb = UnityEngine.InputSystem.Keyboard.current;
            var gp = UnityEngine.InputSystem.Gamepad.current;
            if (kb != null)
                if (kb.escapeKey.isPressed || kb.tKey.isPressed || kb.yKey.isPressed || kb.enterKey.isPressed) down = true;
            if (gp != null)
                if (gp.buttonNorth.isPressed || gp.buttonEast.isPressed || gp.startButton.isPressed) down = true;
            // Armed only once nothing is held, so a press carried in from before
            // the cut does not skip it.
            if (!down) _armed = true;
            // Arming happens once the keys are let go: keys held when the cut starts do nothing
            // until they are released.
            if (!_armed) down = false;

            if (down) _holdSeen = Time.unscaledTime;
            // Releasing drains the hold twice as fast as it fills. A tap adds little, and only
            // about one unbroken second of holding skips.
            _hold = down ? _hold + Time.unscaledDeltaTime : Mathf.Max(0f, _hold - Time.unscaledDeltaTime * 2f);
            if (_hold >= 1f)
            {
                Debug.Log($"[SWING] cutscene · {_name} skipped at {_t:0.0} s");
                // Pending cues are marked done; the skip action puts the scene in place.
                for (int i = 0; i < _cues.Count; i++) _cues[i].done = true;
                try { _skip?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                Stop(finished: true);
            }
        }

        bool _still;

        int _followShot = -1;
        Vector3 _follow;

        /// <summary>Called when the cut jumps over a gap between shots, with the
        /// time it jumped from and the time it jumped to.</summary>
        public Action<float, float> onJump;

        /// <summary>Real-time seconds left on a held beat.</summary>
        float _holdLeft;

        /// <summary>Freezes the action for <paramref name="seconds"/> of real time.</summary>
        public void Hold(float seconds)
        {
            // The longer of the pending and the new hold wins. A shorter Hold never cuts an
            // existing one short.
            _holdLeft = Mathf.Max(_holdLeft, seconds);
            ApplyTime();
        }

        /// <summary>Runs the action at <paramref name="scale"/> of its own speed
        /// (0.05 to 1) until the cut ends.</summary>
        public void Speed(float scale)
        {
            _speed = Mathf.Clamp(scale, 0.05f, 1f);
            ApplyTime();
        }

        void ApplyTime()
        {
            // A held beat stops time outright and overrides any Speed setting.
            float s = _holdLeft > 0f ? 0f : _speed;
            if (s >= 0.999f)
            {
                // The override is released only if this cut set it, so another owner's time
                // setting is left alone.
                if (_timeTaken) { SwingSpiderSense.Override = -1f; _timeTaken = false; }
                return;
            }
            SwingSpiderSense.Override = s;
            _timeTaken = true;
        }
        float _speed = 1f, _waitAt = -1f;
        bool _timeTaken;
        Func<bool> _waitUntil;

        /// <summary>Where the cut is on its own clock.</summary>
        public float Now => _t;

        /// <summary>Holds the cut at <paramref name="moment"/> until
        /// <paramref name="go"/> returns true.</summary>
        public SwingCutscene WaitAt(float moment, Func<bool> go)
        {
            _waitAt = moment; _waitUntil = go;
            return this;
        }

        /// <summary>Fade in/out length.</summary>
        public SwingCutscene Fades(float fadeIn, float fadeOut)
        {
            _fadeIn = Mathf.Max(0.01f, fadeIn);
            // The fade-out floor sits below 0.001, so passing 0 turns off both the closing shade
            // and the fade back after Stop.
            _fadeOut = Mathf.Max(0.0001f, fadeOut);
            return this;
        }

        /// <summary>Puts auto-exposure back to what the camera had for this cut.</summary>
        public SwingCutscene Exposed()
        {
            if (_post != null) _post.autoExposure = _ae0;
            return this;
        }
        public void Stop(bool finished)
        {
            // Stop can be reached from Play, a skip, the end of the timeline and OnDestroy.
            // _ending makes it run once.
            if (_ending) return;
            _ending = true;
            if (_cam != null)
            {
                _cam.fieldOfView = _fov0;
                _cam.nearClipPlane = _near0;
                _cam.rect = _rect0;
                if (_lens != null) _lens.enabled = false;
                if (_post != null) _post.autoExposure = _ae0;
            }
            if (_sceneEar != null) Destroy(_sceneEar.gameObject);
            if (_camEar != null) _camEar.enabled = true;
            // Passed _camEar even if it is null, so sound is told the cut's ear is gone.
            SwingSfx.EarChanged(_camEar);
            if (_hidHud) SwingHomeScreen.HideHud(false);
            if (_timeTaken) { SwingSpiderSense.Override = -1f; _timeTaken = false; }
            _holdLeft = 0f; _speed = 1f;
            if (_input != null) _input.SetSettingsOpen(false);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // Cleared only if this cut is current, so a cut stopped by a newer one does not clear
            // the new one.
            if (_now == this) _now = null;
            Debug.Log($"[SWING] cutscene · {_name} over at {_t:0.0} s");
            if (finished)
            {
                try { _end?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            // A finished cut fades back from black; a cut stopped early does not.
            _fadeBack = finished && _fadeOut > 0.001f ? 1f : 0f;
            _fadeFrom = Time.unscaledTime;
            // The 0.6 s delay outlasts the 0.4 s fade back drawn in OnGUI.
            Destroy(gameObject, 0.6f);
        }

        void Awake() => useGUILayout = false;

        void OnGUI()
        {
            // Drawing only on Repaint skips layout and input passes, which this overlay never
            // needs.
            if (Event.current.type != EventType.Repaint) return;
            GUI.depth = -60;
            float w = Screen.width, h = Screen.height, k = SwingUI.K;
            float shade = 0f;

            var fr = FrameRect();
            // The camera rect is measured from the bottom and GUI from the top, so y is flipped.
            var frame = new Rect(fr.x * w, (1f - fr.y - fr.height) * h, fr.width * w, fr.height * h);
            if (!_ending)
            {
                // The rest of the screen is off the frame — black.  Absent on the
                // 16:9 it was authored at, where the frame is the screen.
                if (frame.x > 0.5f)
                {
                    SwingUI.Fill(new Rect(0, 0, frame.x, h), Color.black);
                    SwingUI.Fill(new Rect(frame.xMax, 0, w - frame.xMax, h), Color.black);
                }
                if (frame.y > 0.5f)
                {
                    SwingUI.Fill(new Rect(0, 0, w, frame.y), Color.black);
                    SwingUI.Fill(new Rect(0, frame.yMax, w, h - frame.yMax), Color.black);
                }
            }
            if (!_ending)
            {
                // Black at start fading over _fadeIn, and fading back to black over the last
                // _fadeOut seconds. The larger of the two wins.
                shade = Mathf.Max(1f - Mathf.Clamp01(_t / _fadeIn),
                    _length > 0f && _fadeOut > 0.001f ? Mathf.Clamp01((_t - (_length - _fadeOut)) / _fadeOut) : 0f);
                // Dialogue over the frame with a drop shadow, two lines of it:
                // who is talking, then what they are saying.
                Line dl = null;
                for (int i = 0; i < _lines.Count; i++)
                    if (_t >= _lines[i].at && _t <= _lines[i].at + _lines[i].len + 0.25f) dl = _lines[i];
                if (dl != null)
                {
                    float e = _t - dl.at;
                    // Fades in over 0.12 s and out over 0.2 s, starting 0.05 s after len ends. It
                    // reaches 0 at len + 0.25, where the line leaves the list.
                    float kfade = Mathf.Clamp01(e / 0.12f) * (1f - Mathf.Clamp01((e - dl.len - 0.05f) / 0.2f));
                    float bot = frame.yMax - 150f * k;
                    var sh = new Color(0f, 0f, 0f, 0.75f * kfade);
                    SwingUI.Text(new Rect(2 * k, bot - 24 * k + 2 * k, w, 22 * k), dl.who, 16, sh, TextAnchor.MiddleCenter, bold: true);
                    SwingUI.Text(new Rect(2 * k, bot + 2 * k, w, 40 * k), dl.text, 28, sh, TextAnchor.MiddleCenter);
                    SwingUI.Text(new Rect(0, bot - 24 * k, w, 22 * k), dl.who, 16, new Color(dl.colour.r, dl.colour.g, dl.colour.b, kfade), TextAnchor.MiddleCenter, bold: true);
                    SwingUI.Text(new Rect(0, bot, w, 40 * k), dl.text, 28, new Color(SwingUI.Ink.r, SwingUI.Ink.g, SwingUI.Ink.b, kfade), TextAnchor.MiddleCenter);
                }
                // The skip prompt sits bottom right of the frame, shown while a skip
                // key is held and fading out two seconds after it was let go.
                float idle = Time.unscaledTime - _holdSeen;
                if (idle < 2.5f || _hold > 0f)
                {
                    // Full for two seconds after the last press, then fading out over the next
                    // half second.
                    float a = 1f - Mathf.Clamp01((idle - 2f) / 0.5f);
                    string k2 = SwingPrompt.Key("Y", "ESC");
                    string what = "HOLD " + k2 + " TO SKIP";
                    float pw = SwingUI.Width(what, 16, true) + 40 * k;
                    var pill = new Rect(frame.xMax - pw - 36 * k, frame.yMax - 64 * k, pw, 30 * k);
                    SwingUI.Plate(pill, 0.5f * a);
                    SwingUI.Fill(new Rect(pill.x, pill.yMax - 3 * k, pill.width * Mathf.Clamp01(_hold), 3 * k),
                        new Color(1, 1, 1, 0.9f * a));
                    SwingUI.Text(pill, what, 16, new Color(1, 1, 1, 0.85f * a), TextAnchor.MiddleCenter, bold: true);
                }
            }
            else
            {
                shade = 1f - Mathf.Clamp01((Time.unscaledTime - _fadeFrom) / 0.4f);
                shade *= _fadeBack;
            }
            if (shade > 0.002f) SwingUI.Fill(new Rect(0, 0, w, h), new Color(0, 0, 0, shade));
        }

        void OnDestroy()
        {
            // Covers the object being destroyed from outside, so the camera, ear, HUD and time are
            // still given back.
            if (!_ending) Stop(finished: false);
        }
    }
}
