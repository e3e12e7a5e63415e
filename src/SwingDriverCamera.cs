/*
 * Drives the player camera while SwingDriver is active, in one of three views: a first-person seat
 * eye, a close chase boom or a far chase boom, plus an overhead view held by a key. Step is called
 * each frame with the caller's yaw and pitch by reference. It seats a pending entry, polls the
 * view keys through edge latches and applies side glances and pad recentring. It then places and
 * rotates the camera and eases its field of view. Kick and Recoil feed shake state that Step adds
 * as an extra rotation. SetMode and OnExit also swap the car's camera dressing through
 * SwingFidelityCar.
 */
namespace Swing.UnityPort
{
    using UnityEngine;
    using UnityEngine.InputSystem;
    using UnityEngine.Rendering;

    public static class SwingDriverCamera
    {
        const float U = 6.76f;
        const float Pitch0 = 1.4323945f;
        /// <summary>
        /// 0 is first person, 1 is close chase and 2 is far chase.
        /// </summary>
        public static int Mode { get; private set; }
        public static string ModeLabel => Mode == 0 ? "FIRST-PERSON DRIVER" : Mode == 1 ? "THIRD-PERSON · CLOSE" : "THIRD-PERSON · FAR";
        public static int SeatEyeFrame { get; private set; } = -9;

        public static void SetMode(int mode, SwingTraffic.Car car, ref float yaw, ref float pitch)
        {
            // Wraps any integer into 0..2, negatives included. For example, -1 gives ((-1 % 3) +
            // 3) % 3 = 2, and 3 gives 0.
            Mode = ((mode % 3) + 3) % 3;
            // Every mode change also squares the view to the car's heading at the default pitch.
            if (car != null && car.root) { yaw = car.root.eulerAngles.y; pitch = Pitch0; }
            _boom = float.PositiveInfinity;
            _lookSide = 0;
            Dress(car);
        }
        static void Dress(SwingTraffic.Car car)
        {
            if (car == null || car.root == null) return;
            // Both chase modes count as third person. Trucks also swap cab glass and the visible
            // van driver, and keep van lights on.
            var thirdPerson = Mode != 0;
            SwingFidelityCar.SetCameraDressing(car, thirdPerson);
            if (car.truck != null)
            {
                car.truck.SetCabGlass(thirdPerson);
                SwingFidelityCar.VanDriver(car.truck, true, thirdPerson);
                SwingFidelityCar.VanLights(car.truck, true);
            }
        }

        // edge latches for the view keys
        static bool _rsPrev, _cPrev, _d1Prev, _d2Prev, _d3Prev, _upPrev;
        // 0 ahead, -1 out the left, 1 out the right
        static int _lookSide;
        /// <summary>
        /// The glance offset from heading and the pitch saved when a side glance starts, restored
        /// when it ends.
        /// </summary>
        static float _lookKeptYaw, _lookKeptPitch;
        const float LookLevel = 1.1459156f;

        // what the rider's look keys ask of the head this frame.
        struct Glance { public bool up, down, left, right; }

        // The view only changes by an explicit rider request: C, V or the right stick click cycle the views,
        // 1 2 3 pick one, R or d-pad up faces front; G or d-pad down looks from overhead, Z and X out the sides.
        static Glance Poll(SwingTraffic.Car car, bool menuOpen, ref float yaw, ref float pitch)
        {
            var look = default(Glance);
            var kb = Keyboard.current;
            var pad = Gamepad.current;
            // Keys are read as held states. The latches turn them into rising edges, so a held key
            // acts once.
            bool cycle = kb != null && (kb.cKey.isPressed || kb.vKey.isPressed);
            bool seat1 = kb != null && kb.digit1Key.isPressed;
            bool seat2 = kb != null && kb.digit2Key.isPressed;
            bool seat3 = kb != null && kb.digit3Key.isPressed;
            bool stickClick = pad != null && pad.rightStickButton.isPressed;
            bool up = (pad != null && pad.dpad.up.isPressed) || (kb != null && kb.rKey.isPressed);
            look.down = (pad != null && pad.dpad.down.isPressed) || (kb != null && kb.gKey.isPressed);
            look.left = (pad != null && pad.dpad.left.isPressed) || (kb != null && kb.zKey.isPressed);
            look.right = (pad != null && pad.dpad.right.isPressed) || (kb != null && kb.xKey.isPressed);
            // With a menu open the latches still track the keys, so a key held while the menu
            // closes does not fire afterwards.
            if (menuOpen)
            {
                _rsPrev = stickClick; _cPrev = cycle; _d1Prev = seat1; _d2Prev = seat2; _d3Prev = seat3; _upPrev = up;
                return default(Glance);
            }
            // Only one view change happens per frame, and cycling is checked first.
            if ((stickClick && !_rsPrev) || (cycle && !_cPrev)) SetMode(Mode + 1, car, ref yaw, ref pitch);
            else if (seat1 && !_d1Prev) SetMode(0, car, ref yaw, ref pitch);
            else if (seat2 && !_d2Prev) SetMode(1, car, ref yaw, ref pitch);
            else if (seat3 && !_d3Prev) SetMode(2, car, ref yaw, ref pitch);
            _rsPrev = stickClick; _cPrev = cycle; _d1Prev = seat1; _d2Prev = seat2; _d3Prev = seat3;
            // A fresh press of R or d-pad up recentres on the heading. Its held state is still
            // passed on as look.up.
            if (up && !_upPrev && car != null && car.root) { yaw = car.root.eulerAngles.y; pitch = Pitch0; }
            _upPrev = up;
            look.up = up;
            return look;
        }

