/*
 * Runs the street traffic: it builds the car bodies, moves each car along one lane of an
 * axis-aligned street grid, and handles following distance, signals, turns at junctions, lane
 * changes, and respawning or recycling cars out of the player's view. Cars keep their state in
 * source units (alongZ, lane, pos, dir), and Write converts that to a Unity transform by dividing
 * by U. Each Update steps the listed cars, then the rail cars, whose bodies follow a SwingVan
 * truck. It then separates lanes, writes transforms, recycles stray cars and tops up the fleet, in
 * that order. The static queries CarAt, VanCarAt and CarNear serve other systems, and the first
 * two can read a per-frame grid snapshot that StandStill builds and LetGo or disposing Held
 * releases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Traffic, two-way streets, and the routes.</summary>
    public sealed class SwingTraffic : MonoBehaviour
    {
        // source units per Unity unit
        private const float U = 6.76f;
        /// <summary>Every traffic body is drawn at this multiple of the source's size.</summary>
        public const float CarScale = 1.12f;

        /// <summary>
        /// Nominal footprint used wherever a car's own kind is not consulted. CarL sets the
        /// following gap, the separation pitch, turn-exit sampling and spawn spacing, and CarW
        /// widens ArcGap's lateral test.
        /// </summary>
        public const float CarW = 17.92f;
        public const float CarL = 43.68f;
        public const float CarTop = 11.872f;

        public const int SourceCarCount = 32;
        /// <summary>
        /// Distance short of an obstacle at which StepCar aims to stand; its speed ramp runs from
        /// here out to StopGap + 1.05·speed.
        /// </summary>
        public const float StopGap = 7f;
        /// <summary>
        /// Rate of the exponential approach to a lower target speed: at dt 0.02 a car closes 9% of
        /// the difference each frame.
        /// </summary>
        public const float BrakeRate = 4.5f;
        /// <summary>
        /// Grip coefficient. With CarGravity it gives a full-brake deceleration of 1.05 × 170.5 ×
        /// 1.45 ≈ 259.6 and, for the 34 turn radius, a corner cap of √(1.05 × 170.5 × 34) × 0.85 ≈
        /// 66.3.
        /// </summary>
        public const float CarMu = 1.05f;
        /// <summary>
        /// TlCycle and TlAmber shape the signal phase in TlPhase and TlState; each axis gets half
        /// the cycle, 7.5 s.
        /// </summary>
        public const float TlCycle = 15f;
        public const float TlAmber = 2.4f;
        /// <summary>
        /// Speed of the green wave: a junction one cell further out starts its cycle earlier by
        /// cell size / 130 seconds.
        /// </summary>
        public const float TlCruise = 130f;
        /// <summary>
        /// Blocks per side of the centre. TryTurn turns only at block indices -6..5, and CityHalfX
        /// and CityHalfZ are 6.5 cells.
        /// </summary>
        public const int CityCells = 6;
        /// <summary>
        /// Default corner radius for the turn arc; rail cars override it through railTurn.
        /// </summary>
        public const float TurnR = 34f;

        /// <summary>The kinds as the source drew them. <see cref="Kinds"/> is these at <see cref="CarScale"/>.</summary>
        private static Kind[] AtCarScale(Kind[] source)
        {
            // Kind is a struct, so the writes must go through source[i] to change the array's
            // elements. The method returns the same array, scaled in place.
            for (int i = 0; i < source.Length; i++)
            {
                source[i].w *= CarScale;
                source[i].l *= CarScale;
                source[i].h *= CarScale;
                source[i].top *= CarScale;
            }
            return source;
        }

        /// <summary>
        /// Built once by the static initializer, so every Kind read here is already at CarScale;
        /// SpawnCar divides it back when modelling. p is a spawn weight for PickKind, so the three
        /// kinds with p = 0 appear only when asked for by name. m feeds MassRatio.
        /// </summary>
        public static readonly Kind[] Kinds = AtCarScale(new[]
        {
            new Kind { k = "sedan",   w = 15.4f, l = 38f, h = 7.1f, top = 10.6f, m = 1500f, p = 0.24f, colour = new Color(0.24f, 0.28f, 0.36f) },
            new Kind { k = "taxi",    w = 15.9f, l = 39f, h = 7.6f, top = 11.3f, m = 1600f, p = 0.18f, colour = new Color(0.95f, 0.75f, 0.10f) },
            new Kind { k = "suv",     w = 17.5f, l = 42f, h = 9.7f, top = 14.3f, m = 2500f, p = 0.14f, colour = new Color(0.16f, 0.17f, 0.19f) },
            new Kind { k = "compact", w = 14.6f, l = 31.6f, h = 7f, top = 10.35f, m = 1100f, p = 0.12f, colour = new Color(0.72f, 0.24f, 0.26f) },
            new Kind { k = "coupe", w = 15.8f, l = 36f, h = 6.95f, top = 10.3f, m = 1420f, p = 0.12f, colour = new Color(0.2f, 0.36f, 0.52f) },
            new Kind { k = "wagon", w = 16.1f, l = 41f, h = 8f, top = 11.9f, m = 1740f, p = 0.1f, colour = new Color(0.55f, 0.57f, 0.6f) },
            new Kind { k = "muscle", w = 16.8f, l = 40.5f, h = 6.95f, top = 10.35f, m = 1810f, p = 0.06f, colour = new Color(0.52f, 0.13f, 0.14f) },
            new Kind { k = "luxury", w = 16.4f, l = 42.5f, h = 7.3f, top = 10.9f, m = 1950f, p = 0.04f, colour = new Color(0.1f, 0.1f, 0.12f) },
            new Kind { k = "cruiser", w = 16.2f, l = 40f, h = 7.4f, top = 11.0f, m = 1800f, p = 0f, colour = new Color(0.86f, 0.87f, 0.9f) },    // police cruiser
            new Kind { k = "crook",   w = 16.2f, l = 40f, h = 7.4f, top = 11.0f, m = 1750f, p = 0f, colour = new Color(0.18f, 0.19f, 0.22f) },  // undercover sedan
            new Kind { k = "super",   w = 17.8f, l = 41f, h = 6.95f, top = 10.3f, m = 1450f, p = 0f, colour = new Color(0.95f, 0.30f, 0.02f) },
        });

        // body materials, shared per paint
        private static readonly Dictionary<string, Material> _mats = new Dictionary<string, Material>();
        /// <summary>
        /// Palette that BodyMat indexes, giving one shared material per entry.
        /// </summary>
        private static readonly Color[] BodyColours =
        {
            Hex(0xD94F4F), Hex(0x4F7FD9), Hex(0xE8E8EC), Hex(0xE6C84F), Hex(0x50B070), Hex(0x2A2D33), Hex(0xD98F3F),
        };

        /// <summary>
        /// Baseline size of the flowing fleet; MatchFleetSize adds 48 near Times Square and clamps
        /// the total to 8..256.
        /// </summary>
        [Tooltip("Live traffic cars. Source ships 32. 96 is about three per visible block face; past ~160 the per-car following logic, not the geometry, is what costs you.")]
        [Range(8, 256)] public int carCount = 72;

        /// <summary>
        /// Every managed car: flowing cars, parked shells, and loose and bway cars. Each loop
        /// filters on those flags rather than keeping separate lists.
        /// </summary>
        private readonly List<Car> _cars = new List<Car>(128);
        /// <summary>
        /// Cars whose bodies follow a SwingVan truck. They are stepped after _cars and kept out of
        /// the separation and recycling passes used for ordinary traffic.
        /// </summary>
        private readonly List<Car> _rails = new List<Car>(16);
        // cars bucketed by (axis, direction, 8-m lane) each tick, for the whole-fleet separation pass
        private readonly Dictionary<long, List<Car>> _laneMap = new Dictionary<long, List<Car>>();
        /// <summary>
        /// Bucket lists handed back each frame by EnforceCarSeparation, so the lane map is rebuilt
        /// without new allocations once warm.
        /// </summary>
        private static readonly List<List<Car>> _lanePool = new List<List<Car>>();

        // the still snapshot: cars bucketed into a grid for fast point queries while nothing moves
        private const float StillCell = 64f;
        /// <summary>
        /// Each car is entered into every cell within its half-size plus StillPad + 1, so a query
        /// with a larger pad cannot trust the snapshot and StillAt returns null for it.
        /// </summary>
        private const float StillPad = 10f;
        /// <summary>
        /// Grid cells keyed by packed cell x (high 32 bits) and z (low 32 bits), each holding the
        /// cars that touch it.
        /// </summary>
        private static readonly Dictionary<long, List<Car>> _still = new Dictionary<long, List<Car>>(256);
        /// <summary>
        /// Pool of cell lists reused across snapshots; _stillUsed counts how many of them the
        /// current snapshot holds.
        /// </summary>
        private static readonly List<List<Car>> _stillLists = new List<List<Car>>(256);
        /// <summary>
        /// Returned for a cell inside the snapshot that holds no car, so callers can tell "none
        /// here" apart from null, which means "no snapshot, scan everything".
        /// </summary>
        private static readonly List<Car> _stillNone = new List<Car>(0);
        private static int _stillUsed;
        /// <summary>
        /// Whether a snapshot is live; StillAt also checks _stillFrame, so a snapshot is used only
        /// in the frame it was built.
        /// </summary>
        private static bool _stillOn;
        private static int _stillFrame = -1;
        /// <summary>
        /// Centre and reach of the snapshot; a reach of zero or less means it covers every car.
        /// </summary>
        private static float _stillX, _stillZ, _stillR;

        /// <summary>An in-progress turn: the car swings about a point and rejoins the other axis.</summary>
        public sealed class Turn { public float cx, cz, th0, sweep, s; public float ndir, nLane, nPos, nSpan; public bool nAlongZ; public float held; public int nIdx; }
        /// <summary>
        /// One vehicle's road state in source units: alongZ picks the axis, lane is the fixed cross
        /// coordinate, pos the travel coordinate, and dir is ±1. While a turn is in progress lane
        /// and pos hold the arc point instead.
        /// </summary>
        public sealed class Car
        {
            public Transform root;
            /// <summary>
            /// Set on rail cars; RailLive reads the truck's flags to decide whether the body is
            /// still driven from here.
            /// </summary>
            public SwingVan truck;
            public SwingCopCars.Cruiser cruiser;
            public SwingAircraft jet;
            public object boat;
            public Kind kind;
            public bool alongZ;     // true: travels along Z at a fixed X (N-S streets)
            public float lane;      // fixed centreline coordinate
            public float laneGoal;  // lane centreline being moved towards
            public float pos;       // travel coordinate
            /// <summary>
            /// Half-length of the car's travel axis. PlaceNear sets it to (CityRadius + 0.5) cells,
            /// and StepCar wraps or dead-ends any pos beyond ±span.
            /// </summary>
            public float span;
            /// <summary>
            /// Lane slot on the current road, 0 to LaneCount − 1; SignalGap and TryLaneChange
            /// subtract its offset to recover the road centreline.
            /// </summary>
            public int laneIdx;
            /// <summary>
            /// +1 or −1 along the axis; speed is always a magnitude and vel = speed × dir.
            /// </summary>
            public float dir = 1;
            /// <summary>
            /// cruise is the free-road target; jamT counts seconds stuck; patience is extra wait
            /// added before a jam lane change; react is the panic reaction countdown; skid is 1
            /// under hard braking and decays at 2 per second.
            /// </summary>
            public float speed, cruise, vel, jamT, patience, react, skid;
            /// <summary>
            /// Hard-braking latch, set above 55% of full deceleration and cleared below 25%, so
            /// braking does not flicker on and off.
            /// </summary>
            public bool panic;
            /// <summary>
            /// Pull-off timer and its random delay, drawn once per standstill (hasPullDelay) and
            /// reset once the car is moving or has no reason to accelerate.
            /// </summary>
            public float pullT, pullDelay;
            public bool hasPullDelay;
            /// <summary>
            /// Counted down every frame in Update whatever the car's state; nothing else in this
            /// class reads it.
            /// </summary>
            public float struckT;
            /// <summary>
            /// Handed over to free physics; stepping, writing, following and recycling here all
            /// skip it.
            /// </summary>
            public bool loose;
            /// <summary>Driven elsewhere: not stepped, written or recycled here.</summary>
            public bool bway;
            /// <summary>Shells set down against a kerb: present, but out of the following logic entirely.</summary>
            public bool parked;
            /// <summary>
            /// Non-null while the car is on a corner arc; StepCar then runs only AdvanceTurn.
            /// </summary>
            public Turn turn;
            /// <summary>
            /// Seconds after a turn before another optional turn may be rolled; set to 0.7 when a
            /// turn ends.
            /// </summary>
            public float turnCd;
            /// <summary>
            /// A turn decided by TryTurn but not yet begun. pendingForced marks one taken because
            /// the road ends, which holds the car at the line instead of being dropped. deadEnd
            /// freezes the car until Recycle moves it.
            /// </summary>
            public bool hasPending, pendingForced, deadEnd;
            /// <summary>
            /// pendingTrigger is the exit lane's coordinate on the car's own travel axis, and
            /// pendingDir is the exit direction on the new axis.
            /// </summary>
            public float pendingTrigger, pendingDir;
            public int pendingIdx;   // lane slot this exit is taken from
            public float ride;       // body-centre height above the wheel contact patch (= wheelR + body half-height)
            public float wheelR;     // tyre radius — drives the visible spin
            public MeshRenderer shadow;
            /// <summary>
            /// Last written world point; Write takes the heading from the move since this point.
            /// </summary>
            public Vector3 previousWorld;
            public bool hasPreviousWorld;

            /// <summary>
            /// Mass relative to 1500: 1 for a sedan, and for an suv 2500 / 1500 ≈ 1.67, which cuts
            /// StepCar's acceleration rate from 1.6 to about 0.96.
            /// </summary>
            public float MassRatio { get { return kind.m / 1500f; } }

            /// <summary>
            /// Block index whose turn roll is already made, so TryTurn rolls once per junction;
            /// int.MinValue means none yet.
            /// </summary>
            public int decidedK = int.MinValue;
            /// <summary>
            /// Ground-plane point in source units; Write fills in the street height.
            /// </summary>
            public Vector3 WorldPos => alongZ ? new Vector3(lane, 0, pos) : new Vector3(pos, 0, lane);

            /// <summary>
            /// A car is treated as a rail body exactly when railNose is positive, which switches on
            /// the rail branches throughout the stepping code.
            /// </summary>
            public bool IsRail => railNose > 0f;
            /// <summary>
            /// railLead moves the drawn body ahead of the lane point; railNose and railTail are
            /// reach ahead and behind it; railTurn overrides the corner radius; railCruise seeds
            /// cruise; railHeld and railGoAt drive ArcGap's give-up timer.
            /// </summary>
            public float railLead, railNose, railTail, railTurn, railCruise, railHeld, railGoAt;
            public float railWalk;   // seconds spent too close behind a walker who is not going anywhere
            /// <summary>
            /// Zero rail values fall back to the defaults, so ordinary cars get TurnR and half of
            /// CarL for each reach.
            /// </summary>
            public float TurnRadius => railTurn > 0f ? railTurn : TurnR;
            public float NoseReach => railNose > 0f ? railNose : CarL * 0.5f;
            public float TailReach => railTail > 0f ? railTail : CarL * 0.5f;
        }

        /// <summary>Disposing lets go of the still snapshot.</summary>
        public readonly struct Held : System.IDisposable
        {
            /// <summary>
            /// HoldStill returns default(Held), so a using block around it releases the snapshot at
            /// the end of its scope.
            /// </summary>
            public void Dispose() { LetGo(); }
        }

        /// <summary>
        /// k is the kind name, compared as a string for the taxi, suv and compact special cases. w,
        /// l, h and top are sizes, m is mass and p is spawn weight.
        /// </summary>
        public struct Kind
        {
            public string k;
            public float w, l, h, top, m, p;
            public Color colour;
        }

        // ================= Traffic =================
        public const float CarMinGap = 6f;  // bumper to bumper, the closest two cars in one lane are ever packed
        /// <summary>
        /// Gravity in source units, used with CarMu for the braking and cornering limits.
        /// </summary>
        public static float CarGravity => 170.5f;

        /// <summary>
        /// The static queries and Honked work through Instance and return nothing while it is null.
        /// </summary>
        private void Awake() { Instance = this; }
        /// <summary>
        /// Half of the city along each axis, 6.5 cells; a car that finishes a turn takes the other
        /// axis's half as its new span.
        /// </summary>
        public static float CityHalfX => CityCells * SwingCityBoxes.CellX + SwingCityBoxes.CellX * 0.5f;
        public static float CityHalfZ => CityCells * SwingCityBoxes.CellZ + SwingCityBoxes.CellZ * 0.5f;
        private const float RailCornerSpeed = 54f; // rails never corner faster than this
        /// <summary>Degrees per second a rail body may turn its heading.</summary>
        private const float RailTurnRate = 110f;

        /// <summary>
        /// Player transform, found in Start; placement, view checks and recycling need it, and
        /// Recycle does nothing without it.
        /// </summary>
        private Transform _playerT;

        private float _clock;             // monotonic signal clock
        /// <summary>
        /// Read-only views for other systems; LiveCount counts the same list, parked and loose cars
        /// included.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Car> Cars => _cars;
        public System.Collections.Generic.IReadOnlyList<Car> Rails => _rails;
        public static SwingTraffic Instance { get; private set; }

        // ================= Materials =================
        private static Material _trim, _glass, _chrome, _check, _head, _tail, _sign;
        /// <summary>
        /// Runs after Awake, so Instance is already set when cars are placed.
        /// </summary>
        private void Start()
        {
            // The player motor's transform is the reference for distance and view checks; without
            // one, placement uses the origin as its focus.
            var drv = FindFirstObjectByType<SwingPlayerMotor>();
            if (drv) _playerT = drv.transform;
            // The first fleet is placed with first = true: near (0, −CellZ) rather than the
            // player's focus, and without the out-of-view check.
            for (int i = 0; i < carCount; i++) _cars.Add(SpawnCar(first: true));

        }

        /// <summary>A kind drawn at random, weighted by each kind's spawn probability.</summary>
        private static Kind PickKind()
        {
            // Roulette over the weights. They sum to 1.0, so a roll of 0.5 subtracts sedan (0.26
            // left), taxi (0.08) and suv (−0.06) and returns suv.
            float total = 0f;
            for (int i = 0; i < Kinds.Length; i++) total += Kinds[i].p;
            float roll = Random.value * total;
            for (int i = 0; i < Kinds.Length; i++)
            {
                roll -= Kinds[i].p;
                if (roll <= 0f) return Kinds[i];
            }
            // Reached only if rounding leaves the roll slightly positive after every weight.
            return Kinds[0];
        }

        /// <summary>
        /// Linear search by name; an unknown name gives the first kind.
        /// </summary>
        private static Kind KindNamed(string name)
        {
            for (int i = 0; i < Kinds.Length; i++)
                if (Kinds[i].k == name) return Kinds[i];
            return Kinds[0];
        }

        private static Color Hex(int rgb)
        {
            // Splits a 24-bit RGB value into three 0..1 channels.
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
        }

        /// <summary>
        /// Standard-shader material whose smoothness is 1 − roughness.
        /// </summary>
        private static Material Std(string name, Color c, float rough, float metal)
        {
            var m = new Material(Shader.Find("Standard")) { name = name, color = c };
            m.SetFloat("_Glossiness", 1f - rough);
            m.SetFloat("_Metallic", metal);
            return m;
        }

        private static Material Unlit(string name, Color c)
        {
            // Falls back to the Standard shader when Unlit/Color is not found.
            Shader s = Shader.Find("Unlit/Color");
            return new Material(s ? s : Shader.Find("Standard")) { name = name, color = c };
        }

        /// <summary>
        /// Lazily built and shared by every car; Unity's bool test on the field rebuilds a material
        /// that has been destroyed.
        /// </summary>
        private static Material Trim => _trim ? _trim : (_trim = Std("CarTrim", Hex(0x20262E), 0.8f, 0.2f));
        private static Material Glass => _glass ? _glass : (_glass = Std("CarGlass", Hex(0x1A2230), 0.15f, 0.7f));
        private static Material Chrome => _chrome ? _chrome : (_chrome = Std("CarChrome", Hex(0xB9C2CC), 0.3f, 0.85f));
        private static Material Check => _check ? _check : (_check = Std("CarCheck", Hex(0x141414), 0.6f, 0.2f));
        private static Material Head => _head ? _head : (_head = Unlit("CarHead", Hex(0xFFF0CC)));
        private static Material Tail => _tail ? _tail : (_tail = Unlit("CarTail", Hex(0xFF2A18)));
        private static Material Sign => _sign ? _sign : (_sign = Std("CarSign", Hex(0xF5B301), 0.4f, 0.1f));

        /// <summary>
        /// Exposed so other systems share the very materials whose colours Update changes with the
        /// night level.
        /// </summary>
        public static Material LampHead => Head;
        public static Material LampTail => Tail;

        /// <summary>
        /// Keyed by the colour's hex string, so every car with the same custom paint shares one
        /// material; a cached entry that has been destroyed is rebuilt.
        /// </summary>
        private static Material OwnMat(Color c)
        {
            string key = "own" + ColorUtility.ToHtmlStringRGB(c);
            if (_mats.TryGetValue(key, out Material m) && m) return m;
            m = Std("Car_" + key, c, 0.22f, 0.55f);
            _mats[key] = m;
            return m;
        }

        /// <summary>
        /// All taxis share one "taxi" material whatever colour index was rolled; other kinds share
        /// one material per palette entry.
        /// </summary>
        private static Material BodyMat(Kind k, int colourIdx)
        {
            string key = k.k == "taxi" ? "taxi" : "paint" + colourIdx.ToString();
            if (_mats.TryGetValue(key, out Material m) && m) return m;
            Color c = k.k == "taxi" ? Hex(0xF5B301) : BodyColours[colourIdx];
            m = Std("Car_" + key, c, 0.22f, 0.55f);
            _mats[key] = m;
            return m;
        }

        // ================= Cars =================

        /// <summary>A standing car in the managed list: it holds still until something moves it.</summary>
        public Car SpawnShell()
        {
            // With no kind or paint, the kind is drawn by weight and the paint from the palette.
            return SpawnShell(null, null);
        }

        public Car SpawnShell(string kind, Color? paint)
        {
            // Listed and not parked, so Update still steps it and MatchFleetSize counts it. With
            // cruise at zero the target speed is zero, so it stays where placed.
            Car c = SpawnCar(true, kind, paint);
            c.speed = 0f;
            c.vel = 0f;
            c.cruise = 0f;
            _cars.Add(c);
            return c;
        }

        /// <summary>A parked car that is not in the managed list.</summary>
        public Car SpawnUnlisted(string kind, Color paint)
        {
            // Never added to _cars, so no step, query, separation or recycle pass here sees it.
            Car c = SpawnCar(true, kind, paint);
            c.speed = 0f;
            c.vel = 0f;
            c.cruise = 0f;
            c.parked = true;
            return c;
        }

        public Car SpawnParkedShell()
        {
            return SpawnParkedShell(null, null);
        }

        public Car SpawnParkedShell(string kind, Color? paint)
        {
            // Listed but parked: stepping, following, separation and the fleet count skip it,
            // while CarAt, VanCarAt, CarNear and SpotFree still find it.
            Car c = SpawnShell(kind, paint);
            c.parked = true;
            return c;
        }

        /// <summary>Hands a car to free physics with the velocity and heading it had on the road or in its turn.</summary>
        public void MakeDriverless(Car c)
        {
            // A null or already loose car is left alone, so a second call does nothing.
            if (c == null || c.loose) return;
            float vx, vz;
            if (c.turn != null)
            {
                Turn t = c.turn;
                // On the arc, tangential speed is radius × angular rate. With sweep π/2 and TurnR
                // 34 the arc is 53.4 long; at speed 60 the rate is 1.765 rad/s, giving 60 along
                // the tangent (−sin θ, cos θ), whose direction follows the sign of the sweep.
                float arcLen = TurnR * Mathf.Abs(t.sweep);
                float omega = t.sweep * c.speed / Mathf.Max(1f, arcLen);
                float th = t.th0 + t.sweep * Mathf.Min(1f, t.s);
                vx = -Mathf.Sin(th) * TurnR * omega;
                vz = Mathf.Cos(th) * TurnR * omega;
                // The turn is dropped so the released car carries no arc state.
                c.turn = null;
            }
            else
            {
                vx = c.alongZ ? 0f : c.vel;
                vz = c.alongZ ? c.vel : 0f;
            }
            // A car moving faster than 0.1 gets its heading from its velocity. A stopped one uses
            // its lane heading, with the same convention as Write: 0 for +Z, π for −Z and ±π/2 for
            // ±X.
            float yaw = vx * vx + vz * vz > 0.01f
                ? Mathf.Atan2(vx, vz)
                : c.alongZ ? (c.dir > 0f ? 0f : Mathf.PI) : (c.dir > 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f);
            SwingLooseCars.ReleaseDriverless(c, new Vector3(vx, 0f, vz), 0f, yaw);
        }

        /// <summary>
        /// Removes the car from _cars only; a car in _rails stays there.
        /// </summary>
        public void DespawnCar(Car c)
        {
            if (c == null) return;
            // Other systems drop their per-car state before the GameObject is destroyed.
            _cars.Remove(c);
            SwingCarDamage.Forget(c);
            SwingTrafficOccupants.Forget(c);
            SwingStreetPropsDriver.Forget(c);
            if (c.loose) SwingLooseCars.Release(c);
            if (c.root) Destroy(c.root.gameObject);
        }

        private Car SpawnCar(bool first, string kind = null, Color? ownPaint = null)
        {
            // Kind is a struct, so the colour written below changes only this car's copy, not
            // Kinds.
            var c = new Car { kind = kind != null ? KindNamed(kind) : PickKind() };
            if (ownPaint.HasValue) c.kind.colour = ownPaint.Value;
            Kind k = c.kind;
            c.root = new GameObject("Car_" + k.k).transform;
            c.root.SetParent(transform, false);
            // Custom paint gets its own shared material by hex; otherwise a random palette entry
            // is used.
            Material paint = ownPaint.HasValue ? OwnMat(ownPaint.Value) : BodyMat(k, Random.Range(0, BodyColours.Length));
            Transform body = new GameObject("StreetBody").transform;
            body.SetParent(c.root, false);
            // Every part is built at unscaled size and this transform scales the whole body up by
            // CarScale.
            body.localScale = Vector3.one * CarScale;

            // modelled at the source's size; the body transform scales it up
            float w = k.w / CarScale, l = k.l / CarScale, h = k.h / CarScale;
            // Wheel radius by kind. bodyY raises the body so its underside sits 0.6 below wheel
            // height; for a sedan, h = 7.1 gives 3.55 − 0.6 + 2.5 = 5.45.
            float wheel = k.k == "suv" ? 3.1f : k.k == "compact" ? 2.2f : 2.5f;
            float bodyY = h * 0.5f - 0.6f + wheel;
            float cabH = k.k == "suv" ? 6.2f : 4.4f;
            float cabL = k.k == "suv" ? 19f : 16f;
            float cabZ = k.k == "suv" ? -1f : -2f;
            // Cabin centre: on top of the body, sunk 0.6 into it; roofY is its top edge.
            float cabY = bodyY + h * 0.5f + cabH * 0.5f - 0.6f;
            float roofY = cabY + cabH * 0.5f;
            // Stored at CarScale because the body transform scales the model; a sedan's ride is
            // 5.45 × 1.12 ≈ 6.10.
            c.wheelR = wheel * CarScale;
            c.ride = bodyY * CarScale;

            // Edge rounding is 42% of body height, capped at 2.
            float round = Mathf.Min(h * 0.42f, 2f);
            // Every size and offset passed to Shape, Box and Cyl is in source units and divided by
            // U there.
            Shape(body, "Body", SwingPrimitives.RoundedBox(new Vector3(w, h, l) / U, round / U, 10, 16), paint, 0f, bodyY, 0f);
            float lidT = 0.9f;
            float lidY = bodyY + h * 0.5f - lidT * 0.25f;
            // Length of bonnet and boot: the body length not covered by the cabin, split between
            // the two ends less 1.2, and never shorter than 3.
            float lidL = (l - cabL) * 0.5f - 1.2f;
            // end = −1 puts the bonnet on the −Z side of the cabin and +1 the boot on the +Z side,
            // each centred half its length plus 0.4 beyond the cabin's ends.
            for (int end = -1; end <= 1; end += 2)
                Shape(body, end < 0 ? "Bonnet" : "Boot", SwingPrimitives.RoundedBox(new Vector3(w - 1.6f, lidT, Mathf.Max(3f, lidL)) / U, 0.4f / U, 10, 16),
                    paint, 0f, lidY, cabZ + end * (cabL * 0.5f + Mathf.Max(3f, lidL) * 0.5f + 0.4f));
            // Tapered glass block for the cabin, narrower and shorter at the top.
            Shape(body, "Cabin", SwingPrimitives.Taper(new Vector3(w - 1.9f, cabH, cabL) / U, (w - 4.6f) / U, cabL * 0.58f / U, 1.1f / U), Glass, 0f, cabY, cabZ);
            Shape(body, "Cap", SwingPrimitives.RoundedBox(new Vector3(w - 4.3f, 0.8f, cabL * 0.6f) / U, 0.32f / U, 10, 16), paint, 0f, roofY, cabZ + 1.1f);

            // Arch centres sit low on the body sides at the axle positions, ±0.3 of the length.
            float archY = bodyY - h * 0.5f + wheel * 0.55f;
            for (int side = -1; side <= 1; side += 2)
            {
                Shape(body, "Sill", SwingPrimitives.RoundedBox(new Vector3(0.7f, 1.5f, l * 0.52f) / U, 0.3f / U, 10, 16), Trim, side * (w * 0.5f - 0.15f), bodyY - h * 0.5f + 0.9f, 0f);
                for (int axle = -1; axle <= 1; axle += 2)
                    Shape(body, "Arch", SwingPrimitives.RoundedBox(new Vector3(0.9f, wheel * 1.5f, wheel * 2.5f) / U, 0.4f / U, 10, 16), Trim, side * (w * 0.5f - 0.1f), archY, axle * (l * 0.3f));
            }

            // With bodyY = h/2 − 0.6 + wheel this comes to exactly wheel, so each wheel centre
            // sits one radius above the contact patch.
            float wheelY = bodyY - h * 0.5f + 0.6f;
            for (int side = -1; side <= 1; side += 2)
            {
                for (int axle = -1; axle <= 1; axle += 2)
                {
                    float wx = side * (w * 0.5f - 0.5f);
                    float wz = axle * (l * 0.3f);
                    // Each wheel gets a tyre and a smaller chrome rim, slightly wider so it shows
                    // on the outer face.
                    Cyl(body, "Wheel", Trim, wheel, 1.7f, wx, wheelY, wz);
                    Cyl(body, "Rim", Chrome, wheel * 0.53f, 1.84f, wx, wheelY, wz);
                }
            }
            for (int end = -1; end <= 1; end += 2)
                Box(body, "Bumper", Chrome, w + 0.4f, 1.5f, 1.1f, 0f, bodyY - h * 0.5f + 1f, end * (l * 0.5f + 0.2f));
            // Taxis alone get a roof sign and a band along each side.
            if (k.k == "taxi")
            {
                Box(body, "Sign", Sign, 5.2f, 1.5f, 2f, 0f, roofY + 1f, cabZ - 1.5f);
                for (int side = -1; side <= 1; side += 2)
                    Box(body, "Band", Check, 0.25f, 1.5f, l * 0.62f, side * (w * 0.5f + 0.05f), bodyY + 0.3f, 0f);
            }
            // Head bar and lamps go on the −Z face and tail bar and lamps on +Z; their materials
            // are the shared lamp materials Update dims by day.
            Box(body, "HeadBar", Head, w - 3f, 1.5f, 0.6f, 0f, bodyY + 0.2f, -l * 0.5f - 0.2f);
            Box(body, "TailBar", Tail, w - 3f, 1.2f, 0.6f, 0f, bodyY + 0.4f, l * 0.5f + 0.2f);
            for (int side = -1; side <= 1; side += 2)
            {
                Box(body, "Headlamp", Head, 3.1f, 1.35f, 0.72f, side * (w * 0.27f), bodyY + 0.25f, -l * 0.5f - 0.34f);
                Box(body, "Taillamp", Tail, 2.8f, 1.2f, 0.72f, side * (w * 0.29f), bodyY + 0.38f, l * 0.5f + 0.34f);
                Box(body, "Mirror", paint, 1.45f, 0.72f, 2f, side * (w * 0.5f + 0.72f), bodyY + h * 0.46f, -4f);
            }
            Box(body, "Grille", Trim, w * 0.48f, 1.35f, 0.42f, 0f, bodyY - 1f, -l * 0.5f - 0.42f);

            // Light probe, glass tagging of the part named "Cabin", and a shadow sized from the
            // kind's scaled footprint.
            SwingDynamicLightProbe.Attach(c.root.gameObject, 0.22f, 12);
            SwingCarGlass.Tag(c.root, true, new[] { "Cabin" });
            c.shadow = SwingCarShadow.Attach(c.root, k.w, k.l);
            // Placement comes last so PlaceNear's closing Write positions a fully built body.
            PlaceNear(c, first);
            return c;
        }

        /// <summary>
        /// Attaches a mesh at a position given in source units, divided by U, with an optional
        /// local rotation.
        /// </summary>
        private static void Shape(Transform parent, string name, Mesh mesh, Material mat, float x, float y, float z, Vector3 euler = default)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localEulerAngles = euler;
        }

        /// <summary>
        /// A shared unit cube scaled to w × h × d in source units over U.
        /// </summary>
        private static void Box(Transform parent, string name, Material mat, float w, float h, float d, float x, float y, float z)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cube;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localScale = new Vector3(w, h, d) / U;
        }

        /// <summary>
        /// Shared cylinder mesh turned 90° about Z so its axis runs across the car; x and z scale
        /// set the diameter, y scale is half the given length.
        /// </summary>
        private static void Cyl(Transform parent, string name, Material mat, float r, float len, float x, float y, float z)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = SwingPrimitives.Cylinder;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            go.transform.localScale = new Vector3(r * 2f, len * 0.5f, r * 2f) / U;
        }

        /// <summary>Repairs a loose or parked car and puts it back into the flowing traffic.</summary>
        public void RestoreToTraffic(Car c)
        {
            // A car whose GameObject is gone cannot be restored.
            if (c == null || c.root == null) return;
            c.loose = false;
            c.parked = false;
            SwingCarDamage.Forget(c);
            SwingTrafficOccupants.ClearGore(c);
            SwingCarGore.ClearCar(c.root);
            // Rotation is reset here, and zero speed means it rejoins from a standstill.
            c.root.rotation = Quaternion.identity;
            c.speed = 0f;
            c.vel = 0f;
            SwingCarGlass.RestoreAll(c.root);
            SwingCarShadow.Settle(c);
            // SwingRazor cars go back to their own home spot rather than a random street.
            if (SwingRazor.Is(c))
            {
                SwingRazor.PutHome(c);
                // The Contains check keeps a car that is already listed, such as a parked shell,
                // from being added twice.
                if (!_cars.Contains(c)) _cars.Add(c);
                return;
            }
            PlaceNear(c, false);
            if (!_cars.Contains(c)) _cars.Add(c);
        }

        // Each junction's phase is offset by its distance over the cruise speed, a green wave;
        // a 15 s cycle splitting 7.5 s per axis, the last 2.4 s of each amber. Evaluate in [0,cycle)
        // so the phase stays positive for negative offsets.
        private float TlPhase(int gx, int gz)
        {
            // Start offset in seconds, negative for junctions further out along the wave.
            float start = -(gx * SwingCityBoxes.CellX + gz * SwingCityBoxes.CellZ) / TlCruise;
            // A plain % keeps the sign of its left side, so the second wrap keeps the result in
            // [0, 15). For example, clock 0 and offset −2 give −2, then 13.
            return ((_clock + start) % TlCycle + TlCycle) % TlCycle;
        }

        /// <summary>red / green / amber for the given axis; north-south green first.</summary>
        public string TlState(int gx, int gz, bool axisZ)
        {
            // Phases 0..7.5 are green for traffic along Z and 7.5..15 for traffic along X.
            float p = TlPhase(gx, gz);
            float ns = 7.5f;
            bool green = axisZ ? p < ns : p >= ns;
            if (!green) return "red";
            float left = (axisZ ? p : p - ns);
            // Seconds into the green: more than 7.5 − 2.4 = 5.1 means amber. So p = 6 on the Z
            // axis is amber, and p = 10 on the X axis (2.5 in) is green.
            return left > ns - TlAmber ? "amber" : "green";
        }

        /// <summary>
        /// Lamps follow the time of day; then every car steps, the lanes are separated, positions are written,
        /// and cars are recycled and the fleet topped up.
        /// </summary>
        private void Update()
        {
            // While a replay plays, nothing here runs and the signal clock stands still.
            if (SwingReplay.Replaying) return;
            float n = Swing.UnityPort.SwingTimeOfDay.LampNight;
            // Lamp colours rise from a dim 0.3 grey at LampNight 0 to full brightness at 1.
            Head.color = new Color(0.3f + 0.7f * n, 0.3f + 0.64f * n, 0.3f + 0.5f * n);
            Tail.color = new Color(0.3f + 0.7f * n, 0.06f + 0.1f * n, 0.04f + 0.05f * n);
            // A long frame moves cars at most 33 ms worth, so a hitch cannot carry a car through
            // the gap or stop line ahead.
            float dt = Mathf.Min(Time.deltaTime, 0.033f);
            _clock += dt;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car c = _cars[i];
                // struckT runs down even for loose, parked and bway cars, before the skip below.
                if (c.struckT > 0) c.struckT -= dt;
                if (c.loose || c.parked || c.bway) continue;
                StepCar(c, dt);
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car c = _rails[i];
                // A rail whose truck is gone, taken or driven is left entirely to whatever now
                // owns it.
                if (!RailLive(c)) continue;
                // The rail body never moves faster than its truck reports.
                if (c.truck.speed < c.speed) c.speed = c.truck.speed; // never outrun the truck itself
                StepCar(c, dt);
            }
            // Separation runs after every car has stepped and before any is written, so drawn
            // positions already keep the spacing.
            EnforceCarSeparation();
            SeparateRails();
            for (int i = 0; i < _cars.Count; i++) if (!_cars[i].loose && !_cars[i].parked && !_cars[i].bway) Write(_cars[i], dt);
            for (int i = 0; i < _rails.Count; i++) if (RailLive(_rails[i])) { Write(_rails[i], dt); SyncRail(_rails[i]); }
            // Recycle re-places stray cars before MatchFleetSize counts the fleet.
            Recycle();
            MatchFleetSize(); // last
        }

        /// <summary>
        /// Holds the flowing fleet at carCount (more near Times Square). Parked, loose and
        /// separately driven cars are not counted.
        /// </summary>
        private void MatchFleetSize()
        {
            // Target flowing count: carCount plus 48 near Times Square, clamped to 8..256.
            int want = Mathf.Clamp(carCount + (SwingBystanders.NearTimesSquare() ? 48 : 0), 8, 256);
            // Only cars that are not loose, parked or bway count as flowing.
            int flow = 0;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car c = _cars[i];
                if (c.loose || c.parked || c.bway) continue;
                flow++;
            }
            // At most two spawns a frame. From 60 toward 72, for example, the fleet grows by 2 per
            // frame and is full after 6 frames.
            for (int k = 0; flow < want && k < 2; k++, flow++)
                _cars.Add(SpawnCar(first: false));
            // At most two removals a frame, taken from the newest end of the list.
            for (int k = 0; flow > want && k < 2; flow--, k++)
            {
                // newest first, and only a car out of view
                int idx = -1;
                for (int i = _cars.Count - 1; i >= 0; i--)
                {
                    Car c = _cars[i];
                    if (c.loose || c.parked || c.bway) continue;
                    // Only a car hidden from view may be removed, so if every flowing car is
                    // visible the fleet stays too large for now.
                    if (SwingBystanders.HiddenFromView(c.WorldPos)) { idx = i; break; }
                }
                if (idx < 0) break; // never remove a visible car
                DespawnCar(_cars[idx]);
            }
        }

        private void StepCar(Car c, float dt)
        {
            // A car on an arc does nothing but follow it this frame.
            if (c.turn != null) { AdvanceTurn(c, dt); return; }
            // Frozen until Recycle re-places it once it is out of sight.
            if (c.deadEnd) { c.speed = 0f; c.vel = 0f; return; }

            // If TryTurn starts a turn, the rest of this step still runs on the old lane;
            // AdvanceTurn takes over next frame.
            TryTurn(c, dt);
            float gap = Following(c);

            // forced turn close by and its lane is full: hold at the line until a gap opens
            if (c.hasPending && c.pendingForced)
            {
                // Distance to the forced turn's trigger. Within radius + 40 with a blocked exit,
                // the gap is capped so the car stops one radius short of the trigger (6 further
                // for rails); at radius 34 and trigger 60 ahead, the cap is 26.
                float nearPos2 = (c.pendingTrigger - c.pos) * c.dir;
                float radN = c.TurnRadius;
                if (nearPos2 < radN + 40f && !TurnExitClear(c, c.pendingTrigger, c.pendingDir))
                {
                    float wait = Mathf.Max(0f, nearPos2 - radN - (c.IsRail ? 6f : 0f));
                    gap = Mathf.Min(gap, wait);
                }
            }

            // red/amber: treat the stop line as an obstacle
            float sig = SignalGap(c);
            // −1 from SignalGap means go, so the signal only ever shortens the gap.
            if (sig >= 0f && sig < gap) gap = sig;
            if (gap < 0) gap = 0; // overlapped is stopped
            // Stop at 7 m; inside 7 m + 1.05·v slow linearly so every stop line is reached gently.
            float stopGap = StopGap + c.speed * 1.05f;
            float want = gap >= stopGap ? c.cruise : c.cruise * Mathf.Clamp01((gap - StopGap) / Mathf.Max(1f, stopGap - StopGap));

            // pull off from rest after a short, random reaction delay
            if (c.speed < 4f && want > c.speed + 8f)
            {
                // Each standstill draws a delay of 0.18–0.73 s, and the target stays zero until it
                // has passed.
                if (!c.hasPullDelay) { c.pullDelay = 0.18f + Random.value * 0.55f; c.hasPullDelay = true; }
                c.pullT += dt;
                if (c.pullT < c.pullDelay) want = 0f;
            }
            else { c.pullT = 0; c.hasPullDelay = false; }

            // Full deceleration is about 259.6. needed is v² / 2·gap, the deceleration that would
            // stop the car in the gap, and is infinite within 0.5 so a car that close always
            // brakes.
            float dece = CarMu * CarGravity * 1.45f;
            float needed = gap > 0.5f ? c.speed * c.speed / (2f * gap) : float.PositiveInfinity;
            c.react = Mathf.Max(0f, c.react - dt);
            // Panic starts above 142.8 and clears below 64.9. At speed 120 with a gap of 40,
            // needed is 180, which triggers a reaction delay of 0.22–0.38 s before full braking.
            if (needed > dece * 0.55f && !c.panic) { c.panic = true; c.react = 0.22f + Random.value * 0.16f; }
            else if (needed < dece * 0.25f) c.panic = false;

            if (c.panic && c.react <= 0f)
            {
                // Full braking is linear and bypasses the gentle easing; until the reaction timer
                // runs out, the normal branch below still runs.
                c.speed = Mathf.Max(0, c.speed - dece * dt);
                c.skid = 1f;
            }
            else
            {
                c.skid = Mathf.Max(0, c.skid - dt * 2f);
                // Acceleration rate divided by relative mass; a rail's mass ratio is capped at 3
                // so heavy trucks still pull away.
                float accel = 1.6f / (c.IsRail ? Mathf.Min(c.MassRatio, 3f) : c.MassRatio); // heavy bodies drag off the line
                float decel = BrakeRate;
                // Moves a fraction dt × rate of the way to the target, at most all of it:
                // BrakeRate when slowing, the mass-scaled rate when speeding up.
                c.speed += (want - c.speed) * Mathf.Min(1f, dt * (want < c.speed ? decel : accel));
            }

            // Lane changes are checked and eased before the move, using this frame's gap.
            JamLaneChange(c, dt, gap);
            c.vel = c.speed * c.dir;
            c.pos += c.vel * dt;
            // Leaving the span triggers the edge rule below.
            if (Mathf.Abs(c.pos) > c.span)
            {
                // the city's edge in view: hold there; out of view: wrap to the far end
                if (InHisSight(c.WorldPos) || (c.IsRail && NearHim(c.WorldPos, 100f)))
                {
                    // In view, or a rail within 100 Unity units of the player, the car stops at
                    // the edge and waits as a dead end.
                    c.pos = Mathf.Clamp(c.pos, -c.span, c.span);
                    c.speed = 0; c.vel = 0; c.deadEnd = true; return;
                }
                // Out of view it reappears at the opposite end of the same lane, keeping its
                // speed.
                c.pos = c.pos > 0 ? -c.span : c.span;
            }
        }

        /// <summary>
        /// Near each block centre, decides once whether to turn (always at a dead end, otherwise by chance) and which way;
        /// takes the turn when the trigger is within the turning radius and the exit is clear.
        /// </summary>
        private void TryTurn(Car u, float dt)
        {
            // Optional turns are rolled only once this cooldown has run out.
            if (u.turnCd > 0) u.turnCd -= dt;

            float cell = u.alongZ ? SwingCityBoxes.CellZ : SwingCityBoxes.CellX;
            // the nearest block centre this car has not crossed yet, ahead of it
            int k = u.dir > 0 ? Mathf.CeilToInt(u.pos / cell - 0.5f) : Mathf.FloorToInt(u.pos / cell - 0.5f);
            // The nearest block centre ahead. For a cell of 200 at pos 250, dir +1 gives
            // ceil(0.75) = 1 and a centre at 300; dir −1 gives floor(0.75) = 0 and a centre at
            // 100.
            float centre = (k + 0.5f) * cell;
            // Each junction is decided once, when the car comes within LaneOff + 90 of its centre.
            if (u.decidedK != k)
            {
                float gap = (centre - u.pos) * u.dir;
                if (gap > 0 && gap < SwingRoads.LaneOff(u.alongZ) + 90f)
                {
                    u.decidedK = k;
                    // Turns happen only at the blocks inside the city, −6..5.
                    bool inCity = k >= -CityCells && k < CityCells;
                    // A dead end is a lane that is not open up to the next centre, or a next
                    // centre beyond the span; either one forces a turn.
                    bool deadEnd = !SwingRoads.LaneDry(u.alongZ, u.lane, centre, centre + u.dir * cell);
                    // the next block centre past the span is the edge of the city: a dead end too
                    if (!deadEnd) deadEnd = Mathf.Abs(centre + u.dir * cell) > u.span;
                    // Otherwise there is a 35% chance of an optional turn once the cooldown is
                    // over.
                    if (inCity && (deadEnd || (u.turnCd <= 0 && Random.value < 0.35f)))
                    {
                        // The exit side is random, switched to the other side if the first is
                        // closed. If both are closed, hasPending ends up false even at a dead end,
                        // and the car runs on to the edge rule in StepCar.
                        float nd = Random.value < 0.5f ? 1f : -1f;
                        if (!ExitDry(u, centre, nd)) nd = -nd;
                        u.pendingIdx = 0;
                        bool take = true;
                        // Rails may turn only from the edge lane nearest their exit, unless the
                        // road ends or has a single lane; they land in the new road's lane of the
                        // same side.
                        if (u.IsRail)
                        {
                            // a rail turns only from the lane nearest its exit, unless forced,
                            // and lands in the matching lane of the new road
                            bool outward = u.alongZ ? nd * u.dir > 0 : nd * u.dir < 0;
                            int have = SwingRoads.LaneCount(u.alongZ);
                            int other = SwingRoads.LaneCount(!u.alongZ);
                            if (have > 1) take = deadEnd || (outward ? u.laneIdx >= have - 1 : u.laneIdx == 0);
                            u.pendingIdx = outward ? other - 1 : 0;
                        }
                        // The exit lane's coordinate on this car's travel axis; the turn begins
                        // once pos comes within one radius of it.
                        u.pendingTrigger = SwingRoads.LaneAt(!u.alongZ, centre, nd, u.pendingIdx);
                        u.pendingDir = nd;
                        u.hasPending = take && ExitDry(u, centre, nd);
                        // Only a turn that can actually be taken is marked forced.
                        u.pendingForced = deadEnd && u.hasPending;
                    }
                    else
                    {
                        // A junction with no turn clears any pending turn left from before.
                        u.hasPending = false; u.pendingForced = false;
                    }
                }
            }

            if (u.hasPending && u.turn == null)
            {
                float trig = u.pendingTrigger;
                // Turning starts one radius short of the exit lane, which is where BeginTurn
                // places the arc's start.
                if ((trig - u.pos) * u.dir <= u.TurnRadius)
                {
                    float along = u.lane; // fixed coordinate along the car's own axis-lane

                    float newSpan = !u.alongZ ? CityHalfZ : CityHalfX;
                    // The car's lane must lie inside the new axis's span. The exit must be clear,
                    // and for a rail the arc as well.
                    if (Mathf.Abs(along) <= newSpan && TurnExitClear(u, trig, u.pendingDir) && (!u.IsRail || ArcClear(u, trig, u.pendingDir)))
                    {
                        BeginTurn(u, trig, u.pendingDir, newSpan);
                        u.hasPending = false; u.pendingForced = false;
                        return;
                    }
                    // a forced turn holds at the line until clear; an optional one is dropped and the car goes straight
                    if (!u.pendingForced) u.hasPending = false;
                }
            }
        }

        /// <summary>
        /// Example: a car heading +Z (dir 1) turning to +X (ndir 1) on lane x = L at junction z =
        /// t. It starts at (L, t − R) about centre (L + R, t − R), so th0 = π and th1 = π/2, a
        /// sweep of −π/2, and it ends at (L + R, t), where nPos = L + R.
        /// </summary>
        private void BeginTurn(Car u, float t, float ndir, float newSpan)
        {
            // the arc runs from the car's current point on its lane, around the corner's circle,
            // to the exit lane on the new axis
            float currF = u.alongZ ? 0 : u.dir, currG = u.alongZ ? u.dir : 0;
            // Unit direction of travel after the turn, in the same (x, z) split as currF and
            // currG.
            float newF = u.alongZ ? ndir : 0, newG = u.alongZ ? 0 : ndir;
            // The point where the car's lane meets the exit lane, in x (along) and z (across).
            float along = u.alongZ ? u.lane : t, across = u.alongZ ? t : u.lane; // the junction corner
            float radius = u.TurnRadius;
            float p0x = along - currF * radius;                 // where the car is
            float p0z = across - currG * radius;
            float cx = along - currF * radius + newF * radius;  // corner centre
            float cz = across - currG * radius + newG * radius;
            // Both angles are measured from the arc centre.
            float th0 = Mathf.Atan2(p0z - cz, p0x - cx);        // start angle from the centre
            float th1 = Mathf.Atan2((across + newG * radius) - cz, (along + newF * radius) - cx); // end angle from it
            // The sweep is wrapped into (−π, π], so the car always takes the quarter-circle and
            // never the long way round.
            float sweep = th1 - th0;
            while (sweep > Mathf.PI) sweep -= Mathf.PI * 2f;
            while (sweep < -Mathf.PI) sweep += Mathf.PI * 2f;

            // The n fields hold the state to adopt when s reaches 1; the exit lane coordinate is
            // the trigger t.
            u.turn = new Turn
            {
                cx = cx, cz = cz, th0 = th0, sweep = sweep, s = 0f,
                ndir = ndir, nAlongZ = !u.alongZ, nLane = t, nPos = u.lane + ndir * radius,
                nSpan = newSpan, nIdx = u.pendingIdx,
            };
            // A fresh decision is made on the new road.
            u.decidedK = int.MinValue; // the next turn, if any, is decided on the new road
        }

        /// <summary>
        /// Turning follows the short sweep from the approach path to the exit path, at a speed capped by grip,
        /// yielding to the player's car and to rail bodies in the corner.
        /// </summary>
        private void AdvanceTurn(Car u, float dt)
        {
            // T.held counts seconds spent yielding in this turn; every yield stops after 6 s, so a
            // turn cannot stall for good.
            Turn T = u.turn;
            float rad = u.TurnRadius;
            // corner speed from grip; rails are capped further
            float cornerCap = Mathf.Sqrt(CarMu * CarGravity * rad) * 0.85f;
            // With R = 34 the grip limit is about 66.3, and rails go no faster than 54.
            if (u.IsRail) cornerCap = Mathf.Min(cornerCap, RailCornerSpeed);
            // Eases down toward the cap at rate 5 rather than snapping to it.
            if (u.speed > cornerCap) u.speed += (cornerCap - u.speed) * Mathf.Min(1f, dt * 5f);

            // Arc length turns speed into progress along the arc, with s running 0..1.
            float arcLen = rad * Mathf.Abs(T.sweep);
            // yield to the player's car when it sits on the arc just ahead of the bumper
            if (SwingDriver.Active && SwingDriver.Instance != null && SwingDriver.Instance.Car != null && SwingDriver.Instance.Car.root && T.held < 6f)
            {
                // Look-ahead point on the arc, 17.472 plus the car's nose reach ahead, capped at
                // the arc's end.
                float s = Mathf.Min(1f, T.s + (17.472f + u.NoseReach) / Mathf.Max(1f, arcLen));
                float th = T.th0 + T.sweep * s;
                float nx = T.cx + Mathf.Cos(th) * rad;
                float nz = T.cz + Mathf.Sin(th) * rad;
                // Player car root converted to source units to compare with the arc point.
                Vector3 sk = SwingDriver.Instance.Car.root.position * U;
                // Clearance: 0.6 of CarL plus half the player's length (half CarL if its kind has
                // no length), about 26.2 + 21.8 for a typical car.
                float keep = CarL * 0.6f + (SwingDriver.Instance.Car.kind.l > 0f ? SwingDriver.Instance.Car.kind.l * 0.5f : CarL * 0.5f);
                float dx = sk.x - nx, dz = sk.z - nz;
                // Inside the clearance the car brakes at full rate and counts the yield.
                if (dx * dx + dz * dz < keep * keep)
                {
                    u.speed = Mathf.Max(0f, u.speed - CarMu * CarGravity * 1.45f * dt);
                    T.held += dt;
                    // Once below speed 1 it stops and does not advance along the arc this frame.
                    if (u.speed < 1f) { u.vel = 0f; return; }
                }
            }
            if (u.IsRail)
            {
                // Rails also yield to anything on the arc ahead and to rails across their body.
                if (T.held < 6f && ArcBlocked(u, T))
                {
                    u.speed = Mathf.Max(0f, u.speed - CarMu * CarGravity * 1.45f * dt);
                    T.held += dt;
                    if (u.speed < 1f) { u.vel = 0f; return; }
                }
                else
                {
                    // having yielded we resume the turn at the bend's pace rather than mid-crawl
                    float go = Mathf.Min(u.cruise, cornerCap);
                    // Recovers with a proportional step plus a flat 6 per second, so a stopped
                    // rail gets moving again.
                    if (u.speed < go) u.speed += (go - u.speed) * Mathf.Min(1f, dt * 1.2f) + 6f * dt;
                }
            }
            // ordinary cars yield to a rail body in the corner
            if (!u.IsRail && T.held < 6f && _rails.Count > 0 && CarArcBlocked(u, T, rad))
            {
                // Same full-rate yield as for the player's car.
                u.speed = Mathf.Max(0f, u.speed - CarMu * CarGravity * 1.45f * dt);
                T.held += dt;
                if (u.speed < 1f) { u.vel = 0f; return; }
            }
            else if (!u.IsRail && T.held > 0f && u.speed < cornerCap)
                u.speed += (cornerCap - u.speed) * Mathf.Min(1f, dt * 1.6f) + 6f * dt;
            // Progress is distance over arc length: speed 60, dt 0.02 and a 53.4 arc add about
            // 0.0225 per frame, so a quarter turn takes about 0.9 s.
            T.s += (u.speed * dt) / Mathf.Max(1f, arcLen);
            // Progress is clamped at 1 for placement, so overshoot never carries the car past the
            // exit point.
            float th2 = T.th0 + T.sweep * Mathf.Min(1f, T.s);
            float px = T.cx + Mathf.Cos(th2) * rad;
            float pz = T.cz + Mathf.Sin(th2) * rad;
            // The arc point is split back into the car's own axis fields, which keeps WorldPos,
            // and every system reading it, correct through the turn.
            if (u.alongZ) { u.lane = px; u.pos = pz; }
            else { u.lane = pz; u.pos = px; }
            u.laneGoal = u.lane;
            u.vel = u.speed * u.dir;
            // At the end the car takes the new axis, direction, lane slot, exit lane, position and
            // span in one step.
            if (T.s >= 1f)
            {
                u.alongZ = T.nAlongZ; u.dir = T.ndir; u.laneIdx = T.nIdx; u.lane = T.nLane; u.pos = T.nPos; u.span = T.nSpan;
                u.laneGoal = u.lane;
                // 0.7 s before another optional turn may be rolled.
                u.turnCd = 0.7f;
                u.decidedK = int.MinValue;
                u.hasPending = false;
                u.turn = null;
            }
        }

        /// <summary>Whether the first car lengths down the planned exit lane are clear: no car holds the turn's own mouth.</summary>
        private bool TurnExitClear(Car u, float t, float ndir)
        {
            // The exit runs along the other axis.
            bool alongZ2 = !u.alongZ;
            // sample straight down the exit lane
            float exLane = u.lane + ndir * u.TurnRadius;
            // Rails test one more sample than cars; samples run k = 0..metres, so four points for
            // a rail and three for a car.
            int metres = u.IsRail ? 3 : 2; // heavy bodies need a longer hole to pull out into
            // Samples are one CarL apart, starting at the exit point one radius out from the
            // junction.
            for (int k = 0; k <= metres; k++)
            {
                float a = exLane + ndir * CarL * k;
                // Sample point: the exit lane coordinate t on one axis and the distance along the
                // exit on the other.
                float wx = alongZ2 ? t : a, wz = alongZ2 ? a : t;
                // A loose car within 13.104 of any sample blocks the exit.
                if (SwingLooseCars.LooseCarAt(wx, wz, 13.104f)) return false;
                for (int i = 0; i < _cars.Count; i++)
                {
                    Car q = _cars[i];
                    if (q == u || q.loose || q.parked || q.bway || q.root == null) continue;
                    Vector3 qp = q.WorldPos;
                    // Any flowing car whose centre is within 0.55 CarL (about 24) of a sample on
                    // both axes blocks the exit.
                    if (Mathf.Abs(qp.x - wx) < CarL * 0.55f && Mathf.Abs(qp.z - wz) < CarL * 0.55f) return false;
                }
                for (int i = 0; i < _rails.Count; i++)
                {
                    Car q = _rails[i];
                    if (q == u || !RailLive(q)) continue;
                    Vector3 qp = q.root.position * U;
                    // Rails block over a wider square that includes half their length; they are
                    // tested at their drawn root position.
                    float half = CarL * 0.55f + q.kind.l * 0.5f;
                    if (Mathf.Abs(qp.x - wx) < half && Mathf.Abs(qp.z - wz) < half) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps every lane's cars at least a car length plus the minimum gap apart, centre to centre,
        /// including across the wrap from one end of the span to the other.
        /// </summary>
        private void EnforceCarSeparation()
        {
            // Last frame's buckets are emptied and returned to the pool before the map is rebuilt.
            foreach (KeyValuePair<long, List<Car>> pair in _laneMap)
            {
                pair.Value.Clear();
                _lanePool.Add(pair.Value);
            }
            _laneMap.Clear();
            // Turning cars are left out; they are on no lane.
            for (int i = 0; i < _cars.Count; i++)
            {
                Car c = _cars[i];
                if (c == null || c.loose || c.parked || c.bway || c.turn != null) continue;
                // Bucket key: axis at bit 40, dir + 2 (1 or 3) at bit 36, and the lane rounded to
                // an 8-unit band. A car along Z with dir −1 on lane 96 gets (1 << 40) ^ (1 << 36)
                // ^ 12.
                long key = ((c.alongZ ? 1L : 0L) << 40) ^ ((Mathf.RoundToInt(c.dir) + 2L) << 36) ^ Mathf.RoundToInt(c.lane / 8f);
                if (!_laneMap.TryGetValue(key, out List<Car> bucket))
                {
                    int last = _lanePool.Count - 1;
                    if (last >= 0)
                    {
                        bucket = _lanePool[last];
                        _lanePool.RemoveAt(last);
                    }
                    else bucket = new List<Car>(8);
                    _laneMap[key] = bucket;
                }
                bucket.Add(c);
            }

            // Minimum centre-to-centre spacing: 43.68 + 6 = 49.68.
            const float pitch = CarL + CarMinGap;
            foreach (KeyValuePair<long, List<Car>> pair in _laneMap)
            {
                List<Car> lane = pair.Value;
                if (lane.Count < 2) continue;
                // The lane wraps over twice the span; the first car's span is used for the whole
                // bucket.
                float loop = lane[0].span * 2f;
                // Cars are sorted by pos whatever their direction, so each car is pushed toward
                // higher pos, away from the one below it.
                lane.Sort((x, y) => x.pos.CompareTo(y.pos));
                for (int i = 1; i < lane.Count; i++)
                {
                    if (lane[i].pos - lane[i - 1].pos < pitch)
                    {
                        // A car less than a pitch past its neighbour is moved to exactly one pitch
                        // and capped to that neighbour's speed.
                        lane[i].pos = lane[i - 1].pos + pitch;
                        if (lane[i].speed > lane[i - 1].speed) lane[i].speed = lane[i - 1].speed;
                    }
                }
                // Gap across the wrap from the highest car back round to the lowest. With span
                // 1000, cars at −990 and 960 are −990 + 2000 − 960 = 50 apart, which is enough.
                float wrapGap = lane[0].pos + loop - lane[lane.Count - 1].pos;
                if (wrapGap < pitch)
                {
                    // A short wrap gap is split in two by shifting every car down by half the
                    // shortfall; the lane is then re-spaced upward.
                    float shift = (pitch - wrapGap) * 0.5f;
                    for (int i = 0; i < lane.Count; i++) lane[i].pos -= shift;
                    for (int i = 1; i < lane.Count; i++)
                        if (lane[i].pos - lane[i - 1].pos < pitch) lane[i].pos = lane[i - 1].pos + pitch;
                }
                // Positions pushed outside ±span are wrapped back by one loop.
                for (int i = 0; i < lane.Count; i++)
                {
                    if (lane[i].pos > lane[i].span) lane[i].pos -= loop;
                    else if (lane[i].pos < -lane[i].span) lane[i].pos += loop;
                }
            }
        }

        /// <summary>Free road ahead of the car: the nearest car, obstacle, walker or closed district edge in its lane.</summary>
        private float Following(Car c)
        {
            // Infinity means open road; every source below can only shorten it.
            float gap = float.PositiveInfinity;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                // Only flowing cars on the same axis, in the same direction and within 6 laterally
                // count.
                if (q == c || q.loose || q.parked || q.bway || q.alongZ != c.alongZ || q.dir != c.dir || Mathf.Abs(q.lane - c.lane) > 6f) continue;
                // Centre distance minus one CarL gives the bumper gap between two nominal cars.
                float ahead = (q.pos - c.pos) * c.dir - CarL;
                // The test keeps only cars whose centre is ahead of this one's; a slight overlap
                // gives a negative gap, which StepCar treats as zero.
                if (ahead > -CarL && ahead < gap) gap = ahead;
            }
            // Each system in turn may shorten the gap for obstacles it owns.
            gap = SwingLooseCars.NarrowGapForLane(c, gap);
            gap = SwingCopCars.NarrowGapForLane(c, gap);
            gap = SwingVanController.NarrowGapForLane(c, gap);
            gap = SwingStoreResponders.NarrowGapForLane(c, gap);
            gap = SwingStreetProps.NarrowGapForLane(c, gap);
            // Kept so RailWaits can tell whether a walker was the nearest obstacle.
            float beforeWalkers = gap;
            gap = SwingBystanders.WalkerGapForLane(c, gap);
            if (c.IsRail) RailWaits(c, gap < beforeWalkers);

            // The warehouse district's bounds act as a wall for any lane that runs through them:
            // the gap is cut to one CarL short of the near edge.
            SwingWarehouseDistrict.GetWorldBounds(out float minX, out float maxX, out float minZ, out float maxZ);
            if (c.alongZ)
            {
                if (c.lane >= minX && c.lane <= maxX)
                {
                    float wall = ((c.dir > 0f ? minZ : maxZ) - c.pos) * c.dir - CarL;
                    if (wall > -CarL && wall < gap) gap = wall;
                }
            }
            else if (c.lane >= minZ && c.lane <= maxZ)
            {
                float wall = ((c.dir > 0f ? minX : maxX) - c.pos) * c.dir - CarL;
                if (wall > -CarL && wall < gap) gap = wall;
            }
            // A rail's nose reaches past half CarL, so its gap shrinks by the difference; crossing
            // traffic from ArcGap can shorten it further.
            if (c.IsRail) gap = Mathf.Min(gap - (c.railNose - CarL * 0.5f), ArcGap(c));
            return gap;
        }

        private float SignalGap(Car c)
        {
            // Same nearest-block-ahead rule as TryTurn.
            float cell = c.alongZ ? SwingCityBoxes.CellZ : SwingCityBoxes.CellX;
            int k = c.dir > 0 ? Mathf.CeilToInt(c.pos / cell - 0.5f) : Mathf.FloorToInt(c.pos / cell - 0.5f);
            float centre = (k + 0.5f) * cell;
            // Distance from the car's nose to the near kerb of the crossing road, which is the
            // stop line.
            float gap = (centre - c.pos) * c.dir - SwingRoads.HalfWidth(!c.alongZ) - c.NoseReach;
            // Past the line, or more than 9 CarL (about 393) short of it, the signal is ignored.
            if (gap <= 0 || gap >= CarL * 9f) return -1f;

            // Takes the lane slot's offset off to get the road centreline, from which the grid
            // index of this street is found.
            float lane2 = c.lane - SwingRoads.LaneSide(c.alongZ) * c.dir * SwingRoads.LaneCentre(c.alongZ, c.laneIdx);
            int gridX = c.alongZ ? Mathf.RoundToInt(lane2 / SwingCityBoxes.CellX - 0.5f) : k;
            int gridZ = c.alongZ ? k : Mathf.RoundToInt(lane2 / SwingCityBoxes.CellZ - 0.5f);
            // Signal state for the junction at this block and street.
            string st = TlState(gridX, gridZ, c.alongZ);
            // Red always stops. Amber stops only a car more than 1.2 CarL (about 52.4) short of
            // the line; anything closer goes on.
            bool stop = st == "red" || (st == "amber" && gap > CarL * 1.2f);
            // a rail does not enter the junction unless there is room for its whole body beyond it
            if (!stop && c.IsRail && !RailBoxClear(c, centre)) stop = true;
            // on green a rail goes only if its whole body can clear the junction in the green that is left,
            // unless it can no longer stop in time
            if (!stop && c.IsRail && st == "green")
            {
                // Distance the rail must cover to clear the junction: the gap, the crossing road's
                // full width, and its whole body.
                float body = gap + SwingRoads.HalfWidth(!c.alongZ) * 2f + c.railNose + c.railTail;
                // Time to clear, figured at a speed of at least 55 so a rail crawling up to the
                // line does not always wait.
                float leaveT = body / Mathf.Max(c.speed, 55f);
                float greenLeft = GreenLeft(gridX, gridZ, c.alongZ);
                // Braking distance at 60% of an adjusted grip, plus 4. At speed 80 that is 6400 /
                // 214.8 + 4 ≈ 33.8; a rail already inside it carries on.
                float brakeRoom = c.speed * c.speed / (2.1f * CarGravity * 0.6f) + 4f;
                if (leaveT > greenLeft && gap > brakeRoom) stop = true;
            }
            if (!stop) return -1f;
            return gap; // front bumper is the stop line
        }

        /// <summary>Seconds of green left on this direction's axis.</summary>
        private float GreenLeft(int gx, int gz, bool axisZ)
        {
            // Same phase split as TlState: on the Z axis at p = 3 this returns 4.5 s, and on a red
            // axis it returns 0.
            float p = TlPhase(gx, gz);
            float ns = 7.5f;
            bool green = axisZ ? p < ns : p >= ns;
            return green ? ns - (axisZ ? p : p - ns) : 0f;
        }

        /// <summary>
        /// The stretch through and beyond a junction is clear for a rail when no slow or stopped car
        /// in its lane sits there.
        /// </summary>
        private bool RailBoxClear(Car c, float centre)
        {
            // The stretch runs from one half-width and a nose behind the junction centre to a
            // half-width, the rail's full length, half CarL and 14 beyond it.
            float half = SwingRoads.HalfWidth(!c.alongZ);
            float from = -half - c.railNose;
            float to = half + c.railNose + c.railTail + CarL * 0.5f + 14f;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                // Only slow cars (speed 25 or less), not turning, in the same lane and direction,
                // block the stretch; moving traffic will have cleared it.
                if (q.loose || q.parked || q.bway || q.turn != null || q.alongZ != c.alongZ || q.dir != c.dir || q.speed > 25f || Mathf.Abs(q.lane - c.lane) > 6f) continue;
                float rel = (q.pos - centre) * c.dir;
                if (rel > from && rel < to) return false;
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                if (q == c || !RailLive(q) || q.turn != null || q.alongZ != c.alongZ || q.dir != c.dir || q.speed > 25f || Mathf.Abs(q.lane - c.lane) > 6f) continue;
                float rel = (q.pos - centre) * c.dir;
                // Another rail counts from its own nose as well.
                if (rel > from && rel < to + q.railNose) return false;
            }
            return true;
        }

        /// <summary>Moves the car to the nearest free lane beside it, if the road ahead there is open.</summary>
        private bool TryLaneChange(Car c)
        {
            // Candidates are tried in order: one lane over either side, then two.
            int count = SwingRoads.LaneCount(c.alongZ);
            // Road centreline, with the current lane slot's offset taken off.
            float centre = c.lane - SwingRoads.LaneSide(c.alongZ) * c.dir * SwingRoads.LaneCentre(c.alongZ, c.laneIdx);
            foreach (int idx in new[] { c.laneIdx + 1, c.laneIdx - 1, c.laneIdx + 2, c.laneIdx - 2 })
            {
                if (idx < 0 || idx >= count) continue;
                float goal = SwingRoads.LaneAt(c.alongZ, centre, c.dir, idx);
                // A rail needs its whole body's window free in the target lane.
                bool ok = !c.IsRail || RailLaneFree(c, goal);
                if (ok && !c.IsRail)
                {
                    for (int i = 0; i < _rails.Count; i++)
                    {
                        Car r = _rails[i];
                        // A car may not cut in beside a rail: any live rail within 8 of the target
                        // lane along the rail's length, with a CarL margin each end, blocks the
                        // move.
                        if (!RailLive(r) || r.alongZ != c.alongZ || Mathf.Abs(r.lane - goal) > 8f) continue;
                        float rel = (r.pos - c.pos) * c.dir;
                        if (rel > -r.railNose - CarL && rel < r.railTail + CarL) { ok = false; break; }
                    }
                }
                // Three probes ahead in the target lane, at 34.944, 69.9 and 104.8, must be on
                // allowed road and clear of vans and loose cars.
                for (int step = 1; step <= 3 && ok; step++)
                {
                    float a = c.pos + c.dir * (34.944f * step);
                    float wx = c.alongZ ? goal : a;
                    float wz = c.alongZ ? a : goal;
                    if (!SwingRoads.RoadAllowed(wx, wz, 6f) || SwingVan.PointBlocked(wx, wz, 1f) || SwingLooseCars.LooseCarAt(wx, wz, 15.288f))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    // The lane slot changes now; JamLaneChange eases lane toward laneGoal over the
                    // next frames.
                    c.laneIdx = idx;
                    c.laneGoal = goal;
                    // A new patience of 1.5–4.5 s before the next jam lane change.
                    c.patience = 1.5f + Random.value * 3f;
                    c.jamT = 0f;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A horn from <paramref name="fromSource"/> facing <paramref name="forward"/>: cars ahead in its path,
        /// facing the same way, try to move over, and some honk back.
        /// </summary>
        public static void Honked(Vector3 fromSource, Vector3 forward, Car his)
        {
            // Does nothing while the component has not woken.
            SwingTraffic self = Instance;
            if (self == null) return;
            float fx = forward.x, fz = forward.z;
            for (int i = 0; i < self._cars.Count; i++)
            {
                Car c = self._cars[i];
                // The honking car itself, and inactive, loose, parked and bway cars, ignore the
                // horn.
                if (c == null || c == his || c.loose || c.parked || c.bway || c.root == null || !c.root.gameObject.activeInHierarchy) continue;
                Vector3 p = c.root.position * U;
                float dx = p.x - fromSource.x, dz = p.z - fromSource.z;
                // ahead is the distance along the horn's facing and side the distance across it,
                // both on the ground plane.
                float ahead = dx * fx + dz * fz;
                float side = Mathf.Abs(dx * fz - dz * fx);
                // Only cars 0–300 ahead and within 26 of the horn's line react.
                if (ahead <= 0f || ahead > 300f || side > 26f) continue;
                Vector3 f = c.root.forward;
                // Heading must be within 60° of the horn's (dot product at least 0.5), so oncoming
                // traffic ignores it.
                if (f.x * fx + f.z * fz < 0.5f) continue;
                if (Mathf.Abs(c.laneGoal - c.lane) >= 0.6f) continue; // already moving over
                // 80% try to move over; a car that does not move over has a 30% chance to honk
                // back, but only if it has a driver.
                if (Random.value < 0.8f && self.TryLaneChange(c)) continue;
                if (Random.value < 0.3f && SwingTrafficOccupants.HasDriver(c))
                    self.StartCoroutine(HonkBack(c, Random.Range(0.35f, 0.8f)));
            }
            for (int i = 0; i < self._rails.Count; i++)
            {
                Car c = self._rails[i];
                if (!RailLive(c) || c.turn != null) continue;
                Vector3 p = c.root.position * U;
                float dx = p.x - fromSource.x, dz = p.z - fromSource.z;
                float ahead = dx * fx + dz * fz;
                float side = Mathf.Abs(dx * fz - dz * fx);
                // Rails react from slightly further, up to 340 ahead.
                if (ahead <= 0f || ahead > 340f || side > 26f) continue;
                Vector3 f = c.root.forward;
                if (f.x * fx + f.z * fz < 0.5f || Mathf.Abs(c.laneGoal - c.lane) >= 0.6f) continue;
                if (Random.value < 0.8f && self.TryLaneChange(c)) continue;
                // A rail that stays put has a 40% chance to honk back, with no driver check.
                if (Random.value < 0.4f)
                    self.StartCoroutine(HonkBack(c, Random.Range(0.35f, 0.8f)));
            }
        }

        /// <summary>
        /// Delay of 0.35–0.8 s; the car is checked again afterwards since it may have been
        /// destroyed meanwhile.
        /// </summary>
        private static IEnumerator HonkBack(Car c, float after)
        {
            yield return new WaitForSeconds(after);
            if (c != null && c.root != null) SwingSfx.Sea("horn", c.root.position, 1f, 30f);
        }

        /// <summary>A car stuck in a jam long enough looks for another lane; a lane change in progress is eased in.</summary>
        private void JamLaneChange(Car c, float dt, float gap)
        {
            // Jammed means slower than 6 with less than 21 of gap; any other frame resets the
            // timer.
            bool jammed = c.speed < 6f && gap < 21f;
            c.jamT = jammed ? c.jamT + dt : 0f;
            // After 3.5 s plus patience (3.5 s in all while patience is still 0) the car looks for
            // another lane, unless it is already changing.
            if (c.jamT > 3.5f + c.patience && Mathf.Abs(c.laneGoal - c.lane) < 0.6f) TryLaneChange(c);
            if (Mathf.Abs(c.laneGoal - c.lane) > 0.05f)
            {
                // Lateral easing at up to 22 per second (7 for rails), never overshooting
                // laneGoal.
                float step = Mathf.Sign(c.laneGoal - c.lane) * Mathf.Min(Mathf.Abs(c.laneGoal - c.lane), (c.IsRail ? 7f : 22f) * dt);
                c.lane += step;
                // A car changing lanes keeps at least 16 of speed so the move happens even from a
                // standstill.
                c.speed = Mathf.Max(c.speed, 16f);
            }
        }

        /// <summary>
        /// Places the model on the street surface. The heading is taken from actual travel since the last write;
        /// a rail's heading turns at a limited rate and its body sits ahead of the lane point by its lead.
        /// </summary>
        private void Write(Car c, float dt)
        {
            Vector3 w = c.WorldPos;
            // Car state is flat; the drawn height comes from the street surface under the car.
            w.y = SwingCityBoxes.StreetSurfaceHeightAt(w.x, w.z);
            // Rails are placed further down, offset by their lead.
            if (!c.IsRail) c.root.position = w / U;
            // Heading from the lane when there is no earlier point to compare.
            float yaw = c.alongZ ? (c.dir > 0f ? 0f : 180f) : (c.dir > 0f ? 90f : -90f);
            if (c.hasPreviousWorld)
            {
                float dx = w.x - c.previousWorld.x, dz = w.z - c.previousWorld.z;
                // The move since the last write sets the heading if it is longer than about 0.063
                // and not backward against the current facing; otherwise the old heading stands.
                Vector3 fwd = c.root.forward;
                // a stall or a backward nudge keeps the old heading
                if (dx * dx + dz * dz > 0.004f && dx * fwd.x + dz * fwd.z >= 0f) yaw = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
                else yaw = c.root.eulerAngles.y;
            }
            // Rails turn toward the new heading at no more than 110° per second.
            if (c.IsRail && c.hasPreviousWorld && dt > 0f)
                yaw = Mathf.MoveTowardsAngle(c.root.eulerAngles.y, yaw, RailTurnRate * dt);
            // Recorded after the rotation so the next frame measures from this point.
            c.root.rotation = Quaternion.Euler(0f, yaw, 0f);
            c.previousWorld = w;
            c.hasPreviousWorld = true;
            if (c.IsRail)
            {
                // The rail body is drawn railLead ahead of the lane point along its heading: at
                // yaw 90 and lead 10 it sits 10 further along +X.
                float r = yaw * Mathf.Deg2Rad;
                Vector3 at = w + new Vector3(Mathf.Sin(r), 0f, Mathf.Cos(r)) * c.railLead;
                at.y = SwingCityBoxes.StreetSurfaceHeightAt(at.x, at.z);
                c.root.position = at / U;
                // dt 0 (placement) skips the truck's wheel roll and the car animation.
                if (dt > 0f) SwingWorkTrucks.Rolled(c, dt);
                return;
            }
            // Animation gets the absolute speed, so a car running in −dir still animates forward.
            if (dt > 0f) SwingFidelityCar.Animate(c, 0f, Mathf.Abs(c.vel), 0f, dt);
        }

        /// <summary>Whether a source-space point is within <paramref name="metres"/> of the player, on the ground plane.</summary>
        private bool NearHim(Vector3 wSource, float metres)
        {
            // With no player transform nothing counts as near.
            if (_playerT == null) return false;
            // Compared in Unity units, so 100 here is 676 source units.
            Vector3 d = wSource / U - _playerT.position;
            return d.x * d.x + d.z * d.z < metres * metres;
        }

        /// <summary>Whether a source-space point is within 2500 of the player and not hidden from view.</summary>
        private bool InHisSight(Vector3 wSource)
        {
            // 2500 is in source units here; beyond it a point is out of sight whatever
            // SwingBystanders says.
            if (_playerT != null && (wSource - _playerT.position * U).sqrMagnitude > 2500f * 2500f) return false;
            return !SwingBystanders.HiddenFromView(wSource);
        }

        public int Target => carCount;

        public int LiveCount => _cars.Count;

        private void PlaceNear(Car c, bool first)
        {
            PlaceNear(c, first, 0);
        }

        /// <summary>
        /// Each call picks a random axis, direction, street and spot, then tries up to 16
        /// positions. Failing all of them it starts afresh, for up to 8 rounds in all.
        /// </summary>
        private void PlaceNear(Car c, bool first, int attempt)
        {
            const int tries = 16;
            int cityRadius = SwingCityBoxes.CityRadius;
            // The player's focus point in source units, or the origin without a player.
            Vector3 focus = _playerT ? SwingDetailFocus.Centre(_playerT.position) * U : Vector3.zero;
            c.alongZ = Random.value < 0.5f;
            c.dir = Random.value < 0.5f ? 1f : -1f;
            c.deadEnd = false;
            c.turn = null;
            c.pendingForced = false;
            c.hasPending = false;

            // The first fleet gathers around (0, −CellZ); later cars around the player's focus.
            float nearX = first ? 0f : focus.x;
            float nearZ = first ? -SwingCityBoxes.CellZ : focus.z;
            float cell = c.alongZ ? SwingCityBoxes.CellX : SwingCityBoxes.CellZ;
            float along = c.alongZ ? nearX : nearZ;
            float cross = c.alongZ ? nearZ : nearX;
            // a street within three blocks of the focus
            float crossSnap = (Mathf.Clamp(Mathf.RoundToInt(along / cell) + (Random.Range(0, 7) - 3), -cityRadius, cityRadius - 1) + 0.5f) * cell;

            // The street is snapped to a block centre within three of the focus and clamped inside
            // the city. The lane slot on it is random.
            c.laneIdx = Random.Range(0, SwingRoads.LaneCount(c.alongZ));
            c.lane = SwingRoads.LaneAt(c.alongZ, crossSnap, c.dir, c.laneIdx);
            c.laneGoal = c.lane;
            float spanStep = c.alongZ ? SwingCityBoxes.CellZ : SwingCityBoxes.CellX;
            // Span covers the city plus half a cell, measured along the car's travel axis.
            c.span = (cityRadius + 0.5f) * spanStep;
            // Starts 500–2500 ahead of or behind the focus along the street, clamped to the span.
            float raw = (c.alongZ ? cross : along) + (Random.value < 0.5f ? -1f : 1f) * (500f + Random.value * 2000f);
            c.pos = Mathf.Clamp(raw, -c.span, c.span);
            // Rails cruise within ±12% of their rail cruise; other cars at 90–175.
            c.cruise = c.railCruise > 0f ? c.railCruise * Random.Range(0.88f, 1.12f) : Random.Range(90f, 175f);
            c.speed = c.cruise;
            c.vel = c.cruise * c.dir;
            c.jamT = 0f;
            c.panic = false;
            c.react = 0f;
            c.loose = false;
            c.hasPreviousWorld = false;

            bool ok = false;
            // Each failed check moves the car 4 CarL (about 174.7) further along its direction and
            // wraps it at the span.
            for (int attempt3 = 0; attempt3 < tries; attempt3++)
            {
                ok = true;
                // Traffic never runs inside a solid building's footprint: no road there, ever.
                float gx = c.alongZ ? c.lane : c.pos, gz = c.alongZ ? c.pos : c.lane;
                // Never inside a warehouse footprint, and the spot and the lane up to the next
                // centre must be open.
                if (SwingWarehouseDistrict.IsWarehouseWorld(gx, gz)) ok = false;
                if (ok && !LaneSpotDry(c)) ok = false;
                // a fresh car never appears in the player's view
                if (ok && !first && !SwingBystanders.OutOfSight(c.WorldPos, 1.4f))
                    ok = false;
                // A rail's nose and tail must both be on allowed ground and out of sight.
                if (ok && c.IsRail && !RailSpotHidden(c)) ok = false;
                // no car already close on the same lane
                if (ok)
                    for (int i = 0; i < _cars.Count; i++)
                    {
                        // Spacing from listed cars in the same lane (parked and loose included):
                        // 96.096, or for a rail 1.2 CarL plus its own reaches.
                        Car o = _cars[i];
                        if (o == c || o.alongZ != c.alongZ || Mathf.Abs(o.lane - c.lane) > 6f)
                            continue;
                        if (Mathf.Abs(o.pos - c.pos) < (c.IsRail
                            ? CarL * 1.2f + c.NoseReach + c.TailReach : 96.096f))
                        { ok = false; break; }
                    }
                if (ok)
                    for (int i = 0; i < _rails.Count; i++)
                    {
                        // Spacing from live rails includes their reaches plus this car's reach, or
                        // a CarL for an ordinary car.
                        Car o = _rails[i];
                        if (o == c || !RailLive(o) || o.alongZ != c.alongZ
                            || Mathf.Abs(o.lane - c.lane) > 6f) continue;
                        if (Mathf.Abs(o.pos - c.pos) < CarL * 1.2f + o.NoseReach + o.TailReach
                            + (c.IsRail ? c.NoseReach + c.TailReach : CarL)) { ok = false; break; }
                    }
                if (ok) break;
                c.pos += c.dir * CarL * 4f;
                if (Mathf.Abs(c.pos) > c.span)
                    c.pos = -c.span * c.dir;
            }
            // A full round of failures starts a new random placement.
            if (!ok && attempt < 7) { PlaceNear(c, first, attempt + 1); return; }
            // After 8 failed rounds, a later car is put 2500 from the focus unchecked; a
            // first-fleet car keeps the last position tried.
            if (!ok && !first)
                c.pos = Mathf.Clamp((c.alongZ ? cross : along) + (Random.value < 0.5f ? -1f : 1f) * 2500f, -c.span, c.span);
            // hasPreviousWorld is false, so Write takes the heading from the lane; dt 0 skips
            // animation.
            Write(c, 0);
        }

        /// <summary>Whether the car's spot is on land and its lane is open up to the next block centre.</summary>
        private bool LaneSpotDry(Car c)
        {
            float x = c.alongZ ? c.lane : c.pos;
            float z = c.alongZ ? c.pos : c.lane;
            // The body footprint plus 4 along the road must be on land.
            if (!SwingRoads.OnLand(x, z, c.alongZ, c.kind.l * 0.5f + 4f, c.kind.w * 0.5f)) return false;
            float cell = c.alongZ ? SwingCityBoxes.CellZ : SwingCityBoxes.CellX;
            // Same nearest-block-ahead rule as TryTurn: the lane must be open from the car to that
            // centre.
            int k = c.dir > 0f ? Mathf.CeilToInt(c.pos / cell - 0.5f) : Mathf.FloorToInt(c.pos / cell - 0.5f);
            return SwingRoads.LaneDry(c.alongZ, c.lane, c.pos, (k + 0.5f) * cell);
        }

        /// <summary>Whether the road leaving the junction in direction <paramref name="ndir"/> is open for a block.</summary>
        private static bool ExitDry(Car u, float centreA, float ndir)
        {
            bool nz = !u.alongZ;
            // Only lane slot 0 of the cross road is tested.
            float lane = SwingRoads.LaneAt(nz, centreA, ndir, 0);
            float cell = nz ? SwingCityBoxes.CellZ : SwingCityBoxes.CellX;
            // Open from the junction out to one turn radius plus a cell.
            return SwingRoads.LaneDry(nz, lane, u.lane, u.lane + ndir * (TurnR + cell));
        }

        /// <summary>
        /// Re-places cars that left the road, wait at a dead end out of view, or drifted too far from the focus;
        /// a car whose road ends just ahead in view holds there instead.
        /// </summary>
        private void Recycle()
        {
            // Needs the player for the focus and view tests.
            if (!_playerT) return;
            Vector3 focus = SwingDetailFocus.Centre(_playerT.position) * U;
            // Rails are handled first by their own rules.
            RecycleRails(focus);
            for (int i = 0; i < _cars.Count; i++)
            {
                Car c = _cars[i];
                if (c.loose || c.parked || c.bway) continue;

                Vector3 cp = c.WorldPos;
                Vector3 fwd = c.root ? c.root.forward : Vector3.forward;
                // A probe half a body length plus 2 ahead along the car's facing.
                float ext = c.kind.l * 0.5f + 2f;
                // The car's centre off the road or in a warehouse counts as off road; only the
                // probe off counts as the road ending ahead.
                bool offRoad = !SwingRoads.Dry(cp.x, cp.z) || SwingWarehouseDistrict.IsWarehouseWorld(cp.x, cp.z);
                bool coneOff = !SwingRoads.Dry(cp.x + fwd.x * ext, cp.z + fwd.z * ext);
                if ((offRoad || coneOff))
                {
                    // If only the probe is off and the car is in view, it waits there as a dead
                    // end rather than vanishing in sight.
                    if (!offRoad && InHisSight(cp))
                    {
                        c.deadEnd = true; c.speed = 0; c.vel = 0;
                        continue;
                    }
                    // Off-road cars are re-placed with damage and glass reset.
                    SwingCarDamage.Forget(c);
                    SwingCarGlass.RestoreAll(c.root);
                    PlaceNear(c, false); continue;
                }

                // A dead-end car leaves only once the player cannot see it.
                if (c.deadEnd && !InHisSight(cp))
                {
                    SwingCarDamage.Forget(c);
                    SwingCarGlass.RestoreAll(c.root);
                    PlaceNear(c, false); continue;
                }

                float dx = cp.x - focus.x, dz = cp.z - focus.z;
                // Cars more than 6500 from the focus are re-placed with gore cleared as well.
                if (dx * dx + dz * dz > 6500f * 6500f)
                {
                    SwingCarDamage.Forget(c);
                    SwingTrafficOccupants.ClearGore(c);
                    SwingCarGore.ClearCar(c.root);
                    SwingCarGlass.RestoreAll(c.root);
                    PlaceNear(c, false);
                }
            }
        }

        /// <summary>Whether a rail's body is still synced to its truck; false once it is gone or taken over.</summary>
        private static bool RailLive(Car c)
        {
            // The body is driven from here only while its truck exists, is set up, intact,
            // driverful and not taken or driven, and the body itself still exists.
            SwingVan v = c.truck;
            return v != null && v.initialized && !v.loose && !v.wrecked && !v.taken && !v.driven
                && !v.noDriver && c.root != null;
        }

        /// <summary>Starts managing a rail car and places it on a road.</summary>
        public void AddRail(Car c)
        {
            // A null car is ignored, and the Contains check keeps a car from being listed twice.
            if (c == null) return;
            if (!_rails.Contains(c)) _rails.Add(c);
            // Turn, pending and timer state is cleared so the placed body starts fresh.
            c.turn = null;
            c.hasPending = false; c.pendingForced = false; c.decidedK = int.MinValue; c.turnCd = 0f;
            c.jamT = 0f; c.struckT = 0f; c.panic = false; c.skid = 0f;
            // Placed by the non-first rules, so a rail never appears in view.
            PlaceNear(c, false);
            // The truck is synced at once so it matches the placed body before the next Update.
            SyncRail(c);
        }

        /// <summary>Stops managing a rail car, e.g. when its cop takes the truck.</summary>
        public void RemoveRail(Car c)
        {
            // The car is only dropped from the rail list.
            if (c != null) _rails.Remove(c);
        }

        /// <summary>Copies a rail car's position, heading and motion onto its truck.</summary>
        private static void SyncRail(Car c)
        {
            SwingVan v = c.truck;
            if (v == null || c.root == null) return;
            // The truck gets the drawn body's position in source units (railLead included) and a
            // yaw in radians.
            v.pos = c.root.position * U;
            v.yaw = c.root.eulerAngles.y * Mathf.Deg2Rad;
            v.speed = c.speed; v.alongZ = c.alongZ; v.dir = c.dir;
        }

        /// <summary>Whether both ends of a rail body are on allowed ground and out of the player's sight.</summary>
        private bool RailSpotHidden(Car c)
        {
            Vector3 wp = c.WorldPos;
            // Unit vector along the car's travel direction, used to find both ends of the body.
            Vector3 f = c.alongZ ? new Vector3(0, 0, c.dir) : new Vector3(c.dir, 0, 0);
            Vector3 pN = wp + f * c.railNose, pT = wp - f * c.railTail;
            if (!SwingWorkTrucks.SpotOk(pN) || !SwingWorkTrucks.SpotOk(pT)) return false;
            // Both ends must be out of sight with a 3.2 margin.
            return SwingBystanders.OutOfSight(pN, 3.2f) && SwingBystanders.OutOfSight(pT, 3.2f);
        }

        /// <summary>Whether `lane2` is free of traffic along the whole body of a rail changing into it, with room ahead.</summary>
        private bool RailLaneFree(Car c, float lane2)
        {
            // Window in the travel direction: a CarL behind the tail to 69.888 ahead of the nose,
            // mirrored for dir −1.
            float lo = c.dir > 0f ? c.pos - c.railTail - CarL : c.pos - c.railNose - 69.888f;
            float hi = c.dir > 0f ? c.pos + c.railNose + 69.888f : c.pos + c.railTail + CarL;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                // Parked cars count here as well as flowing ones; loose and bway cars do not.
                if (q == c || q.loose || q.bway || q.alongZ != c.alongZ || Mathf.Abs(q.lane - lane2) > 8f) continue;
                if (q.pos > lo - CarL * 0.5f && q.pos < hi + CarL * 0.5f) return false;
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                if (q == c || !RailLive(q) || q.alongZ != c.alongZ || Mathf.Abs(q.lane - lane2) > 8f) continue;
                // Other rails block with their nose reach added to the window.
                if (q.pos > lo - q.railNose && q.pos < hi + q.railNose) return false;
            }
            return true;
        }

        /// <summary>Whether a rail's turn arc and the first stretch of its exit lane are clear before it starts the turn.</summary>
        private bool ArcClear(Car u, float t, float ndir)
        {
            // Three probes: halfway round the arc, the rail's nose from there, and just past the
            // exit point.
            float r = u.TurnRadius;
            Vector3 fwd = u.alongZ ? new Vector3(0f, 0f, u.dir) : new Vector3(u.dir, 0f, 0f);
            Vector3 side = u.alongZ ? new Vector3(ndir, 0f, 0f) : new Vector3(0f, 0f, ndir);
            Vector3 corner = u.alongZ ? new Vector3(u.lane, 0f, t) : new Vector3(t, 0f, u.lane);
            // corner − fwd·r + side·r is the arc centre; adding (fwd − side)·r/√2 gives the 45°
            // point. Heading +Z and turning +X with r 34, that is the corner plus (9.96, 0,
            // −9.96).
            Vector3 mid = corner - fwd * r + side * r + (fwd - side) * r * 0.70710677f; // halfway round the arc
            // Heading at the arc's midpoint, halfway between the old and new directions.
            Vector3 midDir = (fwd + side) * 0.70710677f;
            Vector3 exit = corner + side * r;
            // Points must be clear by 10, or by 12 at the exit, plus each car's half-size.
            if (!SpotFree(u, mid, 10f) || !SpotFree(u, mid + midDir * u.railNose, 10f) || !SpotFree(u, exit + side * u.railNose * 0.6f, 12f))
                return false;
            bool nz = !u.alongZ;
            // Exit point's coordinate along the new axis, compared with pos of cars already there.
            float exitAlong = nz ? exit.z : exit.x;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                // Flowing, straight-running cars in the exit lane heading the same way as the
                // exit.
                if (q.loose || q.parked || q.bway || q.turn != null || q.alongZ != nz || q.dir != ndir || Mathf.Abs(q.lane - t) > 8f) continue;
                float rel = (exitAlong - q.pos) * ndir;
                // A car already past the exit point by no more than half CarL, or due to reach it
                // within 2 s plus a CarL, blocks the turn.
                if (rel > -CarL * 0.5f && rel < q.speed * 2f + CarL) return false;
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                if (q == u || !RailLive(q) || q.turn != null || q.alongZ != nz || q.dir != ndir || Mathf.Abs(q.lane - t) > 8f) continue;
                float rel = (exitAlong - q.pos) * ndir;
                // Other rails are tested the same way, with their nose reach added.
                if (rel > -q.railNose && rel < q.speed * 2f + CarL + q.railNose) return false;
            }
            return true;
        }

        /// <summary>Whether something stands just ahead of a turning rail on its arc, or another rail lies across its body.</summary>
        private bool ArcBlocked(Car u, Turn T)
        {
            // Tangent of travel at the current arc point; the sweep's sign picks which way round.
            float r = u.TurnRadius;
            float th = T.th0 + T.sweep * Mathf.Min(1f, T.s);
            float tx = -Mathf.Sin(th) * Mathf.Sign(T.sweep);
            float tz = Mathf.Cos(th) * Mathf.Sign(T.sweep);
            // Look-ahead reaches past the nose by at least 6, and by 0.45 s of travel at speed.
            float reach = u.railNose + Mathf.Max(6f, u.speed * 0.45f);
            var ahead = new Vector3(T.cx + Mathf.Cos(th) * r + tx * reach, 0f, T.cz + Mathf.Sin(th) * r + tz * reach);
            // Any car or rail near that point blocks the turn.
            if (!SpotFree(u, ahead, 9f)) return true;
            float px = T.cx + Mathf.Cos(th) * r;
            float pz = T.cz + Mathf.Sin(th) * r;
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                if (q == u || !RailLive(q)) continue;
                Vector3 qp = q.root.position * U;
                // Only rails within 130 of the arc point are tested further.
                if ((qp.x - px) * (qp.x - px) + (qp.z - pz) * (qp.z - pz) > 130f * 130f) continue;
                Vector3 qf = q.root.forward;
                // Samples the line from the tail to the look-ahead every 14, testing each point in
                // the other rail's local frame.
                for (float m = -u.railTail; m <= reach; m += 14f)
                {
                    float dx = px + tx * m - qp.x;
                    float dz = pz + tz * m - qp.z;
                    // Blocked if a sample lies within that rail's half-length + 3 along it and
                    // within both half-widths + 1 across it.
                    if (Mathf.Abs(dx * qf.x + dz * qf.z) < q.kind.l * 0.5f + 3f
                        && Mathf.Abs(dx * qf.z - dz * qf.x) < q.kind.w * 0.5f + u.kind.w * 0.5f + 1f)
                        return true;
                }
            }
            return false;
        }

        /// <summary>A rail held behind a walker for a while asks its truck to let the walker pass.</summary>
        private static void RailWaits(Car c, bool forHim)
        {
            // Uses the raw frame time, not Update's clamped dt. The timer runs only while a walker
            // is the nearest obstacle and the rail is almost stopped.
            c.railWalk = forHim && c.speed < 3f ? c.railWalk + Time.deltaTime : 0f;
            if (c.railWalk > 4f)
            {
                c.railWalk = 0f;
                // After 4 s held, the truck is told to let walkers pass for the next 4 s and the
                // timer restarts.
                c.truck.letPassUntil = Time.time + 4f;
            }
        }

        /// <summary>Whether a rail body stands just ahead of a turning car on its arc.</summary>
        private bool CarArcBlocked(Car u, Turn T, float R)
        {
            // Same arc tangent as ArcBlocked, with a shorter look-ahead of half CarL plus max(6,
            // 0.4 × speed).
            float th = T.th0 + T.sweep * Mathf.Min(1f, T.s);
            float sign = Mathf.Sign(T.sweep);
            float tx = -Mathf.Sin(th) * sign;
            float tz = Mathf.Cos(th) * sign;
            float reach = CarL * 0.5f + Mathf.Max(6f, u.speed * 0.4f);
            float ax = T.cx + Mathf.Cos(th) * R + tx * reach;
            float az = T.cz + Mathf.Sin(th) * R + tz * reach;
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                if (!RailLive(q)) continue;
                Vector3 qp = q.root.position * U;
                float dx = ax - qp.x, dz = az - qp.z;
                // Only rails within 90 of the look-ahead point are tested.
                if (dx * dx + dz * dz > 90f * 90f) continue;
                Vector3 qf = q.root.forward;
                float along = dx * qf.x + dz * qf.z;
                float across = dx * qf.z - dz * qf.x;
                // Blocked if the point lies inside the rail's footprint grown by 8 along it and 10
                // across it.
                if (Mathf.Abs(along) < q.kind.l * 0.5f + 8f && Mathf.Abs(across) < q.kind.w * 0.5f + 10f) return true;
            }
            return false;
        }

        /// <summary>
        /// Gap from a rail's nose to anything crossing its lane ahead: cars turning or on the other axis, and turning rails.
        /// Held too long at a short gap, it pushes on for a few seconds.
        /// </summary>
        private float ArcGap(Car c)
        {
            float gap = float.PositiveInfinity;
            // During a give-up window crossing traffic is ignored entirely.
            if (Time.time < c.railGoAt) return gap;
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                if (q.loose || q.parked || q.bway || q.root == null) continue;
                // Only turning cars, or cars on the other axis, count as crossing traffic.
                if (q.turn == null && q.alongZ == c.alongZ) continue;
                Vector3 qp = q.WorldPos;
                float ahead = ((c.alongZ ? qp.z : qp.x) - c.pos) * c.dir;
                // Considered from a CarL behind the rail's centre to its nose + 140 ahead.
                if (ahead <= -CarL || ahead > c.railNose + 140f) continue;
                // And only within 20.92 of the rail's lane.
                if (Mathf.Abs((c.alongZ ? qp.x : qp.z) - c.lane) > 20.92f) continue;
                // Gap from the rail's nose to the crossing car's near side.
                float g = ahead - c.railNose - CarL * 0.5f;
                if (g < gap) gap = g;
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                // Only rails mid-turn count here.
                if (q == c || q.turn == null || !RailLive(q)) continue;
                Vector3 qp = q.root.position * U;
                float ahead = ((c.alongZ ? qp.z : qp.x) - c.pos) * c.dir;
                if (ahead <= -CarL || ahead > c.railNose + 160f) continue;
                // The lateral window is the turning rail's half-length plus half CarW.
                if (Mathf.Abs((c.alongZ ? qp.x : qp.z) - c.lane) > q.kind.l * 0.5f + CarW * 0.5f) continue;
                float g = ahead - c.railNose - q.kind.l * 0.5f;
                if (g < gap) gap = g;
            }
            // Held more than 5 s in all at a short gap and near standstill, the rail ignores
            // crossing traffic for 3 s. Otherwise the hold time bleeds away.
            if (gap < 21f && c.speed < 6f)
            {
                c.railHeld += Time.deltaTime;
                if (c.railHeld > 5f)
                {
                    c.railHeld = 0f;
                    c.railGoAt = Time.time + 3f;
                    return float.PositiveInfinity;
                }
            }
            else c.railHeld = Mathf.Max(0f, c.railHeld - Time.deltaTime);
            return gap;
        }

        /// <summary>Whether no car or rail body lies within its half-length plus <paramref name="pad"/> of a point.</summary>
        private bool SpotFree(Car u, Vector3 at, float pad)
        {
            // Loose cars count here too, unlike most checks.
            for (int i = 0; i < _cars.Count; i++)
            {
                Car q = _cars[i];
                if (q == u || q.root == null) continue;
                // Loose and parked cars are tested where they are drawn, flowing cars at their
                // lane point.
                Vector3 qp = q.loose || q.parked ? q.root.position * U : q.WorldPos;
                // Parked cars stand side-on to the lane, so their half-width is used.
                float r = (q.parked ? q.kind.w : q.kind.l) * 0.5f + pad;
                if ((qp.x - at.x) * (qp.x - at.x) + (qp.z - at.z) * (qp.z - at.z) < r * r) return false;
            }
            for (int i = 0; i < _rails.Count; i++)
            {
                Car q = _rails[i];
                // Rails are tested at their drawn root, by half-length plus pad.
                if (q == u || q.root == null || !RailLive(q)) continue;
                Vector3 qp = q.root.position * U;
                float r = q.kind.l * 0.5f + pad;
                if ((qp.x - at.x) * (qp.x - at.x) + (qp.z - at.z) * (qp.z - at.z) < r * r) return false;
            }
            return true;
        }

        /// <summary>Keeps rails from running into cars and rails ahead, and pushes cars out from under a rail's tail.</summary>
        private void SeparateRails()
        {
            // Turning rails are skipped; only a rail running straight in a lane is compared.
            for (int i = 0; i < _rails.Count; i++)
            {
                Car r = _rails[i];
                if (!RailLive(r) || r.turn != null) continue;
                for (int j = 0; j < _cars.Count; j++)
                {
                    Car q = _cars[j];
                    // Same axis, direction and lane within 6, flowing and not turning.
                    if (q.loose || q.parked || q.bway || q.turn != null || q.alongZ != r.alongZ || q.dir != r.dir || Mathf.Abs(q.lane - r.lane) > 6f) continue;
                    float rel = (q.pos - r.pos) * r.dir;
                    if (rel > 0f)
                    {
                        // A car ahead within the rail's nose plus half its own length caps the
                        // rail's speed to its own.
                        if (rel < r.railNose + q.kind.l * 0.5f && r.speed > q.speed) r.speed = q.speed;
                    }
                    else
                    {
                        // A car behind overlapping the tail by any amount (with a 1.5 margin) is
                        // pushed back by at most 3 a frame and capped to the rail's speed.
                        float overlap = r.railTail + q.kind.l * 0.5f + 1.5f + rel;
                        if (overlap > 0f)
                        {
                            q.pos -= r.dir * Mathf.Min(overlap, 3f);
                            if (q.speed > r.speed) q.speed = r.speed;
                        }
                    }
                }
                for (int j = 0; j < _rails.Count; j++)
                {
                    Car q = _rails[j];
                    if (q == r || !RailLive(q) || q.turn != null || q.alongZ != r.alongZ || q.dir != r.dir || Mathf.Abs(q.lane - r.lane) > 6f) continue;
                    float rel = (q.pos - r.pos) * r.dir;
                    // A rail ahead within this rail's nose plus its tail caps this rail's speed.
                    if (rel >= 0f && rel < r.railNose + q.railTail && r.speed > q.speed) r.speed = q.speed;
                }
            }
        }

        /// <summary>As <see cref="Recycle"/> for rails, which are also re-placed after a long jam out of view.</summary>
        private void RecycleRails(Vector3 p)
        {
            for (int i = 0; i < _rails.Count; i++)
            {
                Car r = _rails[i];
                if (!RailLive(r)) continue;
                Vector3 rp = r.WorldPos;
                Vector3 fwd = r.root.forward;
                // Probe ahead of the nose, by the same road test as Recycle.
                float ext = r.railNose + 2f;
                bool offRoad = !SwingRoads.Dry(rp.x, rp.z) || SwingWarehouseDistrict.IsWarehouseWorld(rp.x, rp.z);
                bool coneOff = !SwingRoads.Dry(rp.x + fwd.x * ext, rp.z + fwd.z * ext);
                // Seen includes being within 100 Unity units of the player, so a rail close behind
                // the player still counts as visible.
                bool seen = InHisSight(rp) || NearHim(rp, 100f);
                float dx = rp.x - p.x, dz = rp.z - p.z;
                // The road ending just ahead in sight holds the rail as a dead end.
                if (!offRoad && coneOff && seen)
                {
                    r.deadEnd = true;
                    r.speed = 0f;
                    r.vel = 0f;
                }
                else if (offRoad || coneOff || (r.deadEnd && !seen) || (r.jamT > 25f && !seen) || dx * dx + dz * dz > 6500f * 6500f)
                {
                    // The truck's own state is reset before the body moves, and synced after.
                    SwingWorkTrucks.Fresh(r);
                    r.turn = null;
                    PlaceNear(r, false);
                    SyncRail(r);
                }
            }
        }

        /// <summary>The car whose axis-aligned footprint, grown by <paramref name="pad"/>, holds a point.</summary>
        public static Car VanCarAt(float x, float z, float pad = 0f, Car skip = null)
        {
            SwingTraffic self = Instance;
            if (self == null) return null;
            // The snapshot's cell list when one covers this point and pad, otherwise every car.
            List<Car> list = StillAt(x, z, pad) ?? self._cars;
            for (int i = 0; i < list.Count; i++)
            {
                Car c = list[i];
                if (c == skip) continue;
                // Loose cars use a square of half CarL about their drawn root.
                if (c.loose)
                {
                    if (c.root == null) continue;
                    Vector3 lp = c.root.position * U;
                    float half = CarL * 0.5f;
                    if (Mathf.Abs(x - lp.x) < half + pad && Mathf.Abs(z - lp.z) < half + pad) return c;
                }
                else
                {
                    // Road cars use their footprint turned to the lane: width on X for Z travel,
                    // length on X otherwise.
                    float hx = (c.alongZ ? c.kind.w : c.kind.l) * 0.5f;
                    float hz = (c.alongZ ? c.kind.l : c.kind.w) * 0.5f;
                    Vector3 wp = c.WorldPos;
                    // A road car whose GameObject is gone is skipped.
                    if (Mathf.Abs(x - wp.x) < hx + pad && Mathf.Abs(z - wp.z) < hz + pad && c.root != null) return c;
                }
            }
            return null;
        }

        /// <summary>The nearest car whose round footprint, grown by <paramref name="pad"/>, holds a point.</summary>
        public static Car CarNear(float x, float z, float pad, Car skip = null)
        {
            // Always scans every listed car; the snapshot is not used here.
            SwingTraffic self = Instance;
            if (self == null) return null;
            Car best = null;
            float bestSq = float.MaxValue;
            for (int i = 0; i < self._cars.Count; i++)
            {
                Car c = self._cars[i];
                if (c == skip || c.root == null) continue;
                Vector3 p = c.root.position * U;
                // Circle radius is half the car's longer side plus pad, centred on the drawn root.
                float r = Mathf.Max(c.kind.w, c.kind.l) * 0.5f + pad;
                float sq = (p.x - x) * (p.x - x) + (p.z - z) * (p.z - z);
                // Keeps the closest car that holds the point.
                if (sq < r * r && sq < bestSq)
                {
                    bestSq = sq;
                    best = c;
                }
            }
            return best;
        }

        /// <summary>The road car whose footprint, grown by <paramref name="pad"/>, holds a point.</summary>
        public static Car CarAt(float x, float z, Car skip = null, float pad = 0f)
        {
            SwingTraffic self = Instance;
            if (self == null) return null;
            // Same snapshot rule as VanCarAt.
            List<Car> list = StillAt(x, z, pad) ?? self._cars;
            for (int i = 0; i < list.Count; i++)
            {
                Car c = list[i];
                // Loose cars are never returned; parked ones are.
                if (c == skip || c.loose) continue;
                Vector3 wp = c.WorldPos;
                float halfW = c.kind.w * 0.5f + pad;
                float halfL = c.kind.l * 0.5f + pad;
                float dx = x - wp.x, dz = z - wp.z;
                // Point offset split into along and across the car's lane, with the edges
                // inclusive.
                float along = c.alongZ ? dz : dx;
                float across = c.alongZ ? dx : dz;
                if (Mathf.Abs(along) <= halfL && Mathf.Abs(across) <= halfW) return c;
            }
            return null;
        }

        /// <summary>Snapshots every car into a grid for this frame's point queries.</summary>
        public static void StandStill()
        {
            // A reach of zero snapshots every car.
            StandStill(0f, 0f, 0f);
        }

        /// <summary>Snapshots the cars within <paramref name="reach"/> of a point (all of them when reach is not positive).</summary>
        public static void StandStill(float x, float z, float reach)
        {
            // Any earlier snapshot is cleared first.
            LetGo();
            SwingTraffic self = Instance;
            if (self == null) return;
            for (int i = 0; i < self._cars.Count; i++)
            {
                Car c = self._cars[i];
                Vector3 p;
                if (c.loose)
                {
                    if (c.root == null) continue;
                    p = c.root.position * U;
                }
                else p = c.WorldPos;
                // Spread out by the larger of the car's size and CarL, plus StillPad + 1. An suv
                // (length 47.04) gets 23.52 + 11 = 34.52.
                float half = Mathf.Max(Mathf.Max(c.kind.w, c.kind.l), CarL) * 0.5f + StillPad + 1f;
                // With a positive reach, only cars whose spread square overlaps the reach square
                // are kept.
                if (reach > 0f && (Mathf.Abs(p.x - x) > reach + half || Mathf.Abs(p.z - z) > reach + half)) continue;
                // Cells covered on each axis. A car at x 100 spread by 32.84 covers cells
                // floor(67.16 / 64) = 1 to floor(132.84 / 64) = 2.
                int x0 = Mathf.FloorToInt((p.x - half) / StillCell);
                int x1 = Mathf.FloorToInt((p.x + half) / StillCell);
                int z0 = Mathf.FloorToInt((p.z - half) / StillCell);
                int z1 = Mathf.FloorToInt((p.z + half) / StillCell);
                for (int gx = x0; gx <= x1; gx++)
                {
                    for (int gz = z0; gz <= z1; gz++)
                    {
                        // Packs cell x into the high 32 bits and z into the low 32, matching
                        // StillAt's key.
                        long key = ((long)gx << 32) ^ (uint)gz;
                        if (!_still.TryGetValue(key, out List<Car> list))
                        {
                            // Lists are taken from the pool in order and added only when the pool
                            // runs out.
                            if (_stillUsed == _stillLists.Count) _stillLists.Add(new List<Car>(8));
                            list = _stillLists[_stillUsed++];
                            _still[key] = list;
                        }
                        list.Add(c);
                    }
                }
            }
            // Tied to this frame, so it is stale from the next frame on.
            _stillOn = true;
            _stillFrame = Time.frameCount;
            _stillX = x;
            _stillZ = z;
            _stillR = reach;
        }

        /// <summary>
        /// Meant for a using block; disposing the returned Held calls LetGo.
        /// </summary>
        public static Held HoldStill()
        {
            StandStill();
            return default(Held);
        }

        public static Held HoldStill(float x, float z, float reach)
        {
            StandStill(x, z, reach);
            return default(Held);
        }

        public static void LetGo()
        {
            _stillOn = false;
            // Only the lists in use are cleared, and each is kept for reuse.
            if (_stillUsed == 0) return;
            for (int i = 0; i < _stillUsed; i++) _stillLists[i].Clear();
            _stillUsed = 0;
            _still.Clear();
        }

        /// <summary>The snapshot's cars around a point, or null when no usable snapshot covers it.</summary>
        private static List<Car> StillAt(float x, float z, float pad)
        {
            // No snapshot, a pad wider than the spread, or a stale frame sends the caller to a
            // full scan.
            if (!_stillOn || pad > StillPad || _stillFrame != Time.frameCount) return null;
            // So does a point outside a limited snapshot's reach.
            if (_stillR > 0f && (Mathf.Abs(x - _stillX) > _stillR || Mathf.Abs(z - _stillZ) > _stillR)) return null;
            // Same packing as StandStill; a covered cell with no cars gives the shared empty list.
            long key = ((long)Mathf.FloorToInt(x / StillCell) << 32) ^ (uint)Mathf.FloorToInt(z / StillCell);
            return _still.TryGetValue(key, out List<Car> list) ? list : _stillNone;
        }
    }
}
