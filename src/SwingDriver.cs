using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// Him at the wheel of a car: the car, getting in and out, and what the car is doing (speed,
    /// pedals, gear, slides), read by the sound, the cameras and the HUD.
    /// </summary>
    /// <remarks>
    /// The drive loop reads the keys itself (W/S or the arrows for the pedals, A/D to steer, space
    /// for the hand brake, T to get out), since SwingInput masks his on-foot input while he drives.
    /// The car is a loose body held as driven (SwingLooseCars.AttachDriven), moved from here.
    /// Source units for the car's motion, metres for the objects.
    /// </remarks>
    public sealed class SwingDriver : MonoBehaviour
    {
        const float U = 6.76f;
        /// <summary>How near (m, to the car's flank) he must stand to take a car.</summary>
        const float Reach = 3.2f;
        /// <summary>Seconds getting in and out take when they are animated.</summary>
        const float InTime = 0.6f, OutTime = 0.45f;
        /// <summary>Metres a second per mph.</summary>
        const float MphToMs = 0.44704f;
        /// <summary>Engine pull at a standstill, brakes, reverse pull, hand brake and rolling drag, source units a second.</summary>
        const float Pull = 95f, Brakes = 260f, ReversePull = 55f, HandBrakes = 150f, Drag = 0.12f;
        /// <summary>The steering lock at a crawl, degrees, and how fast the wheel turns, degrees a second.</summary>
        const float Lock = 32f, SteerRate = 120f;
        /// <summary>A body slam (source units a second, into a wall or car) at this or more counts as a crash.</summary>
        const float CrashAt = 30f;

        /// <summary>The driver, or null.</summary>
        public static SwingDriver Instance { get; private set; }

        /// <summary>True while he drives.</summary>
        public static bool Active { get; private set; }
        /// <summary>True while he gets in or out.</summary>
        public static bool Transitioning { get; private set; }
        /// <summary>True while he gets out.</summary>
        public static bool Exiting { get; private set; }

        public static float Mph { get; private set; }
        /// <summary>The car's top speed, in mph.</summary>
        public static float TopMph { get; private set; }
        /// <summary>The pedals and the hand brake, 0 to 1.</summary>
        public static float Throttle { get; private set; }
        public static float BrakePedal { get; private set; }
        public static float HandBrake { get; private set; }
        /// <summary>The gear as the dash shows it: "R", "N", "1"...</summary>
        public static string Gear { get; private set; } = "N";
        /// <summary>True while the body scrapes along something.</summary>
        public static bool Scraping { get; private set; }
        /// <summary>The slip angle of the tyres, in degrees, and how hot a drift runs, 0 to 1.</summary>
        public static float Slip { get; private set; }
        public static float DriftHeat { get; private set; }

        /// <summary>Raised when the car he drives crashes: the car and the impact.</summary>
        public static event Action<SwingTraffic.Car, float> Crash;

        /// <summary>The car he drives.</summary>
        public SwingTraffic.Car Car { get; private set; }

        SwingPlayerMotor _motor;
        SwingInput _input;
        Rigidbody _body;
        SwingLockOn _lockOn;
        float _trans;
        float _yaw, _speed, _steer;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) { Instance = null; Active = Transitioning = Exiting = false; } }

        void Update()
        {
            if (_motor == null)
            {
                _motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (_motor == null) return;
                _input = _motor.GetComponent<SwingInput>();
                _body = _motor.GetComponent<Rigidbody>();
                _lockOn = _motor.GetComponent<SwingLockOn>();
            }
            float dt = Mathf.Min(Time.deltaTime, 0.033f);
            SwingDriveBy.Step(Active ? Car : null, _input, _lockOn);
            if (Transitioning)
            {
                _trans -= Time.deltaTime;
                if (Car == null || Car.root == null) { Leave(); return; }
                Seat();
                if (_trans > 0f) return;
                if (Exiting) Leave();
                else { Transitioning = false; Active = true; Debug.Log("[SWING] driver · at the wheel of a " + Car.kind.k); }
                return;
            }
            if (!Active)
            {
                if (_input == null || !_input.InteractPressed || SwingHomeScreen.Active || SwingPlayerDamage.Dead) return;
                SwingTraffic.Car near = NearestCar();
                if (near == null) return;
                _input.ConsumeInteract();
                Enter(near);
                return;
            }
            if (Car == null || Car.root == null) { Leave(); return; }
            Keyboard kb = Keyboard.current;
            if (kb != null && kb.tKey.wasPressedThisFrame && Mathf.Abs(Mph) < 30f) { Exit(); return; }
            Drive(kb, dt);
            Seat();
        }

        /// <summary>The standing car whose flank is within reach of him, nearest first; his own wrecks and cruisers are not taken.</summary>
        SwingTraffic.Car NearestCar()
        {
            var traffic = SwingTraffic.Instance;
            if (traffic == null) return null;
            Vector3 p = _motor.transform.position * U;
            SwingTraffic.Car best = null;
            float bestD = float.MaxValue;
            foreach (SwingTraffic.Car c in traffic.Cars)
            {
                if (c == null || c.root == null || c.cruiser != null || c.truck != null) continue;
                Vector3 at = c.root.position * U;
                float d = new Vector2(p.x - at.x, p.z - at.z).magnitude - Mathf.Max(c.kind.w, c.kind.l) * 0.5f;
                if (d < Reach * U && d < bestD) { bestD = d; best = c; }
            }
            return best;
        }

        /// <summary>He takes the car: it leaves the traffic as a driven body and he climbs in.</summary>
        void Enter(SwingTraffic.Car car)
        {
            Car = car;
            car.loose = true;
            car.parked = false;
            SwingLooseCars.AttachDriven(car);
            _yaw = car.root.eulerAngles.y * Mathf.Deg2Rad;
            // A moving car he boards keeps its way.
            SwingLooseCars.ReadState(car, out Vector3 lv, out _);
            _speed = lv.x * Mathf.Sin(_yaw) + lv.z * Mathf.Cos(_yaw);
            _steer = 0f;
            TopMph = car.kind.k == "super" ? 250f : car.kind.k == "muscle" || car.kind.k == "coupe" ? 160f : car.kind.k == "suv" ? 110f : 125f;
            Gear = "N";
            Transitioning = true;
            Exiting = false;
            _trans = SwingCarEntryAnimation.UseAnimation ? InTime : 0f;
            SwingFidelityCar.SetCameraDressing(car, SwingDriverCamera.Mode != 0);
            SwingSfx.CarStart(car.root.position);
            Debug.Log("[SWING] driver · gets into a " + car.kind.k);
        }

        /// <summary>He gets out, as he would at a press of the button.</summary>
        public void Exit()
        {
            if (Car == null || (!Active && !Transitioning) || Exiting) return;
            Exiting = true;
            Transitioning = true;
            _trans = SwingCarEntryAnimation.UseAnimation ? OutTime : 0f;
            if (_trans <= 0f) Leave();
        }

        /// <summary>He is out at once, with no animation.</summary>
        public void ExitNow()
        {
            if (Car == null && !Active && !Transitioning) return;
            Leave();
        }

        /// <summary>He is out: set down by the driver's door, and the car coasts on without him.</summary>
        void Leave()
        {
            SwingTraffic.Car car = Car;
            Active = Transitioning = Exiting = false;
            Throttle = BrakePedal = HandBrake = Slip = DriftHeat = 0f;
            Scraping = false;
            Mph = 0f;
            Gear = "N";
            Car = null;
            if (car == null || car.root == null) return;
            float yaw = car.root.eulerAngles.y * Mathf.Deg2Rad;
            var fwd = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
            SwingLooseCars.ReleaseDriverless(car, fwd * _speed, 0f, yaw);
            SwingDriverCamera.OnExit(car);
            if (_motor != null)
            {
                Vector3 door = car.root.position - car.root.right * (car.kind.w * 0.5f / U + 0.6f);
                door.y = SwingCityBoxes.StreetSurfaceHeightAt(door.x * U, door.z * U) / U;
                if (_body != null) { _body.position = door; _body.linearVelocity = Vector3.zero; }
                else _motor.transform.position = door;
            }
            Debug.Log(string.Format("[SWING] driver · gets out of the {0} at {1:0} mph", car.kind.k, Mathf.Abs(_speed) / U / MphToMs));
            _speed = 0f;
        }

        /// <summary>Keeps him in the driver's seat.</summary>
        void Seat()
        {
            if (Car == null || Car.root == null || _motor == null) return;
            Vector3 seat = Car.root.TransformPoint(SwingFidelityCar.DriverPointLocal(Car.kind, -3.08f, 5.38f, -2.9f)) - Vector3.up * 0.9f;
            if (_body != null) { _body.position = seat; _body.linearVelocity = Vector3.zero; }
            else _motor.transform.position = seat;
        }

        /// <summary>One step of the drive: the pedals and the wheel, the car's way on the street, and what it runs into.</summary>
        void Drive(Keyboard kb, float dt)
        {
            Transform root = Car.root;
            // Others may have moved the body since the last step (a shove, a contact): start from where it is.
            Vector3 pos = root.position * U;
            SwingLooseCars.ReadState(Car, out Vector3 lv, out float spin);
            var fwd = new Vector3(Mathf.Sin(_yaw), 0f, Mathf.Cos(_yaw));
            _speed = lv.x * fwd.x + lv.z * fwd.z;

            bool up = kb != null && (kb.wKey.isPressed || kb.upArrowKey.isPressed);
            bool down = kb != null && (kb.sKey.isPressed || kb.downArrowKey.isPressed);
            float steerIn = kb == null ? 0f : (kb.dKey.isPressed || kb.rightArrowKey.isPressed ? 1f : 0f) - (kb.aKey.isPressed || kb.leftArrowKey.isPressed ? 1f : 0f);
            HandBrake = kb != null && kb.spaceKey.isPressed ? 1f : 0f;
            float top = TopMph * MphToMs * U;
            // Forward the throttle pulls, fading towards the top speed; back, the brake stops the
            // car, then pulls it backwards slowly.
            Throttle = up ? 1f : 0f;
            BrakePedal = down && _speed > 1f ? 1f : 0f;
            float health = SwingCarDamage.Engine(Car);
            if (up && _speed > -1f) _speed += Pull * (0.3f + 0.7f * health) * Mathf.Clamp01(1f - _speed / top) * dt;
            else if (up) _speed = Mathf.MoveTowards(_speed, 0f, Brakes * dt);
            if (BrakePedal > 0f) _speed = Mathf.MoveTowards(_speed, 0f, Brakes * dt);
            else if (down) { _speed -= ReversePull * Mathf.Clamp01(1f + _speed / (top * 0.25f)) * dt; Throttle = 1f; }
            if (HandBrake > 0f) _speed = Mathf.MoveTowards(_speed, 0f, HandBrakes * dt);
            _speed -= _speed * Drag * dt;
            if (!up && !down && Mathf.Abs(_speed) < 0.5f) _speed = 0f;

            // The wheel turns towards the keys, with less lock the faster the car goes.
            float lockNow = Lock / (1f + Mathf.Abs(_speed) / 120f);
            _steer = Mathf.MoveTowards(_steer, steerIn * lockNow, SteerRate * dt);
            float wheelBase = Car.kind.l * 0.6f;
            float yawRate = _speed * Mathf.Tan(_steer * Mathf.Deg2Rad) / Mathf.Max(1f, wheelBase);
            // The hand brake lets the tail out: the car turns harder and its tyres slide.
            if (HandBrake > 0f && Mathf.Abs(_speed) > 20f) yawRate *= 1.6f;
            _yaw += yawRate * dt;
            Slip = HandBrake > 0f && Mathf.Abs(_speed) > 20f ? Mathf.Abs(_steer) * 1.5f : Mathf.Abs(_steer) * Mathf.Clamp01((Mathf.Abs(_speed) - 150f) / 200f);
            DriftHeat = Mathf.MoveTowards(DriftHeat, Mathf.Clamp01(Slip / 45f), dt * 1.5f);

            fwd = new Vector3(Mathf.Sin(_yaw), 0f, Mathf.Cos(_yaw));
            lv = fwd * _speed;
            spin = yawRate;
            pos += lv * dt;
            pos.y = SwingCityBoxes.StreetSurfaceHeightAt(pos.x, pos.z);
            // Walls stop the car; a hard one is a crash.
            Scraping = false;
            float hardest = 0f;
            var boxes = SwingCityBoxes.Boxes;
            for (int i = 0; i < boxes.Count; i++)
            {
                if (pos.y + 2f >= boxes[i].top) continue;
                if (!SwingLooseCars.BuildingContact(boxes[i], ref pos, _yaw, Car.kind.w * 0.5f, Car.kind.l * 0.5f, Car.kind.m, 0f, ref lv, ref spin, out float slam)) continue;
                Scraping = true;
                hardest = Mathf.Max(hardest, slam);
            }
            _speed = lv.x * fwd.x + lv.z * fwd.z;
            if (hardest >= CrashAt)
            {
                SwingSfx.CarCrash(pos / U, Mathf.Clamp01(hardest / 200f));
                SwingSfx.CarThump(Mathf.Clamp01(hardest / 150f));
                Crash?.Invoke(Car, hardest);
                Debug.Log(string.Format("[SWING] driver · crash at {0:0} mph", hardest / U / MphToMs));
            }
            root.SetPositionAndRotation(pos / U, Quaternion.Euler(0f, _yaw * Mathf.Rad2Deg, 0f));
            SwingLooseCars.PushDrivenState(Car, lv, spin);
            SwingCarShadow.Hug(Car, pos);
            SwingFidelityCar.Animate(Car, _steer, Mathf.Abs(_speed), -yawRate * Mathf.Abs(_speed) * 0.02f, dt);

            Mph = Mathf.Abs(_speed) / U / MphToMs;
            Gear = _speed < -0.5f ? "R" : Mph < 0.5f && Throttle <= 0f ? "N" : (1 + Mathf.Min(5, Mathf.FloorToInt(Mph / Mathf.Max(1f, TopMph) * 6f))).ToString();
        }
    }
}