        // a side glance turns the head square to the car; letting go gives back the view it was kept from.
        static void LookOver(Glance view, float heading, ref float yaw, ref float pitch)
        {
            // Up beats left, and left beats right. Nothing held means ahead.
            int side = view.up ? 0 : view.left ? -1 : view.right ? 1 : 0;
            // Only a change of side does anything, so holding a glance does not keep resetting the
            // view.
            if (side == _lookSide) return;
            // Leaving ahead saves the yaw relative to heading, so the restored view turns with the
            // car. A kept 20° with heading now 90° restores to 110°.
            if (_lookSide == 0) { _lookKeptYaw = Mathf.DeltaAngle(heading, yaw); _lookKeptPitch = pitch; }
            if (side != 0) { yaw = heading + side * 90f; pitch = LookLevel; }
            else if (!view.up && !SwingDriveBy.Up) { yaw = heading + _lookKeptYaw; pitch = _lookKeptPitch; }
            _lookSide = side;
        }

        /// <summary>
        /// Only true while driving, for the frame the overhead view was placed and the next one.
        /// </summary>
        public static bool Overhead => SwingDriver.Active && Time.frameCount - _overheadFrame <= 1;
        public static UnityEngine.Vector3 OverheadMark { get; private set; }
        static int _overheadFrame = -9;
        static Vector3 _overheadEye, _overheadDir;

        // the van's axes as a point: x across, y up, and the car's backward as positive z, at the rig's own scale.
        static Vector3 Local(SwingTraffic.Car car, float x, float y, float z) =>
            car.root.TransformPoint(new Vector3(x, y + car.ride, -z) / U);

        static readonly RaycastHit[] _boomHits = new RaycastHit[24];
        static float _boom = float.PositiveInfinity;

        /// <summary>
        /// These are the values last stored by Step's overhead branch, and they keep those values
        /// after the view ends.
        /// </summary>
        public static void OverheadAim(out Vector3 origin, out Vector3 dir) { origin = _overheadEye; dir = _overheadDir; }

