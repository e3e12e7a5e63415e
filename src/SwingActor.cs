using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>An extra in a scene: a rigged, clothed body the driver walks to marks and settles when
    /// she stops. She looks, nods, raises her hands, aims what she holds and plays recorded takes, and
    /// when she is knocked, struck, shot or run over a ragdoll takes the body over.</summary>
    [DefaultExecutionOrder(40)]
    public sealed class SwingActor : MonoBehaviour
    {
        // <summary>The solver memory for her own pose.</summary>
        readonly SwingRivalAnim.Memory _mem = new SwingRivalAnim.Memory();
        readonly SwingRigRagdoll _rag = new SwingRigRagdoll();

        /// <summary>
        /// City positions times U give the solver's and ragdoll's space; dividing by U comes back.
        /// </summary>
        const float U = 6.76f;

        // <summary>The floor of her step cadence. 1 keeps the stock pace.</summary>
        public float slowestSteps = 1f;

        SwingProceduralRig _rig;
        Renderer[] _renderers;

        /// <summary>On her feet at the root, in city units.</summary>
        public Vector3 Feet { get; private set; }

        /// <summary>World yaw in degrees.</summary>
        public float Yaw => _facing * Mathf.Rad2Deg;

        public bool Down { get; private set; }

        /// <summary>Fires once, the moment she is put down.</summary>
        public Action<SwingActor> onDown;

        public Action<Vector3, Vector3, float> notHisRound;

        // <summary>Set on every put-down: true only when a shot put her down.</summary>
        public bool DownToRound { get; private set; }

        // <summary>Whether the put-down killed her.</summary>
        public bool DownDead { get; private set; }

        public SwingProceduralRig Rig => _rig;

        public SwingRigRagdoll Rag => _rag;

        public Vector3 Head => _rig != null && _rig.BoneHead != null ? _rig.BoneHead.position : Feet + Vector3.up * 1.62f;
        public Vector3 Chest => Feet + Vector3.up * 1.3f;

        /// <summary>True when no mark is left to walk and the feet are no longer moving.</summary>
        public bool Arrived => _marks.Count == 0 && _speed < 0.05f;

        float _facing;
        float _speed;
        float? _faceTo;
        /// <summary>
        /// In radians per second, signed. It keeps its speed between frames, so turns ramp in and
        /// out.
        /// </summary>
        float _turnRate;

        Vector3? _lookPoint;
        Transform _lookT;
        SwingActor _lookActor;
        Func<Vector3> _lookF;
        float _lookW;
        float _lookFrom = -1f;
        float _lookTurnsFeet = 75f;

        float _headYaw, _headPitch, _chestYaw;
        float _headYawV, _headPitchV, _chestYawV;
        float _breath, _seed;
        float _driftAt, _driftYaw, _driftPitch;
        float _nodT = -1f;

        public bool gear;
        public bool keepHeight;

        /// <summary>Create, clothe and place one. <paramref name="twin"/> is a rig that already wears its
        /// wardrobe. Their renderers are theirs already, so we borrow the material arrays instead of
        /// applying the skin; the skin stays the fallback for one whose rig is a different arrangement.</summary>
        public static SwingActor Create(string name, SwingCharacterSkinData look, Vector3 feet, float yawDegrees, SwingActor twin = null)
        {
            var host = new GameObject(name);
            var a = host.AddComponent<SwingActor>();
            a._rig = host.AddComponent<SwingProceduralRig>();
            if (!a._rig.RigBuilt) a._rig.BuildRig();
            // The rig's own update is turned off; this component poses it in LateUpdate.
            a._rig.enabled = false;
            if (twin != null && twin._rig != null)
            {
                var have = twin._rig.GetComponentsInChildren<Renderer>(true);
                var mine = a._rig.GetComponentsInChildren<Renderer>(true);
                // Materials are only borrowed when both rigs have the same renderer count, so they
                // line up index by index. Otherwise the skin is applied.
                if (have.Length == mine.Length)
                    for (int i = 0; i < mine.Length; i++) mine[i].sharedMaterials = have[i].sharedMaterials;
                else if (look != null) SwingCharacterSkin.Apply(a._rig, look);
            }
            else if (look != null) SwingCharacterSkin.Apply(a._rig, look);
            a._renderers = host.GetComponentsInChildren<Renderer>(true);
            a._seed = UnityEngine.Random.value * 10f;
            a._breath = a._seed;
            a.Place(feet, yawDegrees);
            return a;
        }

        /// <summary>Stand her at a spot facing a yaw, dropping any walk or turn she had.</summary>
        public void Place(Vector3 feet, float yawDegrees)
        {
            Feet = feet;
            _facing = yawDegrees * Mathf.Deg2Rad;
            _tracking = false;
            _marks.Clear();
            _speed = 0f;
            _faceTo = null; _turnRate = 0f;
            _moveDir = new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
            _headYaw = _chestYaw = _headPitch = 0f;
            _headYawV = _chestYawV = _headPitchV = 0f;
        }

        /// <summary>Set her walk. <paramref name="endYaw"/> has her finish facing that way when she
        /// stops; <paramref name="pace"/> is her walking speed.</summary>
        public void Walk(IList<Vector3> marks, float pace = 1.3f, float? endYaw = null)
        {
            _tracking = false;
            _marks.Clear(); _paces.Clear();
            for (int i = 0; i < marks.Count; i++) _marks.Add(marks[i]);
            // The pace is floored at 0.2, so a zero pace cannot leave her stalled on a mark.
            _pace = Mathf.Max(0.2f, pace);
            _faceTo = endYaw.HasValue ? endYaw.Value * Mathf.Deg2Rad : (float?)null;
            _turnMax = 2.4f;
        }

        /// <summary>A route with a pace for each leg: <paramref name="paces"/>[i] is the speed for the leg
        /// into <paramref name="marks"/>[i]. A body that sets out already moving passes that speed as
        /// <paramref name="startSpeed"/>, and is turned straight onto the first leg.</summary>
        public void WalkTimed(IList<Vector3> marks, IList<float> paces, float? endYaw = null, float startSpeed = -1f)
        {
            // The first leg's pace doubles as the fallback, so a route shorter than its pace list
            // still walks.
            Walk(marks, paces.Count > 0 ? paces[0] : 1.3f, endYaw);
            for (int i = 0; i < paces.Count; i++) _paces.Add(Mathf.Max(0.2f, paces[i]));
            if (startSpeed >= 0f)
            {
                _speed = startSpeed;
                if (marks.Count > 0)
                {
                    var first = marks[0] - Feet; first.y = 0f;
                    if (first.sqrMagnitude > 1e-4f)
                    {
                        _moveDir = first.normalized;
                        _facing = Mathf.Atan2(first.x, first.z);
                    }
                }
            }
        }

        /// <summary>Track a path keyed to an outside clock rather than walk one of our own.
        /// <paramref name="endYaw"/> squares her up once the last key is passed.
        /// <paramref name="easeIn"/> and <paramref name="easeOut"/> ease her onto the first key and off
        /// the last one instead of starting and stopping at full speed.</summary>
        public void Follow(Func<float> clock, IList<(float t, Vector3 p)> keys, float? endYaw, bool easeIn, bool easeOut)
        {
            _clock = clock;
            _keys.Clear();
            for (int i = 0; i < keys.Count; i++) _keys.Add(keys[i]);
            _keysEaseIn = easeIn;
            _keysEaseOut = easeOut;
            _keysEndYaw = endYaw;
            _marks.Clear(); _paces.Clear();
            _faceTo = null;
            // A single key is not a path, so at least two keys are needed before she tracks.
            _tracking = _keys.Count > 1;
            _trackWas = Feet;
        }

        /// <summary>How many clock seconds either end of a followed path is eased over.</summary>
        const float KeyEase = 0.3f;

        float? _keysEndYaw;

        Vector3 KeyAt(float t)
        {
            // The keys are assumed sorted by time. Gaps are floored at 1e-4 so identical times
            // cannot divide by zero.
            if (t <= _keys[0].t) return _keys[0].p;
            int n = _keys.Count;
            if (t >= _keys[n - 1].t) return _keys[n - 1].p;
            for (int i = 0; i + 1 < n; i++)
                if (t <= _keys[i + 1].t)
                    return Vector3.Lerp(_keys[i].p, _keys[i + 1].p,
                        (t - _keys[i].t) / Mathf.Max(1e-4f, _keys[i + 1].t - _keys[i].t));
            return _keys[n - 1].p;
        }

        /// <summary>Where on the path the body is for each moment of the clock: the keys' own spacing
        /// kept, plus a narrow ease onto the first key and off the last, so she settles into and out
        /// of the path instead of stepping.</summary>
        float Warp(float t)
        {
            float t0 = _keys[0].t, t1 = _keys[_keys.Count - 1].t;
            if (_keysEaseIn && t < t0 + KeyEase)
            {
                if (t <= t0 - KeyEase) return t0;
                float d = (t - t0) + KeyEase;
                // Before the first key the clock is bent into a quadratic: at t0 - KeyEase the
                // rate is 0 and at t0 + KeyEase it is 1, so the body leaves the first key without
                // a jump in speed. With KeyEase 0.3 and t = t0, d = 0.3 and the warped time is t0
                // + 0.09/1.2 = t0 + 0.075.
                return t0 + d * d / (4f * KeyEase);
            }
            if (_keysEaseOut && t > t1 - KeyEase)
            {
                if (t >= t1 + KeyEase) return t1;
                float d = (t - t1) + KeyEase;
                // This mirrors the ease-in. The rate falls from 1 at t1 - KeyEase to 0 at t1 +
                // KeyEase, and the curve ends exactly on t1. At t = t1, d = 0.3 and the result is
                // t1 - 0.3 + 0.3 - 0.075 = t1 - 0.075.
                return (t1 - KeyEase) + d - d * d / (4f * KeyEase);
            }
            return t;
        }

        /// <returns>Whether she is following. When she is, <paramref name="speed"/> is what her own
        /// body has to do to stay on the path, which the solver's locomotion wants handed to it
        /// before Apply chooses the pose.</returns>
        bool Track(float dt, out float speed)
        {
            speed = 0f;
            if (!_tracking || _clock == null) return false;
            float now = _clock();
            // The follow ends only after the eased tail runs out. If it ended at the last key
            // time, the body would be cut off 0.075 seconds short of the last key.
            float end = _keys[_keys.Count - 1].t + (_keysEaseOut ? KeyEase : 0f);
            Vector3 to = KeyAt(Warp(now));
            var d = to - Feet; d.y = 0f;
            // Only x and z follow the keys. Height stays with the feet, so LateUpdate's ground
            // easing keeps control of y.
            float y = Feet.y; Feet = new Vector3(to.x, y, to.z);
            float leg = d.magnitude;
            speed = dt > 1e-5f ? leg / dt : 0f;
            // On a settle frame, speed and heading come from the path itself between the previous
            // and current clock times. The feet were just snapped, so the real distance moved this
            // frame says nothing about the pace.
            if (_settle && dt > 1e-5f)
            {
                // Warp must be sampled at now - dt as well, or the measured run would ignore the
                // ease and overstate speed near either end.
                Vector3 ran = to - KeyAt(Warp(now - dt)); ran.y = 0f;
                speed = ran.magnitude / dt;
                if (speed > 0.12f) { _moveDir = ran.normalized; _facing = Mathf.Atan2(ran.x, ran.z); }
                _speed = Mathf.Min(speed, 4f);
            }
            else if (leg > 1e-4f && speed > 0.12f)
            {
                _moveDir = d / leg;
                float want = Mathf.Atan2(d.x, d.z);
                float turn = Mathf.DeltaAngle(_facing * Mathf.Rad2Deg, want * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                _facing += turn * Mathf.Min(1f, dt * 9f);
            }
            if (now >= end)
            {
                _tracking = false;
                if (_keysEndYaw.HasValue)
                {
                    _faceTo = _keysEndYaw.Value * Mathf.Deg2Rad;
                    if (_settle) { _facing = _faceTo.Value; _turnRate = 0f; }
                }
            }
            return true;
        }

        /// <summary>Square her up at once: a pending turn lands immediately, and the next frame snaps
        /// head and chest to where they mean to be instead of easing there.</summary>
        public void Settle()
        {
            // While tracking, the pending end yaw is left alone. Track applies it when the path
            // ends.
            if (!_tracking && _faceTo.HasValue) { _facing = _faceTo.Value; _turnRate = 0f; }
            _settle = true;
        }

        float _walkPhase;
        // The phase the walk had last frame: Steps asks whether it CROSSED a step line this frame,
        // so the tick fires on the frame a shoe hits the ground whatever the frame rate is.
        float _phaseWas;
        public float Phase
        {
            get => _walkPhase;
            // Setting the phase also resets the last phase, so a jump in phase does not sound as a
            // step.
            set { _walkPhase = value; _phaseWas = value; }
        }

        Vector3 _moveDir = Vector3.forward;

        /// <summary>Turn to face a direction in degrees. The turn happens once she has no marks left.</summary>
        public void TurnTo(float yawDegrees)
        {
            _faceTo = yawDegrees * Mathf.Deg2Rad;
            _turnMax = 2.4f;
        }

        /// <summary>Turn to that same direction at a rate that gets her there in about
        /// <paramref name="seconds"/>.</summary>
        public void TurnTo(float yawDegrees, float seconds)
        {
            _faceTo = yawDegrees * Mathf.Deg2Rad;
            float need = Mathf.Abs(Mathf.DeltaAngle(Yaw, yawDegrees)) * Mathf.Deg2Rad;
            // The rate is the angle over the time, with 35% headroom for the ease-in and ease-out.
            // The time is floored at 0.15 s and the rate clamped to 0.6–9 rad/s. Example: 90° in 1
            // s gives 1.57·1.35 ≈ 2.12.
            _turnMax = Mathf.Clamp(need / Mathf.Max(0.15f, seconds) * 1.35f, 0.6f, 9f);
        }

        /// <summary>Turn to face a point.</summary>
        public void TurnTo(Vector3 point)
        {
            var delta = point - Feet; delta.y = 0f;
            if (delta.sqrMagnitude > 1e-4f) _faceTo = Mathf.Atan2(delta.x, delta.z);
        }

        /// <summary>Look at a point, starting after <paramref name="delay"/>. When the point is more
        /// than <paramref name="feetPast"/> degrees off her heading and she is standing still, her feet
        /// turn toward it too. <see cref="LookAway"/> ends the look.</summary>
        public void LookAt(Vector3 point, float delay = 0f, float feetPast = 75f)
        {
            _lookPoint = point; _lookT = null; _lookActor = null; _lookF = null;
            Look(delay, feetPast);
        }

        public void LookAt(SwingActor who, float delay = 0f, float feetPast = 75f)
        {
            // The target is live, so a moving body is followed wherever its head is.
            _lookActor = who; _lookPoint = null; _lookT = null; _lookF = null;
            Look(delay, feetPast);
        }

        /// <summary>Look at a transform, followed as it moves.</summary>
        public void LookAt(Transform t, float delay = 0f, float feetPast = 75f)
        {
            _lookT = t; _lookPoint = null; _lookActor = null; _lookF = null;
            Look(delay, feetPast);
        }

        /// <summary>Look at a live point, read again every frame.</summary>
        public void LookAt(Func<Vector3> f, float delay = 0f, float feetPast = 75f)
        {
            _lookF = f; _lookT = null; _lookPoint = null; _lookActor = null;
            Look(delay, feetPast);
        }

        void Look(float delay, float feetPast)
        {
            _lookFrom = Time.time + Mathf.Max(0f, delay);
            _lookTurnsFeet = feetPast;
            _lookDropAt = -1f;
        }

        /// <summary>She looks forward again — right away, or once the given time is out.</summary>
        public void LookAway(float delay = 0f)
        {
            if (delay > 0f) { _lookDropAt = Time.time + delay; return; }
            _lookPoint = null; _lookT = null; _lookActor = null; _lookF = null; _lookDropAt = -1f;
        }

        /// <summary>How long the head and chest take to follow a change in where she looks.</summary>
        float _headLag = 0.14f, _chestLag = 0.42f;
        public void LookSpeed(float head, float chest) { _headLag = Mathf.Max(0.04f, head); _chestLag = Mathf.Max(0.08f, chest); }

        /// <summary>A word back: her head drops and lifts once where the look holds.</summary>
        public void Nod() { _nodT = 0f; }

        /// <summary>Show or hide the body. A hidden actor never takes a hit either.</summary>
        public void Show(bool on)
        {
            if (_renderers == null) _renderers = GetComponentsInChildren<Renderer>(true);
            foreach (var r in _renderers) if (r) r.enabled = on;
            // LateUpdate stays live either way while she is down, or her ragdoll stops being solved.
            enabled = on || Down;
            _hidden = !on;
        }

        // ---- a take, played where she stands ---------------------------------------------------
        //
        // The take's root and bone locals are posed on the rig each frame, offset so its root lands
        // where the caller wants it. While a take runs, marks, tracking and turns are dropped.

        SwingTake _take;
        Vector3 _takeOff;
        float _takeT, _takeTo, _takeVy;
        bool _takeHeld;
        Action _takeEnd;

        /// <summary>Start a take where she stands. <paramref name="offset"/> moves the take's own
        /// root; <paramref name="from"/>/<paramref name="to"/> play part of it; <paramref name="end"/>
        /// fires once when it is out. A bone the rig does not have is simply skipped.</summary>
        public void PlayTake(SwingTake take, Vector3 offset, float from = 0f, float to = -1f, Action end = null)
        {
            if (take == null || _rig == null || take.frames.Count == 0) return;
            _take = take; _takeOff = offset;
            // A "to" of zero or less means play to the end. A larger value is clipped to the
            // take's length.
            _takeT = from; _takeTo = to > 0f ? Mathf.Min(to, take.Length) : take.Length;
            _takeEnd = end; _takeHeld = false; _takeVy = 0f;
            _takeBones.Clear();
            // Bone lookups are cached once per take, in the take's own bone order. A name the rig
            // lacks leaves a null that TakeStep skips.
            foreach (var b in take.bones) _takeBones.Add(_rig.transform.Find(b));
            _tracking = false; _marks.Clear(); _faceTo = null;
            Show(true);
        }

        public bool PlayingTake => _take != null && !_takeHeld;
        public float TakeTime => _takeT;
        readonly List<Transform> _takeBones = new List<Transform>(20);

        // While a take runs nothing else poses her; once it is out she holds its last frame.
        bool TakeStep(float dt)
        {
            if (_take == null) return false;
            if (_takeHeld) return true;
            _takeT = Mathf.Min(_takeT + dt, _takeTo);
            _take.At(_takeT, out var a, out var b, out float u);
            _rig.transform.SetPositionAndRotation(Vector3.Lerp(a.rp, b.rp, u) + _takeOff, Quaternion.Slerp(a.rr, b.rr, u));
            if (a.q != null && b.q != null)
                for (int i = 0; i < _takeBones.Count; i++)
                {
                    var bone = _takeBones[i];
                    int j = i * 7;
                    // Each bone takes seven floats: a position (x, y, z), then a quaternion (x, y,
                    // z, w). Bone i starts at 7·i, so bone 2 reads indices 14 to 20. A frame too
                    // short for that bone skips it rather than reading past the array.
                    if (bone == null || j + 6 >= a.q.Length || j + 6 >= b.q.Length) continue;
                    bone.localPosition = Vector3.Lerp(new Vector3(a.q[j], a.q[j + 1], a.q[j + 2]), new Vector3(b.q[j], b.q[j + 1], b.q[j + 2]), u);
                    bone.localRotation = Quaternion.Slerp(new Quaternion(a.q[j + 3], a.q[j + 4], a.q[j + 5], a.q[j + 6]),
                        new Quaternion(b.q[j + 3], b.q[j + 4], b.q[j + 5], b.q[j + 6]), u);
                }
            var prev = Feet;
            Feet = Vector3.Lerp(a.p, b.p, u) + _takeOff;
            var vel = dt > 1e-5f ? (Feet - prev) / dt : Vector3.zero;
            float vy = Mathf.Lerp(a.v.y, b.v.y, u);
            // A hard fall that stops sounds the landing, and a very hard one a break as well.
            if (_takeVy < -12f && vy > -2f)
            {
                SwingSfx.Scene("body_fall", Feet + Vector3.up * 0.3f, 1f, 9f, 22000f);
                if (_takeVy < -20f) SwingSfx.Scene("bone_snap", Feet + Vector3.up * 0.4f, 0.9f, 7f, 22000f);
                Debug.Log("[SWING] actor · " + name + " landed at " + (-_takeVy).ToString("0") + " m/s");
            }
            _takeVy = vy;
            float spd = new Vector2(vel.x, vel.z).magnitude * U;
            // spd is in solver units. Storing it back divided by U keeps _speed in city units, the
            // same units Arrived's 0.05 threshold and the walk use.
            _speed = spd / U;   // the city's pace unit, so Arrived and the gait agree about standing
            _facing = _rig.transform.eulerAngles.y * Mathf.Deg2Rad;
            // The walk cycle only runs while the take's feet are on the ground and moving.
            bool grounded = (u < 0.5f ? a.g : b.g) && spd > 6f;
            if (grounded)
            {
                float cycle = Mathf.Min(5.8f, _rig.strideBase + spd * _rig.strideCoefficient);
                _walkPhase += Mathf.Clamp(spd * 0.5f / (2f * Mathf.Max(0.4f, cycle)), 1f, 28f) * dt;
                Steps(spd);
            }
            else _phaseWas = _walkPhase;
            if (_takeT >= _takeTo)
            {
                _takeHeld = true;
                var done = _takeEnd; _takeEnd = null;
                // The callback is cleared before it runs, so an end handler that starts a new take
                // cannot be fired twice.
                done?.Invoke();
            }
            return true;
        }

        void LateUpdate()
        {
            if (_rig == null || !_rig.RigBuilt) return;
            // dt is capped at 0.1 s, so a hitch does not throw her a long way along a path or a
            // spring. A zero dt (paused time) skips the frame entirely.
            float dt = Mathf.Min(Time.deltaTime, 0.1f);
            if (dt <= 0f) return;
            // Order matters here. Once down, only the ragdoll poses her, and a running or held
            // take blocks walking, tracking and looking.
            if (Down) { Limp(dt); return; }
            if (TakeStep(dt)) return;
            if (_lookDropAt >= 0f && Time.time >= _lookDropAt)
            { _lookPoint = null; _lookT = null; _lookActor = null; _lookF = null; _lookDropAt = -1f; }
            float move;
            if (Track(dt, out float followSpeed))
            {
                // The path set the distance this frame; her pace eases toward it.
                _speed = Mathf.Lerp(_speed, Mathf.Min(followSpeed, 4f), Mathf.Min(1f, dt * 12f));
                move = 0f;
                float standTallX = SwingCityBoxes.GroundHeightAt(Feet.x * U, Feet.z * U, (Feet.y + 0.55f) * U) / U;
                if (!keepHeight && standTallX > Feet.y - 1.20f && standTallX < Feet.y + 0.56f)
                    Feet = new Vector3(Feet.x, Mathf.MoveTowards(Feet.y, standTallX, dt * 3f), Feet.z);
            }
            else move = Move(dt);

            // Pace is the floor under the stride: the legs cover at least what the body is
            // travelling, with a cadence that the stride length can actually realise.
            float sp = Mathf.Max(_speed * U, move);
            // The blend is 0 up to 15 solver units a second and reaches 1 at 35. Over that range
            // the cadence factor falls from 0.61 to 0.43, so faster movers take longer strides
            // rather than faster ones.
            float ground = Mathf.Clamp01((sp - 15f) / 20f);
            float stride = Mathf.Min(5.8f, _rig.strideBase + sp * _rig.strideCoefficient);
            // The cadence is floored at slowestSteps and capped at 28. The floor applies even at
            // low sp, but the phase only advances past sp 0.5.
            float cadence = Mathf.Clamp(sp * (0.61f - ground * 0.18f) / (2f * Mathf.Max(0.4f, stride)), slowestSteps, 28f);
            // Only a body that is actually in motion steps.
            if (sp > 0.5f) _walkPhase += cadence * dt;

            // The pose reads her travel while she moves, and her turn on the spot while she stands.
            var facing = new Vector3(Mathf.Sin(_facing), 0, Mathf.Cos(_facing));
            // A body standing still feeds the solver its turn step along its facing, so the
            // solver's stand mode can still shuffle her feet.
            var pose = _speed > 0.02f ? _moveDir * (_speed * U) : facing * move;
            var ctx = new SwingRivalAnim.State
            {
                // The solver's space is city feet × the city's U.
                PositionSource = Feet * U,
                VelocitySource = pose,
                // The player is placed far down her own line, so her head carries her look on its own.
                PlayerPositionSource = (Feet + facing * 500f) * U,
                Facing = _facing,
                WalkPhase = _walkPhase,
                Grounded = true,
                Mode = "stand",
            };
            SwingRivalAnim.Apply(_rig, ctx, _mem, dt);

            Act(dt);
            Steps(sp);
        }

        /// <summary>Her walking speed when a leg has no pace of its own.</summary>
        float _pace = 1.3f;

        /// <returns>Extra stride speed from a turn on the spot, so a body that is turning while
        /// standing still still steps.</returns>
        float Move(float dt)
        {
            float yawStep = 0f;
            if (_marks.Count > 0)
            {
                var to = _marks[0] - Feet; to.y = 0f;
                float dist = to.magnitude;
                bool last = _marks.Count == 1;
                // Intermediate marks count as reached within 0.45, so she rounds corners instead
                // of stopping at each one. The last mark needs 0.05.
                if (dist < (last ? 0.05f : 0.45f))
                {
                    _marks.RemoveAt(0); if (_paces.Count > 0) _paces.RemoveAt(0);
                    // Only the last mark snaps the feet onto it. For an intermediate mark the
                    // offset is multiplied by 0 and nothing moves.
                    if (_marks.Count == 0) Feet = new Vector3(to.x, 0f, to.z) * (last ? 1f : 0f) + Feet;
                }
                else
                {
                    // The pace this leg asks for, eased down as she nears the last mark.
                    float want = _paces.Count > 0 ? _paces[0] : _pace;
                    // Stopping pace: the cap falls with the square root of the remaining distance.
                    // At 1 m it is about sqrt(3)·0.9 + 0.08 ≈ 1.64; at 0.1 m it is about 0.57. She
                    // slows smoothly into the mark.
                    if (last) want = Mathf.Min(want, Mathf.Sqrt(3f * dist) * 0.9f + 0.08f);
                    // A body facing away from her mark slows while she turns toward it.
                    float need = Mathf.DeltaAngle(_facing * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
                    // Up to 0.6 rad off she keeps her full pace. The pace falls linearly to a
                    // quarter by 2.0 rad off her mark.
                    want *= Mathf.Lerp(1f, 0.25f, Mathf.Clamp01((Mathf.Abs(need * Mathf.Deg2Rad) - 0.6f) / 1.4f));
                    // Pace speeds up gently and slows down faster.
                    _speed = Mathf.MoveTowards(_speed, want, (want > _speed ? 1.7f : 2.8f) * dt);
                    _facing += need * Mathf.Deg2Rad * Mathf.Min(1f, dt * 5.5f);
                    var fwd = new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
                    // Travel is blended 60% toward the mark from her current facing. She curves
                    // onto the line rather than sliding sideways.
                    _moveDir = Vector3.Slerp(fwd, to / dist, 0.6f).normalized;
                    // The step is capped at the remaining distance, so one frame never carries her
                    // past the mark.
                    Feet += _moveDir * Mathf.Min(_speed * dt, dist);
                }
            }
            else
            {
                // No marks left: she coasts to a stop.
                _speed = Mathf.MoveTowards(_speed, 0f, 2.8f * dt);
                Feet += _moveDir * _speed * dt;
            }
            // The body turns on the spot toward the heading she was given once nothing is due.
            float want2 = 0f, diff = 0f; bool turning = _faceTo.HasValue && _marks.Count == 0;
            if (turning)
            {
                diff = Mathf.DeltaAngle(_facing * Mathf.Rad2Deg, _faceTo.Value * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                if (Mathf.Abs(diff) < 0.02f) { _facing = _faceTo.Value; _turnRate = 0f; turning = false; }
                else want2 = Mathf.Sign(diff) * Mathf.Min(_turnMax, Mathf.Abs(diff) * 4f + 0.4f);
            }
            // Acceleration is at least 9 rad/s², and faster for quick timed turns. This keeps a
            // high _turnMax reachable within a few frames.
            _turnRate = Mathf.MoveTowards(_turnRate, want2, Mathf.Max(9f, _turnMax * 5f) * dt);
            if (Mathf.Abs(_turnRate) > 0.001f && _marks.Count == 0)
            {
                float d = _turnRate * dt;
                // Land exactly where asked instead of overshooting.
                if (turning && Mathf.Sign(d) == Mathf.Sign(diff) && Mathf.Abs(d) >= Mathf.Abs(diff)) { _facing = _faceTo.Value; _turnRate = 0f; }
                else if (turning && Mathf.Sign(d) != Mathf.Sign(diff)) _turnRate = 0f;   // never turn away from where we mean to stand
                else _facing += d;
                // Only a near-stationary body counts its turn as stride speed, capped at 7.
                if (_speed < 0.2f) yawStep = Mathf.Min(7f, Mathf.Abs(_turnRate) * 3.2f);
            }
            // Stand where the ground beneath her is, so she doesn't hover over roofs or sink into
            // them; only ease over a few points of lift so she doesn't twitch on every gap.
            float above = SwingCityBoxes.GroundHeightAt(Feet.x * U, Feet.z * U, (Feet.y + 0.55f) * U) / U;
            // The ground only pulls her within a band from 1.2 below her feet to 0.56 above.
            // Higher roofs and deeper drops are ignored, and she eases there at 3 units a second.
            // keepHeight disables it.
            if (!keepHeight && above > Feet.y - 1.20f && above < Feet.y + 0.56f)
                Feet = new Vector3(Feet.x, Mathf.MoveTowards(Feet.y, above, dt * 3f), Feet.z);
            return yawStep;
        }

        // -------- head, torso, breathing ----------

        // Where she is looking right now: a body's head beats a live point beats a transform beats a
        // held spot; nothing before the look's delay is out.
        Vector3? LookPoint()
        {
            if (_lookFrom < 0f || Time.time < _lookFrom) return null;
            if (_lookActor != null) return _lookActor.Head;
            if (_lookF != null) return _lookF();
            if (_lookT != null) return _lookT.position;
            return _lookPoint;
        }

        void Act(float dt)
        {
            // The seed, drawn per body at creation, offsets both the start and the rate of
            // breathing, so a crowd does not breathe in step.
            _breath += dt * (1.45f + 0.12f * Mathf.Sin(_seed));
            float breath = Mathf.Sin(_breath);

            var lookAt = LookPoint();

            // Ease in while she is looking and back out once she stops.
            _lookW = _settle ? (lookAt.HasValue ? 1f : 0f)
                             : Mathf.MoveTowards(_lookW, lookAt.HasValue ? 1f : 0f, dt * 2.5f);

            // An idle glance around, picked anew every few seconds.
            if (Time.time >= _driftAt) { _driftAt = Time.time + UnityEngine.Random.Range(2.5f, 6f); _driftYaw = UnityEngine.Random.Range(-14f, 14f); _driftPitch = UnityEngine.Random.Range(-3f, 6f); }

            float lockY = _driftYaw, lockP = _driftPitch;

            if (lookAt.HasValue)
            {
                var eyes = Feet + Vector3.up * 1.62f;
                var d = lookAt.Value - eyes;
                float wantYaw = Mathf.DeltaAngle(Yaw, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
                float wantPitch = -Mathf.Atan2(d.y, Mathf.Max(0.15f, new Vector2(d.x, d.z).magnitude)) * Mathf.Rad2Deg;

                // Too far round for the neck: turn her feet toward it as well.
                if (Mathf.Abs(wantYaw) > _lookTurnsFeet && _marks.Count == 0 && _speed < 0.15f)
                    _faceTo = Mathf.Atan2(d.x, d.z) - Mathf.Sign(wantYaw) * 0.35f;

                lockY = Mathf.Lerp(_driftYaw * KeyEase, Mathf.Clamp(wantYaw, -110f, 110f), _lookW);
                lockP = Mathf.Lerp(_driftPitch, Mathf.Clamp(wantPitch, -35f, 40f), _lookW);
            }

            // The chest takes 38% of the look yaw, up to ±32°. The head takes the remainder, up to
            // ±78°. Example: a 60° look gives chest 22.8° and head 37.2°.
            float chestWant = Mathf.Clamp(lockY * 0.38f, -32f, 32f);
            float headWant = Mathf.Clamp(lockY - chestWant, -78f, 78f);
            if (_settle)
            {
                // Snap straight to the target instead of springing there.
                _headYaw = headWant; _headPitch = lockP; _chestYaw = chestWant;
                _headYawV = _headPitchV = _chestYawV = 0f;
                // The settle flag is spent here, after Track and Act have both read it. It snaps
                // one frame only.
                _settle = false;
            }
            _headYaw = Mathf.SmoothDamp(_headYaw, headWant, ref _headYawV, _headLag, 500f, dt);
            _headPitch = Mathf.SmoothDamp(_headPitch, lockP, ref _headPitchV, _headLag * 1.3f, 300f, dt);
            _chestYaw = Mathf.SmoothDamp(_chestYaw, chestWant, ref _chestYawV, _chestLag, 250f, dt);

            float nod = 0f;
            if (_nodT >= 0f)
            {
                _nodT += dt;
                // One nod lasts 0.6 s on a half sine, peaking at 14° of extra pitch at 0.3 s.
                nod = Mathf.Sin(Mathf.Clamp01(_nodT / 0.6f) * Mathf.PI) * 14f;
                if (_nodT > 0.6f) _nodT = -1f;
            }

            if (_rig.BoneThoracic) _rig.BoneThoracic.localRotation = Quaternion.Euler(breath * 0.9f, _chestYaw * 0.55f, 0f);
            if (_rig.BoneUpperBody) _rig.BoneUpperBody.localRotation = Quaternion.Euler(breath * 0.5f, _chestYaw * 0.45f, 0f);
            if (_rig.BoneHead) _rig.BoneHead.localRotation = Quaternion.Euler(_headPitch + nod - breath * 0.7f, _headYaw, 0f);

            Arms(dt);
        }

        // -------- arms ----------

        float _hands, _handsTo;
        float _handsRate = 2.5f;
        public void HandsUp(bool up, float seconds = 0.45f)
        {
            _handsTo = up ? 1f : 0f;
            _handsRate = 1f / Mathf.Max(0.02f, seconds);
        }
        public bool HandsAreUp => _handsTo > 0.5f;

        float _aim, _aimTo;
        float _aimRate = 3f;
        System.Func<Vector3> _aimAt;

        /// <summary>Point one arm at a live target, or lower it again when <paramref name="at"/> is null.</summary>
        public void AimAt(System.Func<Vector3> at, float seconds = 0.3f)
        {
            if (at != null) _aimAt = at;
            _aimTo = at != null ? 1f : 0f;
            _aimRate = 1f / Mathf.Max(0.02f, seconds);
        }

        Transform _held;

        /// <summary>Carry a scene-owned thing in the pointing hand. It stays hidden until she aims and
        /// is hidden again when the arm comes down.</summary>
        public void Hold(Transform thing)
        {
            _held = thing;
            if (thing != null) thing.gameObject.SetActive(false);
        }

        void Arms(float dt)
        {
            _hands = Mathf.MoveTowards(_hands, _handsTo, dt * _handsRate);
            _aim = Mathf.MoveTowards(_aim, _aimTo, dt * _aimRate);
            // The held item hides only once the aim has almost fully lowered, not as soon as it
            // starts dropping.
            if (_held != null && _aim <= 0.02f && _held.gameObject.activeSelf) _held.gameObject.SetActive(false);
            if ((_hands <= 0.001f && _aim <= 0.001f) || _rig.BoneShoulderL == null || _rig.BoneShoulderR == null) return;

            var fwd = new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
            var right = new Vector3(fwd.z, 0f, -fwd.x);
            // Whichever shoulder sits on her right carries the aim, so no arm has to cross the body.
            bool useR = Vector3.Dot(_rig.BoneShoulderR.position - _rig.BoneShoulderL.position, right) >= 0f;

            var shA = useR ? _rig.BoneShoulderR : _rig.BoneShoulderL;
            var elA = useR ? _rig.BoneElbowR : _rig.BoneElbowL;
            var wr = useR ? _rig.BoneWristR : _rig.BoneWristL;
            var shB = useR ? _rig.BoneShoulderL : _rig.BoneShoulderR;
            var elB = useR ? _rig.BoneElbowL : _rig.BoneElbowR;
            var wr2 = useR ? _rig.BoneWristL : _rig.BoneWristR;

            if (_hands > 0.001f)   // hands up
            {
                // The smoothstep 3k² - 2k³ turns the linear blend into one that eases in and out.
                float k = _hands * _hands * (3f - 2f * _hands);
                Arm(shA, elA, wr, (right * 0.82f + Vector3.up * 0.42f + fwd * 0.22f).normalized, (Vector3.up + right * 0.1f + fwd * 0.12f).normalized, k);
                Arm(shB, elB, wr2, (-right * 0.82f + Vector3.up * 0.42f + fwd * 0.22f).normalized, (Vector3.up - right * 0.1f + fwd * 0.12f).normalized, k);
            }
            if (_aim > 0.001f && _aimAt != null && shA != null)    // the aim
            {
                float k = _aim * _aim * (3f - 2f * _aim);
                var dir = _aimAt() - shA.position;
                dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : fwd;
                Arm(shA, elA, wr, dir, dir, k);
                if (_held != null && elA != null && wr != null)
                {
                    // Laid along the elbow→wrist bone, just past the wrist.
                    var hand = wr.position - elA.position;
                    hand = hand.sqrMagnitude > 1e-8f ? hand.normalized : dir;
                    if (!_held.gameObject.activeSelf && _aim > 0.02f) _held.gameObject.SetActive(true);
                    _held.SetPositionAndRotation(wr.position + hand * 0.09f, Quaternion.LookRotation(hand, Vector3.up));
                }
            }
        }

        /// <summary>Swing one arm toward new directions: the upper arm from the shoulder toward
        /// <paramref name="upper"/>, then the forearm from the elbow toward <paramref name="fore"/>,
        /// each measured from the bones' live positions and blended in by <paramref name="w"/>.</summary>
        static void Arm(Transform shoulder, Transform elbow, Transform wrist, Vector3 upper, Vector3 fore, float w)
        {
            if (shoulder == null || elbow == null || wrist == null) return;
            // Rotating from the measured bone direction works whatever bind pose the rig uses. The
            // first swing moves the elbow, which the forearm then measures again.
            var upNow = elbow.position - shoulder.position;   // measured, not assumed
            if (upNow.sqrMagnitude > 1e-8f)
                shoulder.rotation = Quaternion.Slerp(shoulder.rotation, Quaternion.FromToRotation(upNow, upper) * shoulder.rotation, w);
            var foreNow = wrist.position - elbow.position;
            if (foreNow.sqrMagnitude > 1e-8f)
                elbow.rotation = Quaternion.Slerp(elbow.rotation, Quaternion.FromToRotation(foreNow, fore) * elbow.rotation, w);
        }

        // -------- footsteps --------

        /// <summary>A footstep each time the walk phase crosses a step line, played at the ankle of the
        /// foot that lands.</summary>
        void Steps(float sp)
        {
            // Two steps a cycle.
            int now = Mathf.FloorToInt(_walkPhase * 2f), was = Mathf.FloorToInt(_phaseWas * 2f);
            _phaseWas = _walkPhase;
            // The last phase is updated before the early return, so a frame below 1 unit of speed
            // cannot save up a step for later.
            if (now == was || sp < 1f) return;
            bool left = (now & 1) == 0;
            var foot = left ? _rig.BoneAnkleL : _rig.BoneAnkleR;
            var at = foot != null ? foot.position : Feet;
            // Loudness reaches full at sp 9. A step driven mostly by turning rather than by travel
            // plays at half volume.
            float loud = Mathf.Clamp01(sp / 9f) * stepLoud * ((_speed * U) >= sp - 0.01f ? 1f : 0.5f);
            SwingSfx.Scene(stepSound, at, 0.45f + 0.55f * loud, 5f, stepCutoff);
            // Gear rattles on some steps, not all.
            if (gear && UnityEngine.Random.value < 0.5f) SwingSfx.Scene("gear_rattle", Chest, 0.3f + 0.35f * loud, 4f, stepCutoff);
        }

        public string stepSound = "footstep";
        public float stepLoud = 1f;
        public float stepCutoff = 22000f;

        Vector3 _trackWas;
        bool _tracking, _settle;
        readonly List<(float t, Vector3 p)> _keys = new List<(float, Vector3)>(10);
        bool _keysEaseIn, _keysEaseOut;
        Func<float> _clock;
        float _lookDropAt = -1f;

        /// <summary>Knock her over along <paramref name="velocity"/>; its length is what the push is
        /// worth, and with none she falls the way she was facing.</summary>
        public void Knock(Vector3 velocity)
        {
            if (Down || _rig == null || !_rig.RigBuilt) return;
            // Down is set before anything else, so any re-entry during the fall returns at once,
            // and onDown fires once.
            Down = true; DownToRound = false; DownDead = false;
            _marks.Clear();
            var dir = velocity; dir.y = 0f;
            float speed = dir.magnitude;
            if (speed < 0.2f) dir = new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
            else dir /= speed;
            // The push is nine times the speed, kept within 20–70. Example: 3 m/s gives 27; 0.1
            // m/s falls back to facing with a push of 20.
            float push = Mathf.Clamp(speed * 9f, 20f, 70f);
            _rag.Capture(_rig.ReadRagdollJointsSource());
            _rag.Launch(new Vector3(dir.x * speed * U, 0f, dir.z * speed * U), dir.x, dir.z, push, null);
            _rag.Think(dir, push, -1, false, false, Chest * U);
            SwingSfx.Scene("body_fall", Chest, 0.9f, 6f, 22000f);
            Debug.Log("[SWING] actor · " + name + " knocked over at " + speed.ToString("0.0") + " m/s");
            onDown?.Invoke(this);
        }

        /// <summary>A shot. A standing body goes down dead; one already down takes the wound and a push
        /// on the ragdoll point nearest the hit.</summary>
        public void Shot(Vector3 at, Vector3 dir, float force, float holeScale = 1f)
        {
            if (_rig == null || !_rig.RigBuilt) return;
            if (shotproof) { SwingSfx.Scene("cloth_turn", Chest, 0.6f, 4f, 22000f); return; }
            if (Down)
            {
                Wound(at, dir, holeScale);
                var hit = at * U;
                int nearest = 0;
                float best = float.MaxValue;
                // Only the first 15 ragdoll points are searched for the nearest hit.
                for (int i = 0; i < 15; i++)
                {
                    float d = (_rag.N[i].pos - hit).sqrMagnitude;
                    if (d < best) { best = d; nearest = i; }
                }
                // Moving the previous position, not the current one, gives the point a velocity in
                // the ragdoll's step. The push scales with hole size, clamped to 0.5–1.6.
                _rag.N[nearest].prev -= dir.normalized * (9f * Mathf.Clamp(holeScale, 0.5f, 1.6f)) * _rag.h;
                return;
            }
            Down = true; DownToRound = true; DownDead = true;
            _marks.Clear();
            var flat = dir; flat.y = 0f;
            // With no horizontal direction, she falls backward, opposite her facing.
            if (flat.sqrMagnitude < 1e-4f) flat = -new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
            flat.Normalize();
            _rag.Capture(_rig.ReadRagdollJointsSource());
            // The ragdoll starts with her walking velocity, so a moving body keeps its momentum as
            // it falls.
            _rag.Launch(new Vector3(_moveDir.x * _speed * U, 0f, _moveDir.z * _speed * U), flat.x, flat.z, Mathf.Max(force, 20f), null);
            _rag.Think(flat, Mathf.Max(force, 20f), -1, false, false, at * U);
            if (SwingBreakable.GoreOn) SwingBreakable.BloodSpray(at, -dir.normalized, 30f);
            Wound(at, dir, holeScale);
            SwingSfx.PersonHit(this, Chest, true, false, true, false, false);
            Debug.Log("[SWING] actor · " + name + " shot, down");
            onDown?.Invoke(this);
        }

        // -------- wounds, cut into the body's flesh mesh --------

        void Wound(Vector3 at, Vector3 dir, float holeScale)
        {
            if (!SwingBreakable.GoreOn || _rig == null) return;
            if (_flesh == null) _flesh = SwingEnemyMesh.Wrap(_rig.transform, _rig);
            SwingFleshDummy.Shot(_flesh, at, dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward, holeScale,
                new Color(0.24f, 0.24f, 0.26f), null, null, null);
        }

        /// <summary>While she is down the ragdoll is advanced and the rig posed from it.</summary>
        void Limp(float dt)
        {
            _rag.Advance(dt);
            var root = _rag.N[0].pos;
            // The ragdoll works in solver units. The root is brought back to city units and stood
            // on the street surface beneath it.
            Feet = new Vector3(root.x / U, SwingCityBoxes.StreetSurfaceHeightAt(root.x, root.z) / U, root.z / U);
            _rig.transform.position = Feet;
            _rig.transform.rotation = Quaternion.identity;
            _rig.PoseFromRagdoll(_rag);
        }

        // -------- one body, down exactly once --------

        /// <summary>Hit her, down her or not, and report whether the blow counted. <paramref name="at"/> is
        /// where it lands; <paramref name="carry"/> is extra velocity passed straight to the ragdoll.
        /// A body already down is pushed again but not put down a second time.</summary>
        /// <param name="lethal">Whether the fall was a death.</param>
        public bool Struck(float nx, float nz, float force, float up, bool lethal, Vector3 at, string by, float wound = 0f, Vector3 carry = default)
        {
            // A body that cannot be hit is not counted, so callers like Cone and Ring only tally
            // real hits.
            if (!Takes) return false;
            float m = Mathf.Sqrt(nx * nx + nz * nz);
            var lead = m > 1e-4f ? new Vector3(nx / m, 0f, nz / m) : new Vector3(Mathf.Sin(_facing), 0f, Mathf.Cos(_facing));
            if (Down)
            {
                // A second blow on a downed body only pushes it. The down flags and onDown stay as
                // the first blow set them.
                _rag.Launch(carry, nx, nz, force, up);
                if (lethal && wound > 0f) Wound(at, lead, wound);
                return true;
            }
            Down = true; DownToRound = false; DownDead = lethal;
            _marks.Clear();
            _rag.Capture(_rig.ReadRagdollJointsSource());
            _rag.Launch(carry + new Vector3(_moveDir.x * _speed * U, 0f, _moveDir.z * _speed * U), nx, nz, force, up);
            _rag.Think(lead, force, -1, false, false, at * U);
            if (lethal && wound > 0f)
            {
                if (SwingBreakable.GoreOn) SwingBreakable.BloodSpray(at, (lead + Vector3.up * 0.6f).normalized, 30f);
                Wound(at, lead, wound);
            }
            SwingSfx.PersonHit(this, Chest, lethal, false, true, false, false);
            Debug.Log("[SWING] actor · " + name + " " + by + (lethal ? ", dead" : ", down"));
            onDown?.Invoke(this);
            return true;
        }

        /// <summary>The nearest standing body whose centre line passes within <paramref name="reach"/>
        /// of a point.</summary>
        public static SwingActor Near(Vector3 p, float reach)
        {
            SwingActor best = null;
            float bestD = reach * reach;
            var up = Vector3.up * 0.81f;
            for (int i = 0; i < All.Count; i++)
            {
                var a = All[i];
                if (a == null || a.Down || !a.Takes) continue;
                var f = a.Feet + Vector3.up * 0.52f;
                // The body is a segment 0.81 tall starting 0.52 above her feet. The point is
                // projected onto it and clamped to its ends.
                float s = Mathf.Clamp01(Vector3.Dot(p - f, up) / up.sqrMagnitude);
                float d = (f + up * s - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = a; }
            }
            return best;
        }

        /// <summary>Hit whoever is standing in a cone from <paramref name="origin"/> along
        /// <paramref name="dir"/>, up to <paramref name="max"/> of them, and report how many it took.
        /// <paramref name="reel"/> pushes them back toward the origin instead of away.</summary>
        public static int Cone(Vector3 origin, Vector3 dir, float near, float far, float cosHalf, int max, float force, float up, bool reel, string by)
        {
            int hit = 0;
            // All is walked backward because Struck's onDown handlers may disable actors, and
            // OnDisable removes them from this list.
            for (int i = All.Count - 1; i >= 0 && hit < max; i--)
            {
                var a = All[i];
                if (a == null || a.Down || !a.Takes) continue;
                var d = a.Chest - origin;
                float dist = d.magnitude;
                if (dist < near || dist > far || Vector3.Dot(d, dir) / dist < cosHalf) continue;
                float s = reel ? -1f : 1f;
                if (a.Struck(s * d.x / dist, s * d.z / dist, force, up, false, a.Chest, by)) hit++;
            }
            return hit;
        }

        readonly List<Vector3> _marks = new List<Vector3>(8);
        readonly List<float> _paces = new List<float>(8);
        float _turnMax = 2.4f;

        /// <summary>Hit everyone within <paramref name="radius"/> of <paramref name="centre"/>, harder
        /// toward the middle, and report how many it took. <paramref name="downToo"/> also hits bodies
        /// already on the ground.</summary>
        public static int Ring(Vector3 centre, float radius, float forceRim, float forceMid, float upRim, float upMid, string by, float lethalPast = 2f, bool downToo = false)
        {
            int hit = 0;
            if (radius <= 0f) return 0;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var a = All[i];
                if (a == null || !a.Takes) continue;
                if (a.Down && !downToo) continue;
                var p = a.Down ? a.Body : a.Feet;
                float dx = p.x - centre.x, dz = p.z - centre.z;
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d > radius) continue;
                // Bodies are skipped when far above or below the centre, using the radius or 2.5,
                // whichever is larger.
                if (Mathf.Abs(p.y - centre.y) > Mathf.Max(radius, 2.5f)) continue;
                float s = d > 0.001f ? 1f / d : 0f;
                // Strength is 1 at the centre and 0 at the rim. It drives the force, the lift, the
                // lethal test and the wound size together.
                float f = 1f - d / radius;
                bool leth = f > lethalPast;
                // The wound rides the same strength ramp the shove does.
                if (a.Struck(dx * s, dz * s, Mathf.Lerp(forceRim, forceMid, f), Mathf.Lerp(upRim, upMid, f), leth,
                    a.Body, by, leth ? 1f + f : 0f)) hit++;
            }
            return hit;
        }

        /// <summary>A car hits her: the car's own gore is stamped, and at any real speed a run of cuts
        /// follows, more and deeper the faster it was going.</summary>
        public void CarStruck(Transform car, Vector3 vel)
        {
            if (!SwingBreakable.GoreOn || _rig == null || !isActiveAndEnabled) return;
            SwingCarGore.StruckRival(car, vel, Feet, null, default, null, null);
            var flat = new Vector3(vel.x, 0f, vel.z); float mps = flat.magnitude;
            // vel is treated as metres per second. Below 3,
            // the car's gore is still stamped but no cuts follow.
            if (mps < 3f) return;        // a creep of it takes no cuts
            StartCoroutine(CarCuts(flat / mps, mps));
        }

        IEnumerator CarCuts(Vector3 fwd, float mps)
        {
            var r = _rig;
            // The knee cut grows with speed and is scaled by the gore factor, capped at 2.
            // Example: 10 with a factor of 1 gives 0.95.
            float knee = (0.5f + mps * 0.045f) * Mathf.Min(SwingCarGore.GoreK, 2f);
            Cut(r.BoneKneeL, fwd, knee);
            yield return new WaitForSeconds(0.02f);
            Cut(r.BoneKneeR, fwd, knee);
            if (mps > 9f)
            {
                yield return new WaitForSeconds(0.02f);
                Cut(r.BoneRoot, (fwd + Vector3.down * 0.3f).normalized, 0.4f + mps * 0.04f);
            }
            if (mps > 13f)
            {
                yield return new WaitForSeconds(0.03f);
                Cut(r.BoneHead, (fwd + Vector3.down * 0.5f).normalized, 0.6f + mps * 0.04f);
            }
            if (mps <= 19f) yield break;
            var limbs = new[] { r.BoneKneeL, r.BoneKneeR, r.BoneHipL, r.BoneHipR, r.BoneElbowL, r.BoneElbowR, r.BoneShoulderL, r.BoneShoulderR };
            // Above 19, there is one extra random limb for every further 6 of speed, plus one for
            // the higher gore style, capped at 4. Each limb takes three cuts 0.035 s apart.
            int count = Mathf.Clamp(1 + Mathf.FloorToInt((mps - 19f) / 6f) + (SwingBreakable.GoreStyle < 3 ? 0 : 1), 1, 4);
            for (int i = 0; i < count; i++)
            {
                var bone = limbs[UnityEngine.Random.Range(0, limbs.Length)];
                float force = 1.7f + (mps - 19f) * 0.06f;
                for (int k = 0; k < 3; k++)
                {
                    yield return new WaitForSeconds(0.035f);
                    Cut(bone, (fwd + UnityEngine.Random.insideUnitSphere * 0.6f).normalized, force);
                }
            }
        }

        void Cut(Transform bone, Vector3 dir, float force)
        {
            if (bone != null) Wound(bone.position, dir, force);
        }

        SwingEnemyMesh _flesh;

        bool _hidden;

        /// <summary>Whether she can be hit at all: active, shown, not shotproof, rigged, and no
        /// cutscene playing.</summary>
        public bool Takes => isActiveAndEnabled && !_hidden && !shotproof && _rig != null && _rig.RigBuilt && !SwingCutscene.Playing;

        /// <summary>A body that will not go down to anything.</summary>
        public bool shotproof;

        /// <summary>Where the body is: her chest while she stands, the ragdoll's chest once she is down.</summary>
        public Vector3 Body => Down ? _rag.N[1].pos / U : Chest;

        /// <summary>The first body a segment from <paramref name="a"/> to <paramref name="b"/> with
        /// radius <paramref name="r"/> meets, or null; <paramref name="at"/> is where.</summary>
        public static SwingActor Hit(Vector3 a, Vector3 b, float r, out Vector3 at)
        {
            at = Vector3.zero; SwingActor best = null; float bestT = float.MaxValue;
            for (int i = 0; i < All.Count; i++)
            {
                var act = All[i];
                if (act == null || !act.enabled) continue;
                if (act.Down)                                // a downed body is tested against its ragdoll
                {
                    if (act._rig == null || act.shotproof || !act._rig.gameObject.activeInHierarchy) continue;
                    if (SwingBreakable.KeepsBreaking)
                    {
                        if (act._flesh == null) act._flesh = SwingEnemyMesh.Wrap(act._rig.transform, act._rig);
                        if (!SwingFleshDummy.LineOn(act._flesh, new Color(0.24f, 0.24f, 0.26f), act._rag, a, b, out Vector3 p0)) continue;
                        // The hit is ordered by its fraction along a-b, the same measure as the
                        // other branches, so the nearest body along the line wins.
                        float t0 = Vector3.Dot(p0 - a, b - a) / Mathf.Max(1e-6f, (b - a).sqrMagnitude);
                        if (t0 < bestT) { bestT = t0; best = act; at = p0; }
                        continue;
                    }
                    var ba = b - a; float m0 = ba.sqrMagnitude; if (m0 < 1e-8f) continue;
                    for (int j = 0; j < 15; j++)
                    {
                        var p = act._rag.N[j].pos / U;
                        float u = Mathf.Clamp01(Vector3.Dot(p - a, ba) / m0);
                        Vector3 q = a + ba * u;
                        // Each ragdoll point is treated as a sphere of radius 0.18 plus the
                        // segment's own radius.
                        if ((q - p).sqrMagnitude > (0.18f + r) * (0.18f + r)) continue;
                        if (u < bestT) { bestT = u; best = act; at = q; }
                    }
                    continue;
                }
                var c0 = act.Feet + Vector3.up * 0.3f;
                var c1 = act.Feet + Vector3.up * 1.68f;
                Closest(a, b, c0, c1, out float s, out float t, out var pa, out var pb);
                // A standing body is a capsule from 0.3 to 1.68 above the feet, with radius 0.27
                // plus r.
                if ((pa - pb).sqrMagnitude > (0.27f + r) * (0.27f + r)) continue;
                if (s < bestT) { bestT = s; best = act; at = pa; }
            }
            return best;
        }

        static void Closest(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out float s, out float t, out Vector3 c1, out Vector3 c2)
        {
            var d1 = q1 - p1; var d2 = q2 - p2; var r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            // Both segments are degenerate, so the two points are simply compared.
            if (a <= 1e-8f && e <= 1e-8f) { s = t = 0f; c1 = p1; c2 = p2; return; }
            if (a <= 1e-8f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float cc = Vector3.Dot(d1, r);
                if (e <= 1e-8f) { t = 0f; s = Mathf.Clamp01(-cc / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), den = a * e - b * b;
                    s = den != 0f ? Mathf.Clamp01((b * f - cc * e) / den) : 0f;
                    t = (b * s + f) / e;
                    // When the best point on the second segment falls off an end, that end is
                    // clamped and the first segment's point is solved again against it.
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-cc / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - cc) / a); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        public static readonly List<SwingActor> All = new List<SwingActor>(8);

        /// <summary>
        /// The check keeps a re-enabled actor from appearing twice in All.
        /// </summary>
        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }
    }
}
