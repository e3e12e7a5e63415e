/*
 * Runs five police cruisers and their crews each frame. Cars are built from the traffic cruiser
 * model once the opponent director holds enough opponents. Update then steps each car's cabin,
 * shell sync and fire, and drives it on a beat when no crook alarm is up, or toward a shrinking
 * ring round the incident when one is. Knocked-loose cars go to SwingLooseCars when its instance
 * exists, else are integrated here until they rest or sink. Static entry points reach the live
 * component through _instance, and each step publishes a cover anchor per crew member.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The five police cruisers and their two-officer crews: a patrol beat while no
    /// alarm is up, a ring round the incident while one is, and a held loose body
    /// whenever something knocks them about. Crew aboard can be shot, crushed,
    /// burned or blown up in their seats.
    /// </summary>
    public sealed class SwingCopCars : MonoBehaviour
    {
        /// <summary>
        /// Scale between a cruiser's pos and Unity space: transforms get pos / U and readings back
        /// multiply by U, so the body sizes below are in pos units.
        /// </summary>
        const float U = 6.76f;
        public const int CopCarCount = 5;
        /// <summary>
        /// Used only by the local loose integration in StepLoose: ground drag per second, downward
        /// acceleration, and caps on planar speed and on spin in radians per second, for a car the
        /// shared loose-car system is not handling.
        /// </summary>
        const float LooseDrag = 1.9f;
        const float LooseGravity = 155f;
        const float LoosePlanarCap = 320f;
        const float LooseSpinCap = 20f;
        /// <summary>
        /// Divides impulses in the local paths so a cruiser moves less than the push given: a push
        /// of 120 adds 100 to its velocity.
        /// </summary>
        const float CruiserMassRatio = 1.2f;
        public const float BodyW = 18.144001f;
        public const float BodyL = 44.8f;
        public const float BodyTop = 12.32f;
        public const float BodyMass = 1800f;
        /// <summary>
        /// Spacing kept between cruiser boxes: Clearance subtracts it, so two cars exactly touching
        /// score -3, and Untangle pushes this far beyond mere contact.
        /// </summary>
        const float Gap = 3f;
        /// <summary>
        /// Caps how far Untangle moves a pair per second; at the 0.033 s frame cap that is 1.98
        /// units per frame.
        /// </summary>
        const float UntangleSpeed = 60f;

        SwingOpponentDirector _director;
        bool _built;
        /// <summary>
        /// Seconds since the crook alarm went up; zero marks the first alarm frame, when beat
        /// states are switched to responding, and it also staggers each car's start.
        /// </summary>
        float _alarmAge;
        /// <summary>
        /// Sum of clamped frame times, read only by the light bar so flashes stay in step across
        /// all cars.
        /// </summary>
        float _clock;
        Transform _playerT;
        readonly List<Cruiser> _cars = new List<Cruiser>(CopCarCount);

        /// <summary>
        /// Set in Awake; each static entry point reads it and does nothing, or returns its empty
        /// answer, while it is null.
        /// </summary>
        static SwingCopCars _instance;
        /// <summary>
        /// Lazily built on first read and then shared by every cruiser.
        /// </summary>
        static Material _chrome;
        static Material _tint;
        static Material _amber;
        static Material _lensW;
        static Material _lensR;
        static Material _badge;
        static Material _livery;
        static Material _rubber;
        static Material _rim;
        /// <summary>
        /// Last reported position and when it came in; a patrolling car picks it up only within 20
        /// s and 800 units, and taking it clears it so one report sends one car.
        /// </summary>
        static Vector3? _report;
        static float _reportAt = -99f;
        static MaterialPropertyBlock _mpbInstance;

        static readonly SwingBystanders.Outfit CopUniform = new SwingBystanders.Outfit
        {
            head = 13212280, chest = 1780298, arms = 1780298, hands = 13212280,
            pelvis = 1383468, legs = 1383468, feet = 855311
        };
        /// <summary>
        /// Seat order for StruckAboard: the passenger is handled before the driver.
        /// </summary>
        static readonly int[] ReachSeat = { 1, 0 };
        /// <summary>
        /// Footprint diagonal, about 48.3 for 18.144 by 44.8; two cars whose centres are further
        /// apart than this cannot overlap, so it serves as the cheap first test.
        /// </summary>
        static readonly float Diag = Mathf.Sqrt(BodyW * BodyW + BodyL * BodyL);
        /// <summary>
        /// Heading offsets in radians tried by HuntHeading, alternating left and right from
        /// straight at the target (0.26 is about 15 degrees) out to a full turn-around at PI; only
        /// a strictly higher score replaces the best, so ties go to the earlier entry.
        /// </summary>
        static readonly float[] Fan =
        {
            0f, 0.26f, -0.26f, 0.52f, -0.52f, 0.79f, -0.79f, 1.05f, -1.05f,
            1.31f, -1.31f, 1.57f, -1.57f, 1.92f, -1.92f, 2.36f, -2.36f, Mathf.PI
        };

        /// <summary>
        /// One cruiser's whole state: its driving state, timers for each behaviour, seat
        /// bookkeeping for its two crew, and the traffic shell the loose-car, damage, fire and
        /// shadow systems act on.
        /// </summary>
        public sealed class Cruiser
        {
            public Transform root;
            public Vector3 pos;             // port metres
            public float yaw;
            public float speed;
            // "patrol" | "pursue" | "responding" | "board" | "parked"
            public string state;
            public Vector3 goal;
            /// <summary>
            /// Shared timer: age of the patrol goal, time spent pursuing, and stall time while
            /// responding.
            /// </summary>
            public float goalT;
            /// <summary>
            /// Counts down to the next patrol scan, which runs every 0.3 s.
            /// </summary>
            public float scanT;
            /// <summary>
            /// Seconds parked with no crook within 320; boarding starts past 6, so a traffic stop
            /// that sets it to -16 holds the car 22 s.
            /// </summary>
            public float quietT;
            public float boardT;
            public SwingOpponent chase;
            public Vector3 heard;
            public bool hasHeard;
            /// <summary>
            /// Time.time before which the car makes no random traffic stop; after a stop it moves
            /// 70 to 140 s on.
            /// </summary>
            public float nextStopAt = 40f;
            /// <summary>
            /// Seconds parked, which paces DeployAboard letting the crew out one at a time.
            /// </summary>
            public float deployT;
            /// <summary>
            /// What StepCabin last applied, so visibility calls are made only when the wanted state
            /// changes.
            /// </summary>
            public bool cabinShown;
            public bool driverShown;
            public bool passengerShown;
            public bool passengerDressed;               // the uniform was put on the passenger mesh
            /// <summary>
            /// Highest count of crew seen out of the car since it last stopped; the cover anchor is
            /// offered only once it is above zero.
            /// </summary>
            public int deployedCount;
            /// <summary>
            /// Set while the car is on duty; StandDown and Wrecked clear it when they put the car
            /// away.
            /// </summary>
            public bool free;
            public bool ringed;                          // parked on the alarm's ring
            public Transform barRed, barBlue;
            /// <summary>
            /// The two crew opponents; index 0 deploys and boards on the left, index 1 on the
            /// right.
            /// </summary>
            public readonly List<SwingOpponent> responders = new List<SwingOpponent>(2);

            // the traffic shell this cruiser rides
            public SwingTraffic.Car shell;
            public bool loose;                           // knocked loose, not driven
            public Vector3 lv;                           // its motion while loose
            /// <summary>
            /// spin is yaw rate in radians per second; rest is time spent nearly still while loose.
            /// </summary>
            public float spin, rest;
            /// <summary>
            /// Cooldown after a strike, 0.3 s, during which StrikeAt skips the car; it only counts
            /// down in StepLoose.
            /// </summary>
            public float struckT;
            public float sinkT;                          // a car over the water sinking
            public bool driven;                          // driven by the player
            public bool taken;                           // commandeered; parked where he left it
            /// <summary>
            /// A body occupying each seat; while one is set, InSeat counts no living officer in
            /// that seat.
            /// </summary>
            public readonly SwingSeatBody[] seatBody = new SwingSeatBody[2];
            /// <summary>
            /// Skin index plus one of the officer last seated on each figure, so 0 means none and
            /// skin 0 is still told apart.
            /// </summary>
            public readonly int[] seatedSkin = new int[2];
        }

        // ------------------------------------------------------------------
        // Strikes and grabs
        // ------------------------------------------------------------------

        public static int StrikeAt(Vector3 pointSource, float radiusSource, Vector3 originSource, float force, float lift, float spinAdd, bool falloff)
        {
            // Store responders are struck first and their count is carried into the total
            // returned.
            int struck = SwingStoreResponders.StrikeAt(pointSource, radiusSource, originSource, force, lift, spinAdd, falloff);
            var self = _instance;
            if (self == null) return struck;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                // Cars in their strike cooldown or driven by the player are skipped; everything
                // after is measured flat on x and z.
                if (car == null || car.root == null || car.struckT > 0f || car.driven) continue;
                float px = car.pos.x - pointSource.x;
                float pz = car.pos.z - pointSource.z;
                float pointDist = Mathf.Sqrt(px * px + pz * pz);
                // Only cars whose centre is within the radius of the strike point are hit.
                if (pointDist > radiusSource) continue;
                float ox = car.pos.x - originSource.x;
                float oz = car.pos.z - originSource.z;
                float originDist = Mathf.Sqrt(ox * ox + oz * oz);
                // The push runs away from the origin; a car sitting on the origin is pushed away
                // from the strike point instead, and one on both gets no planar push since the
                // fallback distance 1 divides a zero offset.
                if (originDist < 0.0001f)
                {
                    ox = px;
                    oz = pz;
                    originDist = pointDist < 0.0001f ? 1f : pointDist;
                }
                // With falloff the push shrinks from full at the point to 0.4 at the edge: a car
                // halfway out gets Lerp(0.4, 1, 0.5) = 0.7.
                float scale = falloff ? Mathf.Lerp(0.4f, 1f, 1f - Mathf.Clamp01(pointDist / radiusSource)) : 1f;
                // Lift and spin are further divided by the mass ratio, so at full scale a lift of
                // 60 becomes 50.
                float massScale = scale / CruiserMassRatio;
                car.struckT = 0.3f;
                // When the shared loose-car system can take the car it receives the push and is
                // capped there; otherwise the car is sent loose locally.
                if (Shared(car))
                {
                    SwingLooseCars.GoLoose(car.shell, ox / originDist * force * scale, oz / originDist * force * scale, spinAdd * scale, 1f, false);
                    SwingLooseCars.AddLift(car.shell, lift * massScale);
                    SwingLooseCars.CapPlanar(car.shell, LoosePlanarCap);
                    struck++;
                }
                else
                {
                    // Going loose drops the driving state so the beat or ring logic leaves the car
                    // alone until StepLoose parks it again.
                    car.loose = true;
                    car.state = null;
                    car.speed = 0f;
                    car.lv.x += ox / originDist * force * massScale;
                    car.lv.z += oz / originDist * force * massScale;
                    car.lv.y += lift * massScale;
                    car.spin += spinAdd * massScale;
                    car.rest = 0f;
                    // Planar speed is capped at LoosePlanarCap keeping its direction: x 400, z 300
                    // has length 500 and is scaled by 0.64 to 256 and 192.
                    float planar = Mathf.Sqrt(car.lv.x * car.lv.x + car.lv.z * car.lv.z);
                    if (planar > LoosePlanarCap)
                    {
                        float cap = LoosePlanarCap / planar;
                        car.lv.x *= cap;
                        car.lv.z *= cap;
                    }
                    car.spin = Mathf.Clamp(car.spin, -LooseSpinCap, LooseSpinCap);
                    struck++;
                }
            }
            return struck;
        }

        public static void GrabImpulse(Cruiser c, float vx, float vz, float spinAdd)
        {
            // The shared path takes the raw impulse, while the local path adds it divided by the
            // mass ratio and clamps spin.
            if (c == null) return;
            if (Shared(c))
            {
                SwingLooseCars.GoLoose(c.shell, vx, vz, spinAdd, 0f, true);
                return;
            }
            c.loose = true;
            c.state = null;
            c.speed = 0f;
            c.rest = 0f;
            float scale = 1f / CruiserMassRatio;
            c.lv.x += vx * scale;
            c.lv.z += vz * scale;
            c.spin = Mathf.Clamp(c.spin + spinAdd * scale, -LooseSpinCap, LooseSpinCap);
        }

        public static void GrabLift(Cruiser c, float dy)
        {
            if (c == null) return;
            if (Shared(c))
            {
                // The shell is taken into the loose system first if it is not held yet, so the
                // lift has something to act on.
                if (!SwingLooseCars.Holds(c.shell))
                    SwingLooseCars.GoLoose(c.shell, 0f, 0f, 0f, 0f, true);
                SwingLooseCars.AddLift(c.shell, dy);
                return;
            }
            c.loose = true;
            // Locally only vertical velocity is added; because loose is now set, the next tick
            // sends the car to StepLoose.
            c.lv.y += dy;
        }

        public static void GrabCapPlanar(Cruiser c, float max)
        {
            if (c == null) return;
            if (Shared(c))
            {
                SwingLooseCars.CapPlanar(c.shell, max);
                return;
            }
            // Same planar cap as StrikeAt; the 0.0001 floor keeps a near-still car from dividing
            // by zero.
            float planar = Mathf.Sqrt(c.lv.x * c.lv.x + c.lv.z * c.lv.z);
            if (planar > max && planar > 0.0001f)
            {
                float cap = max / planar;
                c.lv.x *= cap;
                c.lv.z *= cap;
            }
        }

        /// <summary>
        /// Null when no instance exists, not an empty list.
        /// </summary>
        public static IReadOnlyList<Cruiser> AllCruisers => _instance != null ? _instance._cars : null;

        public static bool CruiserAt(float x, float z, float pad, Cruiser skip = null)
        {
            var self = _instance;
            if (self == null) return false;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                // Only visible cruisers other than skip count.
                if (car == null || car == skip || car.root == null || !car.root.gameObject.activeSelf) continue;
                float dx = x - car.pos.x;
                float dz = z - car.pos.z;
                // Anything over 40 units away (1600 squared) is dropped before the rotated box
                // test.
                if (dx * dx + dz * dz > 1600f) continue;
                float cos = Mathf.Cos(car.yaw);
                float sin = Mathf.Sin(car.yaw);
                // The offset is turned into the car's frame, where right is (cos yaw, -sin yaw)
                // and forward (sin yaw, cos yaw); it blocks when both parts fall inside the half
                // sizes grown by pad.
                float side = dx * cos - dz * sin;
                float along = dx * sin + dz * cos;
                if (Mathf.Abs(side) < BodyW * 0.5f + pad && Mathf.Abs(along) < BodyL * 0.5f + pad)
                    return true;
            }
            return false;
        }

        static bool VehicleBlocked(Cruiser skip, float x, float z, bool cruisers = true)
        {
            // Blocked by a traffic car or van body within 9 units, and by another cruiser when
            // asked; Open leaves cruisers out because Free handles their spacing with box tests.
            if (SwingTraffic.VanCarAt(x, z, 9f, null) != null) return true;
            if (SwingVanController.VanSolidAt(x, skip.pos.y, z, 9f)) return true;
            if (cruisers && CruiserAt(x, z, 9f, skip)) return true;
            return false;
        }

        public static float NarrowGapForLane(SwingTraffic.Car c, float gap)
        {
            var self = _instance;
            if (self == null) return gap;
            // Lets a traffic car treat a cruiser in its lane as a car ahead; ownLength is the
            // traffic car's length as used here and halfLength half a cruiser's.
            float ownLength = 43.68f;
            float halfLength = 22.4f;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                if (car == null || car.root == null || !car.root.gameObject.activeSelf) continue;
                // Cruisers more than 31.36 off the lane line, 8.96 plus half a cruiser, are
                // ignored.
                if (Mathf.Abs((c.alongZ ? car.pos.x : car.pos.z) - c.lane) > 8.96f + halfLength) continue;
                // Distance along travel from the traffic car's front to the cruiser's rear: a car
                // at 100 moving +1 with a cruiser at 200 gives 100 - 21.84 - 22.4 = 55.76.
                float ahead = ((c.alongZ ? car.pos.z : car.pos.x) - c.pos) * c.dir - ownLength * 0.5f - halfLength;
                // Only cruisers from up to one own length of overlap back to 420 ahead can shorten
                // the gap, and only when nearer than the gap passed in.
                if (ahead > -ownLength && ahead < 420f && ahead < gap)
                    gap = ahead;
            }
            return gap;
        }

        static bool Shared(Cruiser c)
        {
            // True only when the car has a shell and body and the shared loose-car system is
            // running; a car not yet loose has its speed and parked flag copied to the shell
            // first, so the hand-over starts from its current motion.
            if (c == null || c.shell == null || c.root == null || SwingLooseCars.Instance == null) return false;
            if (!c.loose) Sync(c);
            return true;
        }

        static void Sync(Cruiser c)
        {
            // While loose or driven the shell's state is set elsewhere, so nothing is copied.
            if (c == null || c.shell == null || c.loose || c.driven) return;
            c.shell.vel = c.shell.speed = c.speed;
            // A car with no state counts as parked, like one parked on purpose.
            c.shell.parked = c.state == "parked" || c.state == null;
        }

        public static void OnShellLoose(Cruiser c)
        {
            // For a shell that went loose by another route: the cruiser drops its driving state
            // and rest timer just as a local strike does.
            if (c == null) return;
            c.loose = true;
            c.state = null;
            c.speed = 0f;
            c.rest = 0f;
        }

        static void StepLoose(Cruiser c, float dt)
        {
            // The strike cooldown runs down here, so a loose car can be struck again 0.3 s after
            // its last hit.
            c.struckT = Mathf.Max(0f, c.struckT - dt);
            if (c.shell != null && c.root != null && SwingLooseCars.Instance != null)
            {
                // If the shared system let go of the shell, it is handed back with the cruiser's
                // last velocity, spin and yaw.
                if (!SwingLooseCars.Holds(c.shell))
                    SwingLooseCars.ReleaseDriverless(c.shell, c.lv, c.spin, c.yaw);
                // Position and heading are read back from the transform the shared system moves;
                // heading is kept when the car points nearly straight up or down.
                c.pos = c.root.position * U;
                Vector3 forward = c.root.forward;
                forward.y = 0f;
                if (forward.sqrMagnitude > 1e-06f)
                    c.yaw = Mathf.Atan2(forward.x, forward.z);
                SwingLooseCars.ReadState(c.shell, out c.lv, out c.spin);
                // A sunk car is released, its damage forgotten and its body hidden; with state
                // null the beat or ring logic can later show it afresh.
                if (SwingLooseCars.Sunk(c.shell))
                {
                    SwingLooseCars.Release(c.shell);
                    c.loose = false;
                    c.lv = Vector3.zero;
                    c.spin = 0f;
                    c.sinkT = 0f;
                    c.rest = 0f;
                    c.speed = 0f;
                    c.state = null;
                    SwingCarDamage.Forget(c.shell);
                    SwingCarShadow.Settle(c.shell);
                    c.root.gameObject.SetActive(false);
                    return;
                }
                // After 1.2 s at rest the car is released, set upright on its yaw and parked, with
                // deploy and quiet timers reset so crew pacing starts over.
                if (SwingLooseCars.Resting(c.shell, 1.2f))
                {
                    SwingLooseCars.Release(c.shell);
                    c.lv = Vector3.zero;
                    c.spin = 0f;
                    c.loose = false;
                    c.rest = 0f;
                    c.speed = 0f;
                    c.state = "parked";
                    c.deployT = 0f;
                    c.quietT = 0f;
                    c.root.rotation = Quaternion.Euler(0f, c.yaw * Mathf.Rad2Deg, 0f);
                    SwingCarShadow.Settle(c.shell);
                }
                return;
            }

            // Local path: over water off any bridge, or already sinking, SeaStep moves the car and
            // reports when it has gone under.
            if (c.sinkT > 0f || !SwingOcean.IsLand(c.pos.x, c.pos.z) && !SwingDam.OnBridge(c.pos.x, c.pos.z))
            {
                if (SwingLooseCars.SeaStep(ref c.pos, ref c.lv, ref c.spin, ref c.sinkT, 16.32f, dt))
                {
                    c.loose = false;
                    c.lv = Vector3.zero;
                    c.spin = 0f;
                    c.sinkT = 0f;
                    c.rest = 0f;
                    c.speed = 0f;
                    c.state = null;
                    SwingCarDamage.Forget(c.shell);
                    SwingCarShadow.Settle(c.shell);
                    if (c.root) c.root.gameObject.SetActive(false);
                    return;
                }
                c.yaw += c.spin * dt;
                if (c.root)
                {
                    c.root.position = c.pos / U;
                    // The car noses down 16 degrees per second of sinking, up to 24.
                    c.root.rotation = Quaternion.Euler(Mathf.Min(c.sinkT * 16f, 24f), c.yaw * Mathf.Rad2Deg, 0f);
                    SwingCarShadow.Hug(c.shell, c.pos);
                }
                return;
            }

            // On land the car falls at LooseGravity and moves by its velocity, then is clamped to
            // the street surface.
            c.lv.y -= LooseGravity * dt;
            c.pos += c.lv * dt;
            c.yaw += c.spin * dt;
            float ground = SwingCityBoxes.StreetSurfaceHeightAt(c.pos.x, c.pos.z);
            if (c.pos.y <= ground)
            {
                c.pos.y = ground;
                // Hitting the ground turns downward speed into an 18 percent bounce: -50 becomes
                // 9.
                if (c.lv.y < 0f) c.lv.y = -c.lv.y * 0.18f;
                // Ground drag per frame: at dt 0.033 the factor is 1 - 1.9 x 0.033, about 0.937,
                // applied to planar speed and spin.
                float drag = Mathf.Max(0f, 1f - LooseDrag * dt);
                c.lv.x *= drag;
                c.lv.z *= drag;
                c.spin *= drag;
            }
            // Rest builds only while planar and vertical speeds are both under 2 and the car is
            // within 0.5 of the ground; any faster motion resets it.
            if (new Vector3(c.lv.x, 0f, c.lv.z).magnitude < 2f && Mathf.Abs(c.lv.y) < 2f && c.pos.y <= ground + 0.5f)
            {
                c.rest += dt;
                // After 0.6 s of that the car is stopped dead, and after 1.2 s it parks upright.
                if (c.rest > 0.6f)
                {
                    c.lv = Vector3.zero;
                    c.spin = 0f;
                }
                if (c.rest > 1.2f)
                {
                    c.loose = false;
                    c.rest = 0f;
                    c.speed = 0f;
                    c.state = "parked";
                    c.deployT = 0f;
                    c.quietT = 0f;
                    if (c.root)
                        c.root.rotation = Quaternion.Euler(0f, c.yaw * Mathf.Rad2Deg, 0f);
                    return;
                }
            }
            else
            {
                c.rest = 0f;
            }
            if (c.root)
            {
                c.root.position = c.pos / U;
                c.root.rotation = Quaternion.Euler(0f, c.yaw * Mathf.Rad2Deg, 0f);
                SwingCarShadow.Hug(c.shell, c.pos);
            }
        }

        public static SwingCopCars Live => _instance;
        void Awake() { _instance = this; }
        /// <summary>
        /// Only the current instance clears the static, so destroying a second component does not
        /// unhook the live one.
        /// </summary>
        void OnDestroy() { if (_instance == this) _instance = null; }

        void Start()
        {
            // Looked up once; with no director EnsureBuilt never succeeds and Update does nothing.
            _director = FindFirstObjectByType<SwingOpponentDirector>();
        }

        /// <summary>
        /// Builds the cruisers once the director has its opponents. Returns false until then.
        /// </summary>
        bool EnsureBuilt()
        {
            if (_built) return true;
            if (_director == null) return false;
            var all = _director.Opponents;
            int onFoot = SwingOpponentDirector.OnFootGridCount;
            // Needs the on-foot grid plus two crew per car: with 5 cars that is 10 opponents after
            // the grid.
            if (all == null || all.Count < onFoot + CopCarCount * 2) return false;

            for (int c = 0; c < CopCarCount; c++)
            {
                var car = BuildCruiser(c);
                // Its crew: the two opponents after the on-foot grid for this car
                for (int k = 0; k < 2; k++)
                {
                    // Crew are taken in blocks of two after the grid: with a grid of 20, car 2
                    // gets opponents 24 and 25.
                    int idx = onFoot + c * 2 + k;
                    if (idx < all.Count) car.responders.Add(all[idx]);
                }
                _cars.Add(car);
            }
            // Cars come out of BuildCruiser hidden; they are shown only when the beat spawns them
            // or an alarm rings them.
            _built = true;
            return true;
        }

        // ------------------------------------------------------------------
        // Materials and meshes
        // ------------------------------------------------------------------

        internal static Color Hex(int rgb)
        {
            // Unpacks 0xRRGGBB into 0 to 1 channels: 0xFF8000 gives (1, 0.502, 0).
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
        }

        internal static Material Mat(string n, Color c, float smooth, float metal, Color? em = null)
        {
            // Uses the built-in Standard shader, whose _Glossiness and _Metallic are its
            // smoothness and metal inputs; emission needs both the keyword and the colour.
            var mat = new Material(Shader.Find("Standard")) { name = n, color = c };
            mat.SetFloat("_Glossiness", smooth);
            mat.SetFloat("_Metallic", metal);
            if (em.HasValue)
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", em.Value);
            }
            return mat;
        }

        static Transform Box(Transform parent, string name, Material mat, float w, float h, float d, float x, float y, float z, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cube;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            // Position and size are given in pos units and divided by U, so a box 6.76 wide is one
            // Unity unit.
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localRotation = Quaternion.Euler(rx, ry, rz);
            go.transform.localScale = new Vector3(w, h, d) / U;
            return go.transform;
        }

        static Transform Cyl(Transform parent, string name, Material mat, float diam, float len, float x, float y, float z, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cylinder;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localRotation = Quaternion.Euler(rx, ry, rz);
            // The y scale is half of len, so a mesh two units tall ends up len long.
            go.transform.localScale = new Vector3(diam, len * 0.5f, diam) / U;
            return go.transform;
        }

        /// <summary>
        /// Each material is made on first read and kept in its static field.
        /// </summary>
        static Material Chrome => _chrome ?? (_chrome = Mat("CopChrome", Hex(12897234), 0.86f, 0.92f));
        static Material Tint => _tint ?? (_tint = Mat("CopGlass", Hex(2305078), 0.9f, 0.35f));
        static Material AmberLens => _amber ?? (_amber = Mat("CopAmberLens", Hex(3810312), 0.2f, 0f, Hex(16751130)));
        static Material WhiteLens => _lensW ?? (_lensW = Mat("CopWhiteLens", Hex(2763302), 0.15f, 0f, Hex(16774360)));
        static Material RedLens => _lensR ?? (_lensR = Mat("CopRedLens", Hex(2753800), 0.2f, 0f, Hex(16719926)));
        static Material Badge => _badge ?? (_badge = Mat("CopBadge", Hex(13214247), 0.35f, 0.7f));
        static Material Livery => _livery ?? (_livery = Mat("CopLivery", Hex(663373), 0.5f, 0.15f));
        static Material Rubber => _rubber ?? (_rubber = Mat("CopRubber", Hex(789774), 0.95f, 0f));
        static Material Rim => _rim ?? (_rim = Mat("CopRim", Hex(9147291), 0.3f, 0.85f));

        /// <summary>
        /// A cruiser is the traffic "cruiser" model repainted: white doors and roof,
        /// and a badge on each front door.
        /// </summary>
        Cruiser BuildCruiser(int i)
        {
            var car = new Cruiser();
            car.root = new GameObject("Cruiser_" + i).transform;
            car.root.SetParent(transform, false);

            // Takes the traffic kind tagged cruiser and gives this shell its own colour; body,
            // cockpit and seated figures come from SwingFidelityCar.
            SwingTraffic.Kind kind = default(SwingTraffic.Kind);
            foreach (SwingTraffic.Kind k in SwingTraffic.Kinds)
            {
                if (k.k == "cruiser")
                {
                    kind = k;
                    break;
                }
            }
            kind.colour = Hex(1316635);
            car.shell = new SwingTraffic.Car { root = car.root, kind = kind, cruiser = car };
            SwingFidelityCar.Build(car.shell);
            // The cockpit starts hidden; StepCabin shows it only when the camera is close.
            SwingFidelityCar.SetCockpitVisible(car.shell, false);

            var box = car.root.gameObject.AddComponent<BoxCollider>();
            // The collider is 11.872 tall in pos units, about 1.756 in Unity units, and its centre
            // at 0.878 is half that, so its bottom sits at the car's origin.
            box.size = new Vector3(kind.w, 11.872001f, kind.l) / U;
            box.center = new Vector3(0f, 0.87810653f, 0f);
            car.shell.shadow = SwingCarShadow.Attach(car.root, kind.w, kind.l);
            // The seated driver figure wears the police uniform from the start.
            SwingTrafficOccupants.DressAvatar(SwingFidelityCar.SeatedDriverTransform(car.shell), CopUniform);

            Material doorWhite = Mat("CopDoorWhite", Hex(15659508), 0.62f, 0.2f);
            Material badge = Mat("CopBadge", Hex(13214247), 0.7f, 0.8f);
            Transform headlamp = null;
            var doors = new List<Renderer>();
            // One pass over every renderer, hidden ones included, finds the light bar halves and
            // the first headlamp, and paints door skins and the roof skin white; door skins are
            // kept for the badge step.
            foreach (Renderer r in car.root.GetComponentsInChildren<Renderer>(true))
            {
                string name = r.name;
                if (name == "policeBarRed")
                    car.barRed = r.transform;
                else if (name == "policeBarBlue")
                    car.barBlue = r.transform;
                else if (name == "headlamp" && headlamp == null)
                    headlamp = r.transform;

                if (name.StartsWith("door") && name.EndsWith("Skin") || name == "roofSkinV2")
                {
                    r.sharedMaterial = doorWhite;
                    if (name.StartsWith("door"))
                        doors.Add(r);
                }
            }

            // the badge goes on the door panel nearest the headlamps on each side
            float lampZ = headlamp != null ? car.root.InverseTransformPoint(headlamp.position).z : 1f;
            // Without a headlamp the reference is z = 1 in the car's local space; each side picks
            // its own door.
            foreach (float side in new[] { -1f, 1f })
            {
                Renderer best = null;
                float bestDist = float.MaxValue;
                foreach (Renderer door in doors)
                {
                    Vector3 local = car.root.InverseTransformPoint(door.bounds.center);
                    if (Mathf.Sign(local.x) != side) continue;
                    // The door on this side whose centre is nearest the headlamp along the car's
                    // length gets the badge.
                    float dist = Mathf.Abs(local.z - lampZ);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        best = door;
                    }
                }
                if (best == null) continue;
                Vector3 at = car.root.InverseTransformPoint(best.bounds.center) * U;
                float halfWidth = Mathf.Abs(car.root.InverseTransformVector(best.bounds.extents).x) * U;
                // Bounds are in world space, so they are turned into local space and scaled by U;
                // the badge sits 0.08 outside the door's outer face and 0.6 above its centre.
                Box(car.root, "Badge", badge, 0.12f, 1.6f, 1.4f, side * (Mathf.Abs(at.x) + halfWidth + 0.08f), at.y + 0.6f, at.z);
            }

            // Hidden until first needed.
            car.root.gameObject.SetActive(false);
            return car;
        }

        // ------------------------------------------------------------------
        // The crew in their seats
        // ------------------------------------------------------------------

        void StepCabin(Cruiser c)
        {
            // Seats whose body has finished are freed so a living officer can be shown there
            // again.
            for (int s = 0; s < 2; s++)
                if (c.seatBody[s] != null && c.seatBody[s].Over)
                    c.seatBody[s] = null;
            if (c.driven) return;
            if (c.shell == null || !c.root.gameObject.activeSelf) return;
            var cam = Camera.main;
            if (cam == null) return;

            // Hysteresis: the cabin appears inside 105 Unity units and only hides past 125, so a
            // camera near the edge does not make it flicker.
            float dist = Vector3.Distance(cam.transform.position, c.root.position);
            bool show = c.cabinShown ? dist < 125f : dist < 105f;
            if (show != c.cabinShown)
            {
                // On a toggle the driver flag follows the cockpit, and the passenger flag is read
                // from whether its figure is active.
                c.cabinShown = show;
                SwingFidelityCar.SetCockpitVisible(c.shell, show);
                c.driverShown = show;
                Transform passengerFig = SwingFidelityCar.SeatedPassengerTransform(c.shell);
                c.passengerShown = passengerFig != null && passengerFig.gameObject.activeSelf;
            }
            if (!show) return;

            int aboard = Aboard(c);
            // The driver shows when seat 0 has no body and someone is aboard; the passenger needs
            // a second officer unless the driver is not shown, so one officer beside a dead driver
            // is shown as passenger.
            bool driver = c.seatBody[0] == null && aboard >= 1;
            bool passenger = c.seatBody[1] == null && aboard >= (driver ? 2 : 1);
            if (driver != c.driverShown)
            {
                c.driverShown = driver;
                SwingFidelityCar.SetSeatedDriverVisible(c.shell, driver);
            }
            if (driver)
                SeatOfficer(c, 0, SwingFidelityCar.SeatedDriverTransform(c.shell));
            // The passenger figure is built once, on first need, and dressed; passengerShown is
            // reset so the next step switches it on.
            if (passenger && !c.passengerDressed && SwingFidelityCar.EnsurePassenger(c.shell))
            {
                c.passengerDressed = true;
                SwingTrafficOccupants.DressAvatar(SwingFidelityCar.SeatedPassengerTransform(c.shell), CopUniform);
                c.passengerShown = false;
            }
            if (c.passengerDressed && passenger != c.passengerShown)
            {
                c.passengerShown = passenger;
                SwingFidelityCar.SetSeatedPassengerVisible(c.shell, passenger);
            }
            if (passenger && c.passengerDressed)
                SeatOfficer(c, 1, SwingFidelityCar.SeatedPassengerTransform(c.shell));
        }

        void SeatOfficer(Cruiser c, int which, Transform fig)
        {
            // Seats the living officer's look on the figure; it is redone only when the skin in
            // that seat changes.
            SwingOpponent officer = InSeat(c, which);
            if (officer == null || fig == null) return;
            int skin = officer.skinIdx;
            if (c.seatedSkin[which] == skin + 1) return;
            c.seatedSkin[which] = skin + 1;
            // Id 31000 + car index x 2 + seat: car 3's passenger is 31007, the same id KillInSeat
            // gives his body.
            SwingSeatedBodies.Seat(fig, c.shell, which != 0, 31000 + _cars.IndexOf(c) * 2 + which, CopUniform,
                m => m.WearPainted(0, SwingOpponentVisual.SkinTone(skin), SwingNpcWardrobe.Gear.Cap),
                SwingBystanders.Side.Officer);
        }

        static int Aboard(Cruiser c)
        {
            // Counts crew who are in the car, alive and enabled; the seat logic relies on this
            // matching InSeat's test.
            int count = 0;
            for (int i = 0; i < c.responders.Count; i++)
            {
                var officer = c.responders[i];
                if (officer != null && officer.vanPassenger && !officer.Dead && !officer.populationDisabled)
                    count++;
            }
            return count;
        }

        static SwingOpponent InSeat(Cruiser c, int seat)
        {
            // The first qualifying officer takes the driver seat; the passenger seat takes the
            // second, or the first when a body holds the driver seat.
            int wanted = seat != 0 && c.seatBody[0] == null ? 1 : 0;
            int found = 0;
            // A seat holding a body has no living officer in it.
            if (c.seatBody[seat] != null) return null;
            for (int i = 0; i < c.responders.Count; i++)
            {
                var officer = c.responders[i];
                if (officer != null && officer.vanPassenger && !officer.Dead && !officer.populationDisabled)
                {
                    if (found++ == wanted) return officer;
                }
            }
            return null;
        }

        public static bool ShootAboard(Vector3 a, Vector3 b, Vector3 vel, float holeScale, out bool killed, bool his = true, SwingOpponent by = null)
        {
            killed = false;
            var self = _instance;
            if (self == null) return false;
            // Shots from another cop that are not the player's are ignored.
            if (!his && by != null && by.faction == "cop") return false;

            Vector3 ray = b - a;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                if (car == null || car.root == null || car.shell == null || car.driven || !car.root.gameObject.activeInHierarchy) continue;
                Vector3 toCar = car.root.position - a;
                // Nearest point of segment a-b to the car's centre; only cars within 4.5 Unity
                // units of it (20.25 squared) are tested seat by seat.
                float t = ray.sqrMagnitude > 1e-08f ? Mathf.Clamp01(Vector3.Dot(toCar, ray) / ray.sqrMagnitude) : 0f;
                if ((a + ray * t - car.root.position).sqrMagnitude > 20.25f) continue;

                int seat = -1;
                float nearest = float.MaxValue;
                Vector3 hit = default(Vector3);
                for (int s = 0; s < 2; s++)
                {
                    // A seat is tested on its body when one is there and not Over, else on its
                    // seated figure but only when an officer fills that seat.
                    Transform fig = car.seatBody[s] != null
                        ? (car.seatBody[s].Over ? null : car.seatBody[s].Root)
                        : (s == 0 ? SwingFidelityCar.SeatedDriverTransform(car.shell) : SwingFidelityCar.SeatedPassengerTransform(car.shell));
                    if (fig == null) continue;
                    if (car.seatBody[s] == null && InSeat(car, s) == null) continue;
                    float along;
                    Vector3 point;
                    // Between the two seats, the one hit nearer along the shot wins.
                    if (SwingTrafficOccupants.Along(fig, a, b, out along, out point) && along < nearest)
                    {
                        nearest = along;
                        hit = point;
                        seat = s;
                    }
                }
                if (seat < 0) continue;

                // Shot direction comes from the bullet's velocity, or from the segment when it has
                // none.
                Vector3 dir = vel.sqrMagnitude > 1e-06f ? vel.normalized : ray.normalized;
                SwingSeatBody body = car.seatBody[seat];
                // A living officer is killed in his seat and becomes a body, so the same shot then
                // marks that body; a body already there just takes the hole.
                if (body == null)
                {
                    SwingOpponent officer = InSeat(car, seat);
                    Transform fig = seat == 0 ? SwingFidelityCar.SeatedDriverTransform(car.shell) : SwingFidelityCar.SeatedPassengerTransform(car.shell);
                    body = KillInSeat(car, i, seat, officer, fig, dir, hit, true, his);
                    killed = true;
                }
                if (body != null)
                    body.Shot(hit, dir, holeScale, killed, null);
                SwingTrafficOccupants.Spatter(car.shell, hit, dir);
                // Only the first car in list order that the shot reaches is hit, and the shot
                // stops there.
                return true;
            }
            return false;
        }

        static SwingSeatBody KillInSeat(Cruiser c, int i, int which, SwingOpponent o, Transform fig, Vector3 dir, Vector3 at, bool bullet, bool his = true)
        {
            // The hit direction is flattened to x and z; the 0.0001 floor keeps a straight-down
            // direction from dividing by zero.
            float flat = Mathf.Max(0.0001f, new Vector2(dir.x, dir.z).magnitude);
            SwingOpponentDamage.Hit(o, dir.x / flat, dir.z / flat, 74f, 14f, null, 9999f, !his, -1, bullet);
            int skin = o.skinIdx;
            // A body is made only when the seated figure exists; the figure is then vacated, its
            // seat skin cleared and its live figure hidden.
            SwingSeatBody body = fig == null ? null : SwingSeatBody.Begin(c.shell, fig, which == 0, 31000 + i * 2 + which, dir, at, CopUniform,
                m => m.WearPainted(0, SwingOpponentVisual.SkinTone(skin), SwingNpcWardrobe.Gear.Cap));
            if (fig != null)
                SwingSeatedBodies.Vacate(fig);
            c.seatedSkin[which] = 0;
            if (body != null)
            {
                c.seatBody[which] = body;
                if (which == 0)
                {
                    c.driverShown = false;
                    SwingFidelityCar.SetSeatedDriverVisible(c.shell, false);
                }
                else
                {
                    c.passengerShown = false;
                    SwingFidelityCar.SetSeatedPassengerVisible(c.shell, false);
                }
            }
            // Losing the driver turns the car loose and puts every other living officer aboard out
            // on foot.
            if (which == 0)
                NobodyAtTheWheel(c);
            return body;
        }

        public static void KillAboard(Cruiser c, Vector3 centre, bool his = false)
        {
            var self = _instance;
            if (self == null || c == null || c.shell == null || c.driven) return;
            int idx = self._cars.IndexOf(c);
            SwingOpponent driver = InSeat(c, 0);
            SwingOpponent passenger = InSeat(c, 1);
            // Passenger goes before driver: the driver's death sends anyone still aboard out on
            // foot through NobodyAtTheWheel, so the passenger is dealt with in his seat first.
            for (int seat = 1; seat >= 0; seat--)
            {
                SwingOpponent officer = seat == 0 ? driver : passenger;
                if (officer == null || officer.Dead) continue;
                Transform fig = seat == 0 ? SwingFidelityCar.SeatedDriverTransform(c.shell) : SwingFidelityCar.SeatedPassengerTransform(c.shell);
                // With no figure to leave a body in, the officer is first put on foot beside his
                // door and killed there.
                if (fig == null)
                    DeployOfficer(c, officer, c.responders.IndexOf(officer));
                Vector3 at = fig != null ? fig.position : c.root.position;
                Vector3 dir = at - centre;
                // Each officer is thrown away from the centre of the harm, or straight up when he
                // is on it.
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up;
                KillInSeat(c, idx, seat, officer, fig, dir, at, false, his);
            }
        }

        public static void Jolt(Cruiser c, float dv, Vector3 way, bool his)
        {
            var self = _instance;
            // Crashes under 7 m/s do nothing to the crew.
            if (self == null || c == null || c.shell == null || c.driven || c.root == null || dv < 7f) return;
            int idx = self._cars.IndexOf(c);
            if (idx < 0) return;
            SwingOpponent driver = InSeat(c, 0);
            SwingOpponent passenger = InSeat(c, 1);
            int dead = 0;
            int hurt = 0;
            for (int seat = 1; seat >= 0; seat--)
            {
                SwingOpponent officer = seat == 0 ? driver : passenger;
                if (officer == null || officer.Dead) continue;
                Transform fig = seat == 0 ? SwingFidelityCar.SeatedDriverTransform(c.shell) : SwingFidelityCar.SeatedPassengerTransform(c.shell);
                Vector3 at = fig != null ? fig.position + c.root.up * 0.5f : c.root.position + c.root.up;
                // Each officer first gets the gore lethality test at dv - 4; short of that he
                // loses up to 60 health: dv 14.5 costs 60 x 0.5 = 30, and dv 22 or more the full
                // 60.
                bool lethal = SwingCarGore.Lethal(dv - 4f);
                if (!lethal)
                {
                    float before = officer.health;
                    officer.health = Mathf.Max(0f, officer.health - 60.000004f * Mathf.Clamp01((dv - 7f) / 15f));
                    lethal = officer.health <= 0f;
                    // Hurting an officer without killing him is reported to bystanders only when
                    // it was the player's doing.
                    if (!lethal && his && officer.health < before)
                        SwingBystanders.ByHim(SwingBystanders.Side.Officer, false, false, 0.3f, "officer hurt", at);
                }
                if (lethal)
                {
                    KillOne(c, idx, seat, officer, at, way, his);
                    dead++;
                }
                else
                {
                    hurt++;
                }
            }
            if (dead + hurt > 0)
                Debug.Log(string.Format("[SWING] cops · cruiser {0}: a crash of {1:0.0} m/s — {2} of its crew dead in their seats, {3} hurt{4}",
                    idx, dv, dead, hurt, his ? " (his doing)" : ""));
        }

        static void KillOne(Cruiser c, int i, int which, SwingOpponent o, Vector3 at, Vector3 way, bool his)
        {
            Transform fig = which == 0 ? SwingFidelityCar.SeatedDriverTransform(c.shell) : SwingFidelityCar.SeatedPassengerTransform(c.shell);
            // Put on foot first when no seated figure exists, so the kill happens beside the car
            // rather than in a seat.
            if (fig == null)
                DeployOfficer(c, o, c.responders.IndexOf(o));
            // cd is zeroed before the kill, and the direction falls back to straight up when way
            // is zero.
            o.cd = 0f;
            KillInSeat(c, i, which, o, fig, way.sqrMagnitude > 1e-06f ? way.normalized : Vector3.up, fig != null ? at : c.root.position, true, his);
        }

        public static int StruckAboard(in SwingBystanders.SeatBlow b)
        {
            var self = _instance;
            // Blows aimed at one target, or that cannot reach seated people, are ignored.
            if (self == null || b.only != null || !b.Reaches(true)) return 0;

            int struck = 0;
            // Cars whose centre is more than 4.5 beyond the blow's reach are skipped.
            float near = b.reach + 4.5f;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                if (car == null || car.root == null || car.shell == null || car.driven || !car.root.gameObject.activeInHierarchy) continue;
                if (b.@not != null && car.root == b.@not) continue;
                if ((car.root.position - b.at).sqrMagnitude > near * near) continue;

                SwingOpponent driver = InSeat(car, 0);
                SwingOpponent passenger = InSeat(car, 1);
                foreach (int seat in ReachSeat)
                {
                    SwingOpponent officer = seat == 0 ? driver : passenger;
                    if (officer == null || officer.Dead) continue;
                    Transform fig = seat == 0 ? SwingFidelityCar.SeatedDriverTransform(car.shell) : SwingFidelityCar.SeatedPassengerTransform(car.shell);
                    float reach;
                    Vector3 hit;
                    // With a seated figure, reach comes from its shape; without one only a blast
                    // can reach him, measured one unit above the car's centre.
                    if (fig != null)
                    {
                        reach = SwingTrafficOccupants.Reach(fig, in b, out hit);
                    }
                    else
                    {
                        hit = car.root.position + car.root.up;
                        reach = b.harm != SwingBystanders.Harm.Blast ? -1f : b.Near(hit, 1f, false);
                    }
                    // A negative reach is a miss, and SeatReady must also accept the officer.
                    if (reach < 0f || !SwingBystanders.SeatReady(officer, in b)) continue;

                    struck++;
                    Vector3 way = b.Way(hit);
                    // Short of a lethal hit he loses ManAt(reach) x 100 health, and reaching zero
                    // kills him.
                    bool dead = b.LethalAt(reach);
                    if (!dead)
                    {
                        officer.health = Mathf.Max(0f, officer.health - b.ManAt(reach) * 100f);
                        dead = officer.health <= 0f;
                    }
                    if (dead)
                        KillOne(car, i, seat, officer, hit, way, b.his);
                    Debug.Log(string.Format("[SWING] cops · cruiser {0}: {1} on its officer in his seat — {2}", i, b.harm, dead ? "dead" : "hurt"));
                    SwingBystanders.SeatHurt(officer, in b, SwingBystanders.Side.Officer, false, dead, hit, !dead);
                }
            }
            return struck;
        }

        static void Burn(Cruiser c)
        {
            if (c == null || c.shell == null || c.driven || c.root == null || !c.root.gameObject.activeInHierarchy) return;
            // Nothing happens while at least half the engine is left; below that the fire has the
            // cabin.
            if (SwingCarFire.EngineLeft(c.shell) >= 0.5f) return;
            // Bodies in the seats are charred each frame the fire holds the cabin.
            for (int s = 0; s < 2; s++)
                SwingTrafficOccupants.Char(c.seatBody[s]);
            if (Aboard(c) == 0) return;
            bool hisFire = SwingCarFire.HisFire(c.shell);
            Debug.Log("[SWING] cops · a cruiser's fire has its cabin: its crew aboard burn to death in their seats" + (hisFire ? " (his fire)" : ""));
            // The kill centre is half a unit above and one unit behind the car's centre.
            KillAboard(c, c.root.position + c.root.up * 0.5f - c.root.forward, hisFire);
        }

        /// <summary>A dead driver at the wheel: the car stays put, and goes away once far off and unseen.</summary>
        static bool Wrecked(Cruiser c, Vector3 player)
        {
            // Only a driver body still in the seat counts; once it is Over the car drives again.
            SwingSeatBody driverBody = c.seatBody[0];
            if (driverBody == null || driverBody.Over) return false;
            c.speed = 0f;
            c.state = "parked";
            if (c.shell != null)
                SwingFidelityCar.Animate(c.shell, 0f, 0f, 0f, 0f);
            // Beyond 2200 from the player and out of sight, the wreck is hidden and its crew's
            // cover cleared; the method still returns true that tick.
            if (Flat(c.pos, player) > 2200f && SwingBystanders.HiddenFromView(c.pos + Vector3.up * 8f))
            {
                c.free = false;
                c.state = null;
                c.deployT = 0f;
                c.deployedCount = 0;
                c.root.gameObject.SetActive(false);
                for (int i = 0; i < c.responders.Count; i++)
                    SwingOpponentAI.PatrolCover.Remove(c.responders[i]);
            }
            return true;
        }

        public static int PutAllAway()
        {
            var self = _instance;
            if (self == null) return 0;
            int hidden = 0;
            foreach (Cruiser car in self._cars)
            {
                if (car == null || car.root == null || car.driven) continue;
                // Every car but the player's is reset to a hidden, empty, mended state; the
                // returned count is how many were visible.
                if (car.shell != null && SwingLooseCars.Holds(car.shell))
                    SwingLooseCars.Release(car.shell);
                car.loose = false;
                car.taken = false;
                car.free = false;
                car.state = null;
                car.speed = 0f;
                car.deployT = 0f;
                car.deployedCount = 0;
                car.lv = Vector3.zero;
                car.spin = 0f;
                car.rest = 0f;
                car.sinkT = 0f;
                car.cabinShown = false;
                // Bodies still in play are discarded and both seats cleared.
                for (int s = 0; s < car.seatBody.Length; s++)
                {
                    if (car.seatBody[s] != null && !car.seatBody[s].Over)
                        car.seatBody[s].Discard();
                    car.seatBody[s] = null;
                }
                for (int i = 0; i < car.responders.Count; i++)
                    SwingOpponentAI.PatrolCover.Remove(car.responders[i]);
                if (car.root.gameObject.activeSelf)
                {
                    car.root.gameObject.SetActive(false);
                    hidden++;
                }
                SwingCarGore.ClearCar(car.root);
                SwingBulletMark.ClearFor(car.root);
                // Refit runs after the car is hidden because it skips cars that are still active.
                Refit(car);
            }
            return hidden;
        }

        static void NobodyAtTheWheel(Cruiser c)
        {
            if (!c.loose)
            {
                float speed = c.speed;
                c.loose = true;
                c.state = null;
                c.speed = 0f;
                c.rest = 0f;
                // The car rolls on along its heading at its last speed: yaw 0 at speed 30 becomes
                // loose velocity (0, 0, 30).
                c.lv = new Vector3(Mathf.Sin(c.yaw), 0f, Mathf.Cos(c.yaw)) * speed;
                if (c.shell != null && c.root != null && SwingLooseCars.Instance != null)
                    SwingLooseCars.ReleaseDriverless(c.shell, c.lv, 0f, c.yaw);
            }
            // Every living officer still aboard gets out beside his door.
            for (int i = 0; i < c.responders.Count; i++)
            {
                var officer = c.responders[i];
                if (officer != null && officer.vanPassenger && !officer.Dead && !officer.populationDisabled)
                    DeployOfficer(c, officer, i);
            }
        }

        public static SwingTraffic.Car ShellNear(float x, float z, float pad, SwingTraffic.Car skip = null)
        {
            var self = _instance;
            SwingTraffic.Car best = null;
            float bestDist = float.MaxValue;
            float storeDist;
            // The store responders' nearest shell is the starting best, and a cruiser replaces it
            // only when nearer.
            SwingTraffic.Car store = SwingStoreResponders.ShellNear(x, z, pad, skip, out storeDist);
            if (store != null)
            {
                best = store;
                bestDist = storeDist;
            }
            if (self == null) return best;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var car = self._cars[i];
                if (car == null || car.shell == null || car.shell == skip || car.root == null || !car.root.gameObject.activeInHierarchy) continue;
                Vector3 at = car.root.position * U;
                // A cruiser is in reach when its centre, in pos units, is within half its larger
                // dimension plus pad.
                float reach = Mathf.Max(car.shell.kind.w, car.shell.kind.l) * 0.5f + pad;
                float d2 = (at.x - x) * (at.x - x) + (at.z - z) * (at.z - z);
                if (d2 < reach * reach && d2 < bestDist)
                {
                    bestDist = d2;
                    best = car.shell;
                }
            }
            return best;
        }

        // ------------------------------------------------------------------
        // The tick
        // ------------------------------------------------------------------

        void Update()
        {
            if (SwingReplay.Replaying) return;
            if (!EnsureBuilt()) return;

            // Cars whose body was destroyed elsewhere are dropped, walking backward so removal
            // skips no entry.
            for (int i = _cars.Count - 1; i >= 0; i--)
            {
                if (_cars[i] == null || _cars[i].root == null)
                {
                    Debug.LogWarning(string.Format("[SWING] cops · cruiser {0} lost its body (destroyed elsewhere) — taken off the list, the rest carry on", i));
                    _cars.RemoveAt(i);
                }
            }
            // Cabin, shell sync and fire run every frame, even for a network follower, before the
            // driving logic.
            for (int i = 0; i < _cars.Count; i++)
            {
                StepCabin(_cars[i]);
                Sync(_cars[i]);
                Burn(_cars[i]);
            }

            // Frame time is capped at 0.033 s so a hitch cannot throw a car far in one step.
            float dt = Mathf.Min(Time.deltaTime, 0.033f);
            _clock += dt;
            // A network follower stops here; the clock has already advanced so light bars keep
            // flashing.
            if (SwingNet.Following) return;

            // With no alarm, _alarmAge is held at zero so the next alarm is seen as new.
            if (!SwingOpponentAI.CrookAlarm)
            {
                _alarmAge = 0f;
                Vector3 player = PlayerSource();
                for (int i = 0; i < _cars.Count; i++)
                    StepBeat(_cars[i], i, dt, player);
                Untangle(dt);
                return;
            }

            // First alarm frame: ring flags are cleared and patrolling, pursuing or boarding cars
            // switch to responding; parked and stateless cars keep their states.
            if (_alarmAge == 0f)
            {
                for (int i = 0; i < _cars.Count; i++)
                {
                    _cars[i].ringed = false;
                    if (_cars[i].state == "patrol" || _cars[i].state == "pursue" || _cars[i].state == "board")
                        _cars[i].state = "responding";
                }
                int sent = 0;
                foreach (Cruiser k in _cars) if (k.state == "responding") sent++;
                Debug.Log(string.Format("[SWING] cops · the alarm is up at {0:0}, {1:0} m: {2} cruisers on their way to ring it", SwingOpponentAI.CrookAlarmSite.x / U, SwingOpponentAI.CrookAlarmSite.z / U, sent));
            }
            _alarmAge += dt;
            Vector3 incident = IncidentPoint();
            for (int i = 0; i < _cars.Count; i++)
                StepCar(_cars[i], i, dt, incident);
            Untangle(dt);
        }

        void StandDown(Cruiser c)
        {
            if (!c.free) return;
            if (c.root.gameObject.activeSelf && !SwingBystanders.HiddenFromView(c.pos + Vector3.up * 8f))
            {
                c.speed = 0f;
                if (c.shell != null)
                    SwingFidelityCar.Animate(c.shell, 0f, 0f, 0f, 0f);
                return;
            }
            c.free = false;
            c.state = null;
            c.deployT = 0f;
            c.deployedCount = 0;
            c.root.gameObject.SetActive(false);
            for (int i = 0; i < c.responders.Count; i++)
                SwingOpponentAI.PatrolCover.Remove(c.responders[i]);
        }

        /// <summary>The centre of the crooks near the alarm site, or the site itself.</summary>
        Vector3 IncidentPoint()
        {
            var all = _director.Opponents;
            float sumX = 0f, sumY = 0f, sumZ = 0f;
            int count = 0;
            for (int i = 0; i < all.Count; i++)
            {
                SwingOpponent o = all[i];
                // Averages the body node of each living, on-foot crook within 450 of the alarm
                // site (202500 squared), so the ring follows where they are.
                if (o.populationDisabled || o.faction != "crook" || o.vanPassenger || o.state == "dead") continue;
                Vector3 at = o.N[1].pos;
                Vector3 site = SwingOpponentAI.CrookAlarmSite;
                if ((at.x - site.x) * (at.x - site.x) + (at.z - site.z) * (at.z - site.z) > 202500f) continue;
                sumX += at.x;
                sumY += at.y;
                sumZ += at.z;
                count++;
            }
            // With none near, the site itself is used.
            if (count <= 0) return SwingOpponentAI.CrookAlarmSite;
            return new Vector3(sumX / count, sumY / count, sumZ / count);
        }

        void StepCar(Cruiser c, int idx, float dt, Vector3 incident)
        {
            // A car that is loose, or whose shell the shared system holds, is stepped as loose and
            // nothing else.
            if (!c.driven && (c.loose || c.shell != null && SwingLooseCars.Holds(c.shell)))
            {
                c.loose = true;
                StepLoose(c, dt);
                return;
            }
            // Cars the player has, cars over the water and cars with a dead driver are each
            // handled and stop here.
            if (StepHis(c)) return;
            if (OffIsland(c)) return;
            if (Wrecked(c, PlayerSource())) return;

            int active = 0;
            for (int i = 0; i < c.responders.Count; i++)
                if (!c.responders[i].populationDisabled) active++;
            // A car whose crew are all disabled stands down.
            if (active == 0)
            {
                StandDown(c);
                return;
            }
            // Cars set off staggered: car 0 at 0.8 s into the alarm, car 4 at 0.8 + 4 x 0.72 =
            // 3.68 s.
            if (_alarmAge < 0.8f + idx * 0.72f) return;

            // Each car's bearing from the incident, 72 degrees apart from 0.32 rad: car 2 sits at
            // 2.83 rad.
            float angle = idx / 5f * Mathf.PI * 2f + 0.32f;
            // A car with no state is placed on a lane about 320 out on its bearing, facing the
            // incident, mended and shown; with no spot found it tries again next frame.
            if (c.state == null)
            {
                Vector3 spot;
                if (!RingSpot(incident, angle, out spot)) return;
                c.state = "responding";
                c.deployT = 0f;
                c.deployedCount = 0;
                c.pos = spot;
                c.yaw = Mathf.Atan2(incident.x - c.pos.x, incident.z - c.pos.z);
                Refit(c);
                c.root.gameObject.SetActive(true);
            }
            c.free = true;

            // The ring closes from 178 toward 112 at 0.9 per second after the first 8 s: at 50 s
            // it is 178 - 37.8 = 140.2.
            float ring = Mathf.Max(112f, 178f - Mathf.Max(0f, _alarmAge - 8f) * 0.9f);
            // In the warehouse district it stays at least 470 out.
            if (SwingWarehouseDistrict.IsWarehouseWorld(incident.x, incident.z))
                ring = Mathf.Max(ring, 470f);
            // Odd cars stand 14 further out, and the goal is snapped to the nearest lane when
            // there is one.
            float ringX = incident.x + Mathf.Sin(angle) * (ring + (idx & 1) * 14f);
            float ringZ = incident.z + Mathf.Cos(angle) * (ring + (idx & 1) * 14f);
            SwingRoads.Lane lane = SwingRoads.NearestLane(ringX, ringZ);
            float goalX = lane.valid ? (lane.alongZ ? lane.lane : lane.pos) : ringX;
            float goalZ = lane.valid ? (lane.alongZ ? lane.pos : lane.lane) : ringZ;
            float dx = goalX - c.pos.x;
            float dz = goalZ - c.pos.z;
            float dist = Mathf.Sqrt(dx * dx + dz * dz);

            // A parked car whose spot has moved more than 13 away sets off again.
            if (c.state == "parked" && dist > 13f)
                c.state = "responding";

            if (c.state == "responding")
            {
                // Drives in slowly at 16 once any officer is out on the ring, so the car does not run
                // away from its crew; otherwise (its crew left at a stop before the alarm too) it
                // responds at 54.
                DriveTo(c, new Vector3(goalX, c.pos.y, goalZ), dt, c.deployedCount > 0 && c.ringed ? 16f : 54f);
                // It parks on arrival, within 7 and under speed 5.
                if (dist < 7f && c.speed < 5f)
                {
                    c.speed = 0f;
                    c.state = "parked";
                }
                // Only counts up while the car is nearly stopped (under 3) within 140 of its goal,
                // or keeps within 13 of it (where a parked car stays) while the spot drifts on with
                // the crooks. After 1.5 s of that it parks where it is rather than keep pushing into
                // a blocked spot or trail one that moves.
                c.goalT = c.speed < 3f && dist < 140f || dist < 13f ? c.goalT + dt : 0f;
                if (c.goalT > 1.5f)
                {
                    c.speed = 0f;
                    c.state = "parked";
                    c.goalT = 0f;
                }
                if (c.state == "parked")
                {
                    c.ringed = true;
                    Debug.Log(string.Format("[SWING] cops · {0} parks on the ring, {1:0} m from the incident", c.root.name, Flat(c.pos, incident) / U));
                }
            }
            else
            {
                c.speed = 0f;
            }

            // While parked, the crew are let out one at a time.
            if (c.state == "parked")
            {
                c.deployT += dt;
                DeployAboard(c);
            }

            // The car sits on the street surface and its body follows pos and yaw each step.
            c.pos.y = SwingCityBoxes.StreetSurfaceHeightAt(c.pos.x, c.pos.z);
            c.root.position = c.pos / U;
            c.root.rotation = Quaternion.Euler(0f, c.yaw * Mathf.Rad2Deg, 0f);
            if (c.shell != null)
                SwingFidelityCar.Animate(c.shell, 0f, c.speed, 0f, dt);
            Lightbar(c);

            // Its crew may use the car as cover once it is on duty and someone has got out.
            var cover = new SwingOpponentAI.CoverAnchor
            {
                ready = c.free && c.deployedCount > 0,
                pos = c.pos,
                yaw = c.yaw,
                halfW = BodyW * 0.5f,
                halfL = BodyL * 0.5f
            };
            for (int i = 0; i < c.responders.Count; i++)
                SwingOpponentAI.PatrolCover[c.responders[i]] = cover;
        }

        // ------------------------------------------------------------------
        // Taken by the player
        // ------------------------------------------------------------------

        public static void Commandeer(Cruiser c)
        {
            if (c == null) return;
            c.driven = true;
            c.taken = true;
            c.loose = false;
            c.speed = 0f;
            c.state = "parked";
            // Bodies still in the seats are thrown out of the doors, driver to the left and
            // passenger to the right.
            for (int seat = 0; seat < 2; seat++)
            {
                SwingSeatBody body = c.seatBody[seat];
                c.seatBody[seat] = null;
                if (body != null && !body.Over && c.shell != null)
                {
                    Vector3 side = seat == 0 ? -c.root.right : c.root.right;
                    body.Eject(SwingTrafficOccupants.OutOfTheSeat(c.shell, body, side), Vector3.zero, side, 20f, 7f);
                }
            }
            if (c.shell != null)
                SwingFidelityCar.SetSeatedPassengerVisible(c.shell, false);
            c.passengerShown = false;
            if (c.shell != null)
                SwingSeatedBodies.Vacate(SwingFidelityCar.SeatedPassengerTransform(c.shell));
            c.seatedSkin[0] = c.seatedSkin[1] = 0;
            // The driver figure's uniform is taken off while the player drives; Relinquish puts it
            // back.
            if (c.shell != null)
                SwingTrafficOccupants.UndressAvatar(SwingFidelityCar.SeatedDriverTransform(c.shell));
            // Each living officer aboard is put out on foot, and no crew member keeps the car as
            // cover.
            for (int i = 0; i < c.responders.Count; i++)
            {
                var officer = c.responders[i];
                if (officer != null && officer.vanPassenger && !officer.Dead && !officer.populationDisabled)
                    DeployOfficer(c, officer, i);
                if (officer != null)
                    SwingOpponentAI.PatrolCover.Remove(officer);
            }
            Debug.Log("[SWING] cops · he took " + c.root.name);
        }

        public static void Relinquish(Cruiser c)
        {
            if (c == null) return;
            // taken stays set, so StepHis keeps the car where he left it until it is far and
            // unseen.
            c.driven = false;
            c.speed = 0f;
            c.loose = false;
            c.cabinShown = false;
            if (c.shell != null)
                SwingTrafficOccupants.DressAvatar(SwingFidelityCar.SeatedDriverTransform(c.shell), CopUniform);
            if (c.root != null)
            {
                // Position and heading are read back from wherever the player left the body.
                c.pos = c.root.position * U;
                c.yaw = c.root.eulerAngles.y * Mathf.Deg2Rad;
            }
        }

        bool StepHis(Cruiser c)
        {
            // While driven, the cruiser only mirrors its transform and flashes its bar; no beat or
            // ring logic runs.
            if (c.driven)
            {
                c.pos = c.root.position * U;
                c.yaw = c.root.eulerAngles.y * Mathf.Deg2Rad;
                c.speed = 0f;
                Lightbar(c);
                return true;
            }
            if (!c.taken) return false;
            // A car he left is held until it is over 3000 from the player and out of sight, then
            // hidden and freed; returning false lets the caller carry on with the hidden car.
            if (Flat(c.pos, PlayerSource()) > 3000f && SwingBystanders.HiddenFromView(c.pos + Vector3.up * 8f))
            {
                c.taken = false;
                c.state = null;
                c.speed = 0f;
                c.root.gameObject.SetActive(false);
                return false;
            }
            return true;
        }

        public static void Report(Vector3 at)
        {
            // Only the newest report and its time are kept.
            _report = at;
            _reportAt = Time.time;
        }

        Vector3 PlayerSource()
        {
            // The player's transform is looked up until found and then cached; with no player the
            // origin is used.
            if (_playerT == null)
            {
                var motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (motor != null) _playerT = motor.transform;
            }
            if (!_playerT) return Vector3.zero;
            return _playerT.position * U;
        }

        // ------------------------------------------------------------------
        // The beat: patrol, pursue, park, board
        // ------------------------------------------------------------------

        void StepBeat(Cruiser c, int idx, float dt, Vector3 player)
        {
            if (!c.driven && (c.loose || c.shell != null && SwingLooseCars.Holds(c.shell)))
            {
                c.loose = true;
                StepLoose(c, dt);
                return;
            }
            if (StepHis(c)) return;
            if (OffIsland(c)) return;
            if (Wrecked(c, player)) return;

            int active = 0;
            for (int i = 0; i < c.responders.Count; i++)
                if (!c.responders[i].populationDisabled) active++;
            if (active == 0)
            {
                StandDown(c);
                return;
            }

            bool shown = c.root.gameObject.activeSelf;
            // A car with no state, hidden, or left responding from an alarm restarts its patrol; a
            // hidden car first needs a spawn spot out of sight.
            if (c.state == null || !shown || c.state == "responding")
            {
                if (!shown && !SpawnNear(c, player)) return;
                c.state = "patrol";
                c.goalT = 0f;
                c.free = true;
                PickGoal(c, player);
            }

            float toPlayer = Flat(c.pos, player);
            if (c.state == "patrol")
            {
                // A patrolling car over 2200 away and out of view is hidden so it can be respawned
                // nearer.
                if (toPlayer > 2200f && SwingBystanders.HiddenFromView(c.pos + Vector3.up * 8f))
                {
                    c.root.gameObject.SetActive(false);
                    return;
                }
                c.goalT += dt;
                // A new goal is picked on arriving within 24 or after 30 s.
                if (Flat(c.pos, c.goal) < 24f || c.goalT > 30f)
                    PickGoal(c, player);
                DriveTo(c, c.goal, dt, 34f);
                c.scanT -= dt;
                if (c.scanT <= 0f)
                {
                    c.scanT = 0.3f;
                    // A random traffic stop needs the player 150 to 1000 away, the cooldown passed
                    // and the car in view, then a 2 percent roll per 0.3 s scan, about once in 15
                    // s while those hold.
                    if (toPlayer < 1000f && toPlayer > 150f && Time.time > c.nextStopAt && Random.value < 0.02f
                        && !SwingBystanders.HiddenFromView(c.pos + Vector3.up * 8f))
                    {
                        c.nextStopAt = Time.time + Random.Range(70f, 140f);
                        c.speed = 0f;
                        c.state = "parked";
                        c.deployT = 0f;
                        c.quietT = -16f;
                        c.hasHeard = false;
                    }
                    // A crook in sight overrides a stop just decided in the same scan.
                    SwingOpponent crook = SpotCrook(c);
                    if (crook != null)
                    {
                        c.chase = crook;
                        c.hasHeard = false;
                        c.state = "pursue";
                    }
                    else if (_report.HasValue && Time.time - _reportAt < 20f && Flat(c.pos, _report.Value) < 800f && NearestToReport(c))
                    {
                        // A fresh report within 800 sends this car only when no other visible
                        // patrolling car is nearer, and the report is used up.
                        c.chase = null;
                        c.heard = _report.Value;
                        c.hasHeard = true;
                        c.state = "pursue";
                        _report = null;
                    }
                }
            }
            else if (c.state == "pursue")
            {
                // The chase stays live while the crook is enabled, present, alive and not riding
                // in a van; a heard report is followed even without one.
                bool live = c.chase != null && !c.chase.populationDisabled && !c.chase.corpseRemoved && c.chase.state != "dead" && !c.chase.vanPassenger;
                if (!live && !c.hasHeard)
                {
                    c.state = "patrol";
                    PickGoal(c, player);
                }
                else
                {
                    // The target is snapped onto the nearest lane so the car drives the road
                    // rather than straight at it.
                    Vector3 target = live ? c.chase.anchor : c.heard;
                    if (live) c.hasHeard = false;
                    SwingRoads.Lane lane = SwingRoads.NearestLane(target.x, target.z);
                    Vector3 road = lane.valid
                        ? new Vector3(lane.alongZ ? lane.lane : lane.pos, target.y, lane.alongZ ? lane.pos : lane.lane)
                        : target;
                    DriveTo(c, road, dt, 58f);
                    float toTarget = Flat(c.pos, target);
                    c.goalT += dt;
                    // It parks within 80 of the target, within 10 of the road point, or when stuck
                    // after 6 s under speed 3 within 150.
                    if (toTarget < 80f || Flat(c.pos, road) < 10f || c.goalT > 6f && c.speed < 3f && toTarget < 150f)
                    {
                        c.speed = 0f;
                        c.state = "parked";
                        c.deployT = 0f;
                        c.quietT = 0f;
                        c.hasHeard = false;
                    }
                    // Once goalT passes 45 the car gives up and patrols again.
                    if (c.goalT > 45f)
                    {
                        c.state = "patrol";
                        PickGoal(c, player);
                    }
                }
            }
            else if (c.state == "parked")
            {
                c.speed = 0f;
                c.deployT += dt;
                DeployAboard(c);
                // Any crook within 320 keeps the quiet timer at zero; 6 s without one sends the
                // car to board.
                bool crookNear = SwingOpponentAI_NearestCrook(c.pos, 320f) != null;
                c.quietT = crookNear ? 0f : c.quietT + dt;
                if (c.quietT > 6f)
                {
                    c.state = "board";
                    c.boardT = 0f;
                }
            }
            else if (c.state == "board")
            {
                c.speed = 0f;
                c.boardT += dt;
                bool waiting = false;
                // From forward and right, each officer walks to a door point 9 to his side and 2
                // behind the centre.
                float fwdX = Mathf.Sin(c.yaw);
                float fwdZ = Mathf.Cos(c.yaw);
                float rightX = Mathf.Cos(c.yaw);
                float rightZ = -Mathf.Sin(c.yaw);
                for (int s = 0; s < c.responders.Count; s++)
                {
                    SwingOpponent officer = c.responders[s];
                    if (officer.populationDisabled || officer.vanPassenger || officer.Dead || officer.corpseRemoved) continue;
                    // An officer doing anything other than standing keeps the car waiting.
                    if (officer.state != "stand")
                    {
                        waiting = true;
                        continue;
                    }
                    float side = s == 0 ? -1f : 1f;
                    Vector3 toDoor = new Vector3(c.pos.x + rightX * side * 9f - fwdX * 2f, c.pos.y, c.pos.z + rightZ * side * 9f - fwdZ * 2f) - officer.anchor;
                    toDoor.y = 0f;
                    float gap = toDoor.magnitude;
                    // Within 3 of his door he is back aboard and stops.
                    if (gap < 3f)
                    {
                        officer.vanPassenger = true;
                        officer.returning = false;
                        officer.moveSpeed = 0f;
                    }
                    else
                    {
                        waiting = true;
                        officer.returning = true;
                        officer.forward = toDoor / gap;
                        officer.moveSpeed = 22f;
                        // He walks at 22 per second, x and z checked separately so a blocked axis
                        // still lets him slide along the other.
                        Vector3 step = officer.forward * Mathf.Min(gap, 22f * dt);
                        if (!SwingOpponentAI.FootBlocked(officer.anchor.x + step.x, officer.anchor.z, officer.anchor.y, officer.anchor.x, officer.anchor.z))
                            officer.anchor.x += step.x;
                        if (!SwingOpponentAI.FootBlocked(officer.anchor.x, officer.anchor.z + step.z, officer.anchor.y, officer.anchor.x, officer.anchor.z))
                            officer.anchor.z += step.z;
                        officer.anchor.y = SwingCityBoxes.StreetSurfaceHeightAt(officer.anchor.x, officer.anchor.z);
                        SwingOpponentPose.Write(officer, 1f);
                    }
                }
                // A crook coming near stops boarding and the car parks again; otherwise it patrols
                // once everyone is aboard or after 25 s.
                if (SwingOpponentAI_NearestCrook(c.pos, 320f) != null)
                {
                    c.state = "parked";
                    ReleaseReturning(c);
                }
                else if (!waiting || c.boardT > 25f)
                {
                    ReleaseReturning(c);
                    c.deployedCount = 0;
                    c.deployT = 0f;
                    c.state = "patrol";
                    PickGoal(c, player);
                }
            }

            c.pos.y = SwingCityBoxes.StreetSurfaceHeightAt(c.pos.x, c.pos.z);
            c.root.position = c.pos / U;
            c.root.rotation = Quaternion.Euler(0f, c.yaw * Mathf.Rad2Deg, 0f);
            if (c.shell != null)
                SwingFidelityCar.Animate(c.shell, 0f, c.speed, 0f, dt);
            // The bar flashes while pursuing or parked and glows dim otherwise.
            if (c.state == "pursue" || c.state == "parked")
            {
                Lightbar(c);
            }
            else
            {
                Emissive(c.barRed, Hex(16719926), 0.06f);
                Emissive(c.barBlue, Hex(3833087), 0.06f);
            }

            // On the beat the car is offered as cover only while parked with its crew out.
            var cover = new SwingOpponentAI.CoverAnchor
            {
                ready = c.free && c.state == "parked" && c.deployedCount > 0,
                pos = c.pos,
                yaw = c.yaw,
                halfW = BodyW * 0.5f,
                halfL = BodyL * 0.5f
            };
            for (int i = 0; i < c.responders.Count; i++)
                SwingOpponentAI.PatrolCover[c.responders[i]] = cover;
        }

        static void ReleaseReturning(Cruiser c)
        {
            // Stops any officer still walking back to the car.
            foreach (SwingOpponent officer in c.responders)
            {
                if (officer.returning)
                {
                    officer.returning = false;
                    officer.moveSpeed = 0f;
                }
            }
        }

        /// <summary>Lets the crew out one by one while the car stands.</summary>
        static void DeployAboard(Cruiser c)
        {
            // One more officer is allowed out every 0.58 s after the first 0.45 s: at deployT 0
            // one may leave, at 1.03 two.
            int allowed = Mathf.FloorToInt(Mathf.Max(0f, c.deployT - 0.45f) / 0.58f) + 1;
            int outside = 0;
            for (int i = 0; i < c.responders.Count; i++)
            {
                SwingOpponent officer = c.responders[i];
                // Those already out count toward the allowance, and the loop stops once it is
                // reached.
                if (!officer.vanPassenger)
                {
                    outside++;
                }
                else if (!officer.populationDisabled && !officer.Dead)
                {
                    if (outside >= allowed) break;
                    DeployOfficer(c, officer, i);
                    outside++;
                }
            }
            // deployedCount only rises here; boarding and putting the car away reset it.
            c.deployedCount = Mathf.Max(c.deployedCount, outside);
        }

        SwingOpponent SwingOpponentAI_NearestCrook(Vector3 at, float range)
        {
            var all = _director.Opponents;
            SwingOpponent best = null;
            float bestD2 = range * range;
            for (int i = 0; i < all.Count; i++)
            {
                SwingOpponent o = all[i];
                // Living, on-foot, upright crooks only, nearest on x and z within range.
                if (o.populationDisabled || o.faction != "crook" || o.vanPassenger || o.corpseRemoved || o.state == "dead" || o.state == "ragdoll") continue;
                float d2 = (o.anchor.x - at.x) * (o.anchor.x - at.x) + (o.anchor.z - at.z) * (o.anchor.z - at.z);
                if (d2 < bestD2)
                {
                    bestD2 = d2;
                    best = o;
                }
            }
            return best;
        }

        SwingOpponent SpotCrook(Cruiser c)
        {
            SwingOpponent crook = SwingOpponentAI_NearestCrook(c.pos, 230f);
            if (crook == null) return null;
            // A crook within 230 counts only if a line from 8 above the car reaches his body node,
            // or 9 above his anchor when he has no nodes.
            Vector3 eye = c.pos + Vector3.up * 8f;
            Vector3 body = crook.N != null ? crook.N[1].pos : crook.anchor + Vector3.up * 9f;
            if (!SwingBullets.ClearLine(eye, body)) return null;
            return crook;
        }

        bool NearestToReport(Cruiser c)
        {
            // Only a strictly nearer visible patrolling car vetoes, so on a tie both cars stay
            // eligible.
            float mine = Flat(c.pos, _report.Value);
            foreach (Cruiser other in _cars)
            {
                if (other != c && other.state == "patrol" && other.root.gameObject.activeSelf && Flat(other.pos, _report.Value) < mine)
                    return false;
            }
            return true;
        }

        static float Flat(Vector3 a, Vector3 b)
        {
            // Distance on the ground plane, ignoring height.
            return Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
        }

        static bool OffIsland(Cruiser c)
        {
            // Hidden cars and cars on land or a bridge are left alone; a visible car over the
            // water is hidden with its state cleared.
            if (c.root == null || !c.root.gameObject.activeSelf || SwingOcean.IsLand(c.pos.x, c.pos.z) || SwingDam.OnBridge(c.pos.x, c.pos.z))
                return false;
            c.state = null;
            c.speed = 0f;
            c.root.gameObject.SetActive(false);
            return true;
        }

        static bool RingSpot(Vector3 incident, float a0, out Vector3 at)
        {
            at = default(Vector3);
            // Tries twelve bearings 30 degrees apart from a0, each 320 out, and takes the first
            // lane point on land, open to cars and not blocked.
            for (int i = 0; i < 12; i++)
            {
                float angle = a0 + i * (Mathf.PI / 6f);
                SwingRoads.Lane lane = SwingRoads.NearestLane(incident.x + Mathf.Sin(angle) * 320f, incident.z + Mathf.Cos(angle) * 320f);
                if (!lane.valid) continue;
                float x = lane.alongZ ? lane.lane : lane.pos;
                float z = lane.alongZ ? lane.pos : lane.lane;
                if (SwingOcean.IsLand(x, z) && SwingRoads.RoadAllowed(x, z, 9f) && !SwingVan.PointBlocked(x, z, 6f))
                {
                    at = new Vector3(x, SwingCityBoxes.StreetSurfaceHeightAt(x, z), z);
                    return true;
                }
            }
            return false;
        }

        static bool LanePoint(Vector3 player, float minD, float maxD, bool hidden, out Vector3 at, out float yaw)
        {
            at = default(Vector3);
            yaw = 0f;
            // Up to 20 random tries at a random bearing and a distance between minD and maxD, each
            // snapped to the nearest lane; warehouse lanes are never used.
            for (int i = 0; i < 20; i++)
            {
                float angle = Random.value * Mathf.PI * 2f;
                float dist = Random.Range(minD, maxD);
                SwingRoads.Lane lane = SwingRoads.NearestLane(player.x + Mathf.Sin(angle) * dist, player.z + Mathf.Cos(angle) * dist);
                if (!lane.valid) continue;
                float x = lane.alongZ ? lane.lane : lane.pos;
                float z = lane.alongZ ? lane.pos : lane.lane;
                if (!SwingRoads.RoadAllowed(x, z, 9f) || SwingVan.PointBlocked(x, z, 6f) || SwingWarehouseDistrict.IsWarehouseWorld(x, z)) continue;
                float y = SwingCityBoxes.StreetSurfaceHeightAt(x, z);
                if (!hidden || SwingBystanders.HiddenFromView(new Vector3(x, y + 8f, z)))
                {
                    at = new Vector3(x, y, z);
                    // Faces along the lane's travel: along z, dir up gives yaw 0 and down PI;
                    // along x, plus or minus PI/2.
                    yaw = lane.alongZ
                        ? (lane.dir >= 0f ? 0f : Mathf.PI)
                        : (lane.dir >= 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f);
                    return true;
                }
            }
            return false;
        }

        static bool SpawnNear(Cruiser c, Vector3 player)
        {
            Vector3 at;
            float yaw;
            // Spawns 320 to 620 from the player out of sight, and not within Gap of another
            // cruiser.
            if (!LanePoint(player, 320f, 620f, true, out at, out yaw)) return false;
            if (Clearance(c, at.x, at.z, yaw) < 0f) return false;
            c.pos = at;
            c.yaw = yaw;
            c.speed = 0f;
            c.deployT = 0f;
            c.deployedCount = 0;
            Refit(c);
            c.root.gameObject.SetActive(true);
            return true;
        }

        /// <summary>Mends a put-away car's damage and glass before it is shown again.</summary>
        static void Refit(Cruiser c)
        {
            // Only hidden cars are mended, so a car on screen is never repaired in view.
            if (c.root == null || c.root.gameObject.activeSelf) return;
            if (c.shell != null)
                SwingCarDamage.Forget(c.shell);
            SwingCarGlass.RestoreAll(c.root);
        }

        static void PickGoal(Cruiser c, Vector3 player)
        {
            c.goalT = 0f;
            Vector3 at;
            float yaw;
            // Goals may be in view and lie 120 to 520 from the player; with no lane point found
            // the car heads for the player.
            if (LanePoint(player, 120f, 520f, false, out at, out yaw))
            {
                c.goal = at;
                return;
            }
            c.goal = player;
        }

        static void DriveTo(Cruiser c, Vector3 goal, float dt, float top)
        {
            float dx = goal.x - c.pos.x;
            float dz = goal.z - c.pos.z;
            float dist = Mathf.Sqrt(dx * dx + dz * dz);
            // With every heading shut the car keeps turning right at 1.1 rad/s; otherwise it turns
            // toward the best open heading by a fraction min(1, 2.2 dt) of the wrapped difference.
            float? heading = HuntHeading(c, new Vector3(goal.x, c.pos.y, goal.z));
            if (!heading.HasValue)
                Turn(c, c.yaw + dt * 1.1f);
            else
                Turn(c, c.yaw + Mathf.Atan2(Mathf.Sin(heading.Value - c.yaw), Mathf.Cos(heading.Value - c.yaw)) * Mathf.Min(1f, dt * 2.2f));
            // Atan2 of sine and cosine wraps the heading error into -PI to PI; with no heading the
            // error counts as PI.
            float off = !heading.HasValue ? Mathf.PI : Mathf.Abs(Mathf.Atan2(Mathf.Sin(heading.Value - c.yaw), Mathf.Cos(heading.Value - c.yaw)));
            // Target speed tapers to zero 6 from the goal and drops to 48 percent when more than
            // 0.75 rad off: dist 30 with top 54 gives 30, or 14.4 when off by 1 rad.
            float want = Mathf.Min(top, Mathf.Max(0f, (dist - 6f) * 1.25f)) * (off > 0.75f ? 0.48f : 1f);
            // Speed eases toward the target, braking at 3.4 per second and speeding up at 1.7.
            c.speed += (want - c.speed) * Mathf.Min(1f, dt * (want < c.speed ? 3.4f : 1.7f));
            float nx = c.pos.x + Mathf.Sin(c.yaw) * c.speed * dt;
            float nz = c.pos.z + Mathf.Cos(c.yaw) * c.speed * dt;
            Step(c, nx, nz, dt);
        }

        /// <summary>Separating-axis gap between two cruiser boxes; negative when they overlap.</summary>
        static float Apart(float ax, float az, float ay, float bx, float bz, float by, out float nx, out float nz)
        {
            // Tests four axes, each car's right and forward; a box's reach on an axis is halfW
            // times its right projection plus halfL times its forward one.
            float dx = bx - ax;
            float dz = bz - az;
            float cosA = Mathf.Cos(ay);
            float sinA = Mathf.Sin(ay);
            float cosB = Mathf.Cos(by);
            float sinB = Mathf.Sin(by);
            float halfW = BodyW * 0.5f;
            float halfL = BodyL * 0.5f;
            float best = float.NegativeInfinity;
            nx = 0f;
            nz = 1f;
            for (int axis = 0; axis < 4; axis++)
            {
                float ux, uz;
                if (axis == 0) { ux = cosA; uz = -sinA; }
                else if (axis == 1) { ux = sinA; uz = cosA; }
                else if (axis == 2) { ux = cosB; uz = -sinB; }
                else { ux = sinB; uz = cosB; }
                float reachA = halfW * Mathf.Abs(cosA * ux - sinA * uz) + halfL * Mathf.Abs(sinA * ux + cosA * uz);
                float reachB = halfW * Mathf.Abs(cosB * ux - sinB * uz) + halfL * Mathf.Abs(sinB * ux + cosB * uz);
                float along = dx * ux + dz * uz;
                // The largest gap over the axes decides, with the normal pointing from A to B: two
                // cars at yaw 0 side by side 20 apart score 20 - 9.072 - 9.072 = 1.856.
                float gap = Mathf.Abs(along) - reachA - reachB;
                if (gap > best)
                {
                    best = gap;
                    nx = along >= 0f ? ux : -ux;
                    nz = along >= 0f ? uz : -uz;
                }
            }
            return best;
        }

        static float Clearance(Cruiser c, float x, float z, float yaw)
        {
            var self = _instance;
            float best = 999f;
            if (self == null) return best;
            for (int i = 0; i < self._cars.Count; i++)
            {
                var other = self._cars[i];
                if (other == null || other == c || other.root == null || !other.root.gameObject.activeSelf) continue;
                float dx = other.pos.x - x;
                float dz = other.pos.z - z;
                // Only active cruisers within a diagonal plus Gap are tested; with none near, 999
                // comes back.
                float reach = Diag + Gap + 1f;
                if (dx * dx + dz * dz > reach * reach) continue;
                float nx, nz;
                best = Mathf.Min(best, Apart(x, z, yaw, other.pos.x, other.pos.z, other.yaw, out nx, out nz) - Gap);
            }
            return best;
        }

        static bool Free(Cruiser c, float x, float z, float yaw)
        {
            float clearance = Clearance(c, x, z, yaw);
            // A pose is allowed if it keeps Gap from every cruiser or, when already too close, if
            // it improves clearance, so tangled cars can still ease apart.
            return clearance >= 0f || clearance > Clearance(c, c.pos.x, c.pos.z, c.yaw) + 0.001f;
        }

        static void Turn(Cruiser c, float yaw)
        {
            // A turn that would swing the body too near another cruiser is refused and the yaw
            // kept.
            if (Free(c, c.pos.x, c.pos.z, yaw))
                c.yaw = yaw;
        }

        static bool Open(Cruiser c, float x, float z)
        {
            return SwingRoads.RoadAllowed(x, z, 9f) && !SwingVan.PointBlocked(x, z, 5f) && !VehicleBlocked(c, x, z, false);
        }

        static void Step(Cruiser c, float nx, float nz, float dt)
        {
            bool open = Open(c, nx, nz);
            // Open road but too close to another cruiser stops the car. Road closed on one axis
            // only (a kerb its heading cuts across at a corner) lets it slide along the other;
            // closed on both, it slows and turns right to search.
            if (open && Free(c, nx, nz, c.yaw))
            {
                c.pos.x = nx;
                c.pos.z = nz;
                return;
            }
            if (open)
            {
                c.speed = 0f;
                return;
            }
            if (Open(c, nx, c.pos.z) && Free(c, nx, c.pos.z, c.yaw))
            {
                c.pos.x = nx;
                return;
            }
            if (Open(c, c.pos.x, nz) && Free(c, c.pos.x, nz, c.yaw))
            {
                c.pos.z = nz;
                return;
            }
            // Closed on both axes: speed falls to 35 percent and the car turns right at 1.4 rad/s.
            c.speed *= 0.35f;
            Turn(c, c.yaw + dt * 1.4f);
        }

        /// <summary>Pushes overlapping cruisers apart, sharing the push between those that may move.</summary>
        void Untangle(float dt)
        {
            for (int i = 0; i < _cars.Count; i++)
            {
                var first = _cars[i];
                if (first == null || first.root == null || !first.root.gameObject.activeSelf) continue;
                for (int j = i + 1; j < _cars.Count; j++)
                {
                    var second = _cars[j];
                    if (second == null || second.root == null || !second.root.gameObject.activeSelf) continue;
                    float dx = second.pos.x - first.pos.x;
                    float dz = second.pos.z - first.pos.z;
                    // Each pair is tested once; pairs further apart than a diagonal cannot touch.
                    if (dx * dx + dz * dz > Diag * Diag) continue;
                    float nx, nz;
                    float gap = Apart(first.pos.x, first.pos.z, first.yaw, second.pos.x, second.pos.z, second.yaw, out nx, out nz);
                    if (gap >= 0f) continue;
                    bool moveFirst = Movable(first);
                    bool moveSecond = Movable(second);
                    if (!moveFirst && !moveSecond) continue;
                    // Push covers the overlap plus Gap but no more than UntangleSpeed x dt:
                    // overlap 2 at dt 0.02 gives min(5, 1.2) = 1.2, split 0.6 each when both may
                    // move.
                    float push = Mathf.Min(-gap + Gap, UntangleSpeed * dt);
                    float firstPart = moveFirst ? (moveSecond ? push * 0.5f : push) : 0f;
                    // The first car moves against the normal and the second along it; if the first
                    // is blocked its share passes to the second, and if the second is blocked the
                    // first takes the rest.
                    if (firstPart > 0f && !Shift(first, -nx * firstPart, -nz * firstPart))
                        firstPart = 0f;
                    float secondPart = moveSecond ? push - firstPart : 0f;
                    if (secondPart > 0f && !Shift(second, nx * secondPart, nz * secondPart) && moveFirst && firstPart < push)
                        Shift(first, -nx * (push - firstPart), -nz * (push - firstPart));
                }
            }
        }

        static bool Movable(Cruiser c)
        {
            // Cars the player has or had, and loose cars, are not pushed; only the other car of
            // the pair moves.
            return !c.driven && !c.taken && !c.loose;
        }

        static bool Shift(Cruiser c, float x, float z)
        {
            float nx = c.pos.x + x;
            float nz = c.pos.z + z;
            // A push off the road or into a van is refused; an accepted one moves the body at
            // once.
            if (!SwingRoads.RoadAllowed(nx, nz, 9f) || SwingVan.PointBlocked(nx, nz, 5f)) return false;
            c.pos.x = nx;
            c.pos.z = nz;
            c.pos.y = SwingCityBoxes.StreetSurfaceHeightAt(nx, nz);
            c.root.position = c.pos / U;
            return true;
        }

        /// <summary>The best open heading toward the target from a fan of probes, or null when all are shut.</summary>
        static float? HuntHeading(Cruiser c, Vector3 target)
        {
            float direct = Mathf.Atan2(target.x - c.pos.x, target.z - c.pos.z);
            float? best = null;
            float bestScore = float.NegativeInfinity;
            // Probes run inside a HoldStill scope of radius 97 round the car.
            using (SwingTraffic.HoldStill(c.pos.x, c.pos.z, 97f))
            {
                for (int i = 0; i < Fan.Length; i++)
                {
                    float offset = Fan[i];
                    float heading = direct + offset;
                    float sin = Mathf.Sin(heading);
                    float cos = Mathf.Cos(heading);
                    float clear = 0f;
                    // Probes at 18, 36, 54, 72 and 90 along each heading; clear is the furthest
                    // reached before the first blocked one.
                    for (float r = 18f; r <= 96f; r += 18f)
                    {
                        float px = c.pos.x + sin * r;
                        float pz = c.pos.z + cos * r;
                        if (!SwingRoads.RoadAllowed(px, pz, 9f) || SwingVan.PointBlocked(px, pz, 6f) || VehicleBlocked(c, px, pz, true))
                            break;
                        clear = r;
                    }
                    // A heading blocked at the first probe is dropped.
                    if (clear < 18f) continue;
                    float turn = Mathf.Abs(Mathf.Atan2(Mathf.Sin(heading - c.yaw), Mathf.Cos(heading - c.yaw)));
                    // Score trades distance clear against leaving the direct line and turning from
                    // the current yaw: straight at the target, clear 90 with a 0.5 rad turn,
                    // scores 79.
                    float score = clear - Mathf.Abs(offset) * 26f - turn * 22f;
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = heading;
                    }
                }
            }
            return best;
        }

        /// <summary>Puts an officer on foot beside his door, just behind the front of the car.</summary>
        static void DeployOfficer(Cruiser c, SwingOpponent o, int slot)
        {
            float yaw = c.yaw;
            float fwdX = Mathf.Sin(yaw);
            float fwdZ = Mathf.Cos(yaw);
            float rightX = Mathf.Cos(yaw);
            float rightZ = -Mathf.Sin(yaw);
            // Slot 0 stands on the left, any other slot on the right.
            float side = slot != 0 ? 1f : -1f;
            // Distance out from the centre line: half the body width plus 3.85 + 3.042, or 15.892
            // when the kind has no width; he stands 8 back from the centre.
            float out_ = (c.shell != null && c.shell.kind.w > 0f ? c.shell.kind.w * 0.5f : 9f) + 3.85f + 3.042f;
            o.anchor = new Vector3(c.pos.x - fwdX * 8f + rightX * side * out_, SwingCityBoxes.StreetSurfaceHeightAt(c.pos.x, c.pos.z), c.pos.z - fwdZ * 8f + rightZ * side * out_);
            Vector3 wanted = o.anchor;
            Vector3 spot = wanted;
            // If the free-spot search moves him into the car's footprint grown by those margins,
            // the first spot is kept.
            if (SwingOpponentAI.FreeStandingSpot(ref spot) && spot != wanted)
            {
                float sx = spot.x - c.pos.x;
                float sz = spot.z - c.pos.z;
                float across = Mathf.Abs(sx * rightX + sz * rightZ);
                float along = Mathf.Abs(sx * fwdX + sz * fwdZ);
                float halfW = (c.shell != null && c.shell.kind.w > 0f ? c.shell.kind.w * 0.5f : 9f) + 3.85f + 3.042f;
                float halfL = (c.shell != null && c.shell.kind.l > 0f ? c.shell.kind.l * 0.5f : 22f) + 1.55f + 2.6f + 3.042f;
                if (across < halfW && along < halfL)
                    spot = wanted;
            }
            o.anchor = spot;
            o.sx = o.anchor.x;
            o.sz = o.anchor.z;
            // He faces the car's rear, and attack cooldowns are staggered by slot: 0.35 s and 0.53
            // s.
            o.forward = new Vector3(-fwdX, 0f, -fwdZ);
            o.vanPassenger = false;
            SwingOpponentPose.PrepareStanding(o, "chase");
            o.vanJumpT = 0f;
            o.attackCool = 0.35f + slot * 0.18f;
            o.tgtCd = 0f;
        }

        // ------------------------------------------------------------------
        // The light bar
        // ------------------------------------------------------------------

        static MaterialPropertyBlock Mpb => _mpbInstance ?? (_mpbInstance = new MaterialPropertyBlock());

        /// <summary>
        /// Bar state set from the network: flashing when on, dim at 0.06 otherwise.
        /// </summary>
        internal void NetLightbar(Cruiser c, bool on)
        {
            if (on)
            {
                Lightbar(c);
                return;
            }
            Emissive(c.barRed, Hex(16719926), 0.06f);
            Emissive(c.barBlue, Hex(3833087), 0.06f);
        }

        void Lightbar(Cruiser c)
        {
            // Phase runs 1.55 cycles per second of _clock; blue runs half a cycle behind red, so
            // they alternate.
            float phase = _clock * 1.55f % 1f;
            float red = Strobe(phase);
            float blue = Strobe(phase - 0.5f < 0f ? phase + 0.5f : phase - 0.5f);
            Emissive(c.barRed, Hex(16719926), red > 0f ? 1f : 0.06f);
            Emissive(c.barBlue, Hex(3833087), blue > 0f ? 1f : 0.06f);
        }

        /// <summary>Two short flashes per cycle.</summary>
        static float Strobe(float w)
        {
            // On for the first tenth and from 0.17 to 0.27 of the cycle: two flashes of about
            // 0.065 s each at 1.55 cycles per second.
            return w < 0.1f || w > 0.17f && w < 0.27f ? 1f : 0f;
        }

        static void Emissive(Transform t, Color col, float intensity)
        {
            // A missing part or renderer is skipped.
            if (!t) return;
            var r = t.GetComponent<Renderer>();
            if (!r) return;
            // The one shared block is cleared and reused, so only the emission colour is set per
            // renderer and the shared material stays unchanged.
            Mpb.Clear();
            Mpb.SetColor("_EmissionColor", col * intensity);
            r.SetPropertyBlock(Mpb);
        }
    }
}