        public static bool Step(Transform camT, Camera cam, ref float yaw, ref float pitch, float dt,
                                bool menuOpen, float collisionRadius, LayerMask collisionMask)
        {
            var driver = SwingDriver.Instance;
            // Returns false when there is no active driver, car root or camera, leaving the camera
            // to the caller.
            if (!SwingDriver.Active || driver == null) return false;
            var car = driver.Car;
            if (car == null || !car.root || !cam) return false;

            // A pending entry seats first person on the car found here.
            if (_enterPending) { _enterPending = false; SetMode(0, car, ref yaw, ref pitch); }

            var look = Poll(car, menuOpen, ref yaw, ref pitch);

            var heading = car.root.eulerAngles.y;
            LookOver(look, heading, ref yaw, ref pitch);
            // First person keeps yaw within SeatTurn either side of the heading.
            if (Mode == 0) yaw = heading + Mathf.Clamp(Mathf.DeltaAngle(heading, yaw), -SwingDriveBy.SeatTurn, SwingDriveBy.SeatTurn);

            // no stick and no glance on a pad: the view eases back to the heading.
            var slidePad = Gamepad.current;
            // Without a pad, pull is 1, so recentring never runs on keyboard alone.
            float pull = slidePad != null ? slidePad.rightStick.ReadValue().magnitude : 1f;
            // The ease does not depend on frame rate. At 60 fps in first person, seek = 1 -
            // e^(-5.8/60) ≈ 0.092 of the gap per frame.
            if (slidePad != null && pull < 0.13f && !look.left && !look.right && !look.down && !SwingDriveBy.Up) { var seek = 1f - Mathf.Exp(-dt * (Mode == 0 ? 5.8f : 4.6f)); yaw = Mathf.LerpAngle(yaw, heading, seek); pitch += (Pitch0 - pitch) * seek; }

            float viewYaw = yaw, viewPitch = pitch, mph = SwingDriver.Mph;
            if (look.down) // the car's roof, from the top down.
            {
                // The rider's aim is stored from an eye 1.4 above the root, with a mark 5.5 ahead
                // along the flattened aim (or along car forward when the aim is near vertical).
                // The camera sits 92 rig units up, looking at a point 3 ahead with its top toward
                // car forward.
                _overheadFrame = Time.frameCount;
                _overheadDir=Dir(viewYaw,viewPitch)*Vector3.forward;
                _overheadEye = car.root.position + Vector3.up * 1.4f;
                var along3 = _overheadDir; along3.y = 0;
                OverheadMark = car.root.position + (along3.sqrMagnitude > 1e-4f ? along3.normalized : car.root.forward) * 5.5f;
                var aimPoint = Local(car, 0f, 0.5f, -3f);
                camT.position = Local(car, 0f, 92f, 0f); _boom = 92f;
                camT.rotation = Quaternion.LookRotation(aimPoint - camT.position, car.root.forward);
                Fov(cam, 58f, dt, 7f);
                return true;
            }
            if (Mode == 0)
            {
                // first person: the driver's eye, looking the way the rider fixes the yaw and pitch.
                SeatEyeFrame = Time.frameCount;
                // Prefers the seated body's head. Next comes the van driver eye plus cab shift,
                // with z negated for Local's backward axis. Failing both, it uses the car kind's
                // driver point.
                var seated = SwingSeatedBodies.EyeOf(car, out var headEye);
                camT.position = seated ? headEye : car.truck != null
                    ? Local(car, SwingVanBody.DriverEye.x + car.truck.cabShift.x, SwingVanBody.DriverEye.y + car.truck.cabShift.y, -(SwingVanBody.DriverEye.z + car.truck.cabShift.z))
                    : car.root.TransformPoint(SwingFidelityCar.DriverPointLocal(car.kind, -3.08f, 5.38f, -2.9f));
                camT.rotation = Dir(viewYaw, viewPitch) * Shake(dt);
                // The field of view widens with speed by up to 4°, reached at 125 mph, plus Rush
                // above 165 mph.
                Fov(cam, 66f + Mathf.Min(4f, mph * 0.032f) + Rush(mph), dt, 6f);
                return true;
            }
            // chase rig: fixed boom behind, turning with yaw, climbing with pitch, and railed at the
            // ground below.
            bool farChase = Mode == 2;
            // a truck gets its own, larger boom and aim.
            bool haler = car.truck != null;
            // Only car values are scaled by radius 1.12. Truck values are used as they stand,
            // because the multiply binds to the inner ternary.
            var radius = haler ? 1.6f : 1.12f;
            float boom = haler ? (farChase ? 150f : 64f) : (farChase ? 84f : 29f) * radius, unit = boom / U;
            // Rise drops as pitch climbs. For a close car, boom is 32.48 and rise is 10.304; at
            // pitch 30° it loses 6.496, leaving 3.808, which is then clamped up to 6.72.
            var rise = (haler ? (farChase ? 66f : 33.6f) : (farChase ? 24f : 9.2f) * radius)
                       - Mathf.Sin(pitch * Mathf.Deg2Rad) * boom * 0.4f;
            rise = haler ? Mathf.Clamp(rise, farChase ? 46f : 26.6f, farChase ? 92f : 50f)
                           : Mathf.Clamp(rise, (farChase ? 13f : 6f) * radius, (farChase ? 38f : 16f) * radius);
            var aim = haler ? Local(car, 0f, farChase ? 8f : 12f, farChase ? -62f : -36f) : Local(car, 0f, farChase ? 2.7f : 3.5f, farChase ? 1f : -4.8f);
            var orbit = haler ? Local(car, 0f, rise, 0f) : Local(car, 0f, rise, 0f);
            var yr = viewYaw * Mathf.Deg2Rad;
            // The camera sits one boom length behind the orbit point horizontally, along yaw. Yaw
            // 0 puts it toward -z, and yaw 90 toward -x.
            var pos = new Vector3(orbit.x - Mathf.Sin(yr) * unit, orbit.y, orbit.z - Mathf.Cos(yr) * unit);
            // the boom is swept from the aim point and stops short of anything that is not the car itself.
            var line = pos - aim; float len = line.magnitude;
            if (len > 1e-3f)
            {
                // The sweep runs from the aim point outward, ignoring hits on the car's own
                // colliders. The camera stops collisionRadius short of the nearest other hit, but
                // never closer than 0.25 to the aim.
                int nHit = Physics.SphereCastNonAlloc(aim, collisionRadius, line / len, _boomHits, len,
                    collisionMask, QueryTriggerInteraction.Ignore);
                float first = float.MaxValue;
                for (int i = 0; i < nHit; i++)
                {
                    var ci = _boomHits[i].collider; if (ci == null || ci.transform.IsChildOf(car.root)) continue;
                    if (_boomHits[i].distance < first) first = _boomHits[i].distance;
                }
                if (first < float.MaxValue) pos = aim + line / len * Mathf.Max(0.25f, first - collisionRadius);
            }
            _boom = (pos - aim).magnitude;
            // railed over the ground beneath this point.
            float ground = SwingCityBoxes.StreetSurfaceHeightAt(pos.x * U, pos.z * U) / U + 0.33284023f;
            if (pos.y < ground) pos.y = ground;
            camT.position = pos;
            camT.rotation = Quaternion.LookRotation((aim - pos).normalized, Vector3.up) * Shake(dt);
            Fov(cam, (farChase ? 76f : 65f) + Mathf.Min(farChase ? 4f : 7f, mph * (farChase ? 0.022f : 0.04f)) + Rush(mph), dt, 6f);
            return true;
        }

        /// <summary>
        /// Extra field of view above 165 mph, so 185 mph adds 2°.
        /// </summary>
        static float Rush(float mph) => Mathf.Max(0f, mph - 165f) * 0.1f;

        // G-jolt hit: small jolts below the threshold never shake the view.
        static float _kick, _kickT;

        // a jolt raises the shake level, never lowers it.
        public static void Kick(float jolt)
        {
            // Jolts of 6 or less add nothing, 41 gives 0.5, and 76 or more gives 1.
            float k = Mathf.Clamp01((jolt - 6f) / 70f);
            if (k > _kick) _kick = k;
        }

        static float _recoil, _recoilSide;
        public static void Recoil(float deg)
        {
            // Recoil stacks to at most 4°, and each call picks a new sideways share.
            _recoil = Mathf.Min(_recoil + deg, 4f);
            _recoilSide = Random.Range(-0.35f, 0.35f);
        }

        static Quaternion Shake(float dt)
        {
            float N(float s) => (Mathf.PerlinNoise(_kickT, s) - 0.5f) * 2f;
            var rec = Quaternion.identity;
            if (_recoil > 0.005f)
            {
                rec = Quaternion.Euler(-_recoil, _recoil * _recoilSide, 0f);
                // Recoil decays by e^(-15 dt), leaving about 22% after 0.1 s.
                _recoil *= Mathf.Exp(-dt * 15f);
            }
            if (_kick <= 0.001f) return rec;
            const float dur = 0.38f;
            // A full kick drains linearly over 0.38 s. Amplitude is its square, so the shake fades
            // fast at the tail.
            _kick = Mathf.Max(0f, _kick - dt / dur);
            float amp = _kick * _kick;
            _kickT += dt * 13f;
            // Three Perlin channels at fixed offsets share one clock and give the x, y and z Euler
            // angles, scaled to at most about 2.4°, 1.3° and 3.4°.
            float p = N(1.7f) * 2.4f * amp, r = N(5.3f) * 1.3f * amp, y = N(9.1f) * 3.4f * amp;
            return rec * Quaternion.Euler(p, r, y);
        }

        static Quaternion Dir(float yawDeg, float pitchDeg)
        {
            // Positive pitch looks up here, and yaw 0 faces +z.
            float y = yawDeg * Mathf.Deg2Rad, p = pitchDeg * Mathf.Deg2Rad, c = Mathf.Cos(p);
            return Quaternion.LookRotation(new Vector3(Mathf.Sin(y) * c, Mathf.Sin(p), Mathf.Cos(y) * c), Vector3.up);
        }

        /// <summary>
        /// Moves the field of view 1 - e^(-k dt) of the way to the target each frame.
        /// </summary>
        static void Fov(Camera cam, float target, float dt, float k) => cam.fieldOfView += (target - cam.fieldOfView) * (1f - Mathf.Exp(-dt * k));

        // OnEnter only sets a flag: seating waits for the next Step and the car it finds there.
        static bool _enterPending;
        public static void OnEnter() => _enterPending = true;

        /// <summary>
        /// The car is dressed as for third person on exit, and the rider's mode is then put back
        /// unchanged.
        /// </summary>
        public static void OnExit(SwingTraffic.Car car) { var m = Mode; Mode = 1; Dress(car); Mode = m; }
    }
}
