using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoreResponders : MonoBehaviour
    {
        /// <summary>The responses on the street now, live or leaving.</summary>
        private static readonly List<Response> _responses = new List<Response>();

        /// <summary>Sends fire and/or police to an incident at a point; returns whether any went.</summary>
        /// <remarks>at is in metres, on the street; floor is the store's floor, or below zero for a
        /// call from the street.</remarks>
        public static bool DispatchTo(Vector3 at, bool fire, bool police, string what, int floor)
        {
            if (!fire && !police) return false;
            if (_it == null)
            {
                // The responders' station: it runs the responses and the crews' late step.
                var go = new GameObject("~SwingStoreResponders");
                _it = go.AddComponent<SwingStoreResponders>();
                go.AddComponent<SwingCabCrewLate>();
            }
            var r = new Response { store = floor >= 0 };
            r.Begin(at, fire, police, string.IsNullOrEmpty(what) ? "a call" : what);
            _responses.Add(r);
            return true;
        }

        /// <summary>The station that runs the responses, made by the first dispatch.</summary>
        static SwingStoreResponders _it;

        void Awake() { _it = this; }

        /// <summary>The station goes with the scene, and the responses on its street with it.</summary>
        void OnDestroy()
        {
            if (_it != this) return;
            _it = null;
            _responses.Clear();
        }

        /// <summary>Runs every response; one whose cars are all gone is cleared away.</summary>
        void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            for (int i = _responses.Count - 1; i >= 0; i--)
            {
                if (!_responses[i].Tick(dt))
                {
                    _responses[i].Clear();
                    _responses.RemoveAt(i);
                }
            }
        }

        /// <summary>How many responses are live on the street.</summary>
        public static int LiveIncidents
        {
            get
            {
                int n = 0;
                foreach (Response r in _responses)
                {
                    if (r.live) n++;
                }
                return n;
            }
        }

        /// <summary>The free gap ahead of a traffic car in its lane, shortened by any responder in
        /// the way. With no response on the street the gap is unchanged.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car c, float gap)
        {
            if (_responses.Count == 0 || c == null) return gap;
            foreach (Response r in _responses)
            {
                foreach (Truck tr in r.Trucks)
                {
                    if (tr.gone || tr.root == null || !tr.root.gameObject.activeSelf) continue;
                    Vector3 p = tr.root.position * Response.U;
                    float along = c.alongZ ? p.z : p.x, across = c.alongZ ? p.x : p.z;
                    if (Mathf.Abs(across - c.lane) > (tr.wid * Response.U + c.kind.w) * 0.5f) continue;
                    // Bumper to bumper, as the traffic counts it; one behind by more than a car is no bar.
                    float ahead = (along - c.pos) * c.dir - (tr.len * Response.U + c.kind.l) * 0.5f;
                    if (ahead > -c.kind.l && ahead < gap) gap = ahead;
                }
            }
            return gap;
        }

        /// <summary>The responder's car nearest to a source-unit point within pad, or null; dist is
        /// how far it is.</summary>
        public static SwingTraffic.Car ShellNear(float x, float z, float pad, SwingTraffic.Car skip, out float dist)
        {
            dist = float.MaxValue;
            if (_responses.Count == 0) return null;
            SwingTraffic.Car best = null;
            foreach (Response r in _responses)
            {
                foreach (Truck tr in r.Trucks)
                {
                    if (tr.gone || tr.shell == null || tr.shell == skip || tr.root == null || !tr.root.gameObject.activeInHierarchy) continue;
                    Vector3 at = tr.root.position * Response.U;
                    // Near within half its longer side plus pad, as the cruisers count it.
                    float reach = Mathf.Max(tr.wid, tr.len) * Response.U * 0.5f + pad;
                    float d2 = (at.x - x) * (at.x - x) + (at.z - z) * (at.z - z);
                    if (d2 < reach * reach && d2 < dist)
                    {
                        dist = d2;
                        best = tr.shell;
                    }
                }
            }
            return best;
        }

        /// <summary>A blast at a source-unit point strikes the responders' cars in its radius;
        /// returns how many it struck.</summary>
        public static int StrikeAt(Vector3 pointSource, float radiusSource, Vector3 originSource, float force, float lift, float spinAdd, bool falloff)
        {
            if (_responses.Count == 0) return 0;
            int struck = 0;
            foreach (Response r in _responses) struck += r.Strike(pointSource / Response.U, radiusSource / Response.U);
            return struck;
        }

        /// <summary>A round from a to b hits someone riding in a responder's car; returns whether it
        /// did.</summary>
        public static bool ShootAboard(Vector3 a, Vector3 b, Vector3 vel, float holeScale, out bool lightOnly)
        {
            lightOnly = false;
            if (_responses.Count == 0) return false;
            foreach (Response r in _responses)
            {
                if (r.Shoot(a, b, vel)) return true;
            }
            return false;
        }

        /// <summary>What a responder's car is.</summary>
        private enum Kind { Cruiser, Ambulance, FireTruck }

        /// <summary>One responder's car: its body, its lamps and sounds, and its drive.</summary>
        private sealed class Truck
        {
            public Kind kind;
            public string name = "";
            public float speed;
            public float rate;
            public float phase;
            public Transform root;
            public SwingTraffic.Car shell;
            /// <summary>The van that brought it, when it came as one.</summary>
            public SwingVan van;
            public Collider col;
            public Light light;
            public AudioSource siren;
            public AudioSource motor;
            public AudioLowPassFilter motorLp;
            public string motorClip;
            public float len;
            public float wid;
            public float tall;
            public float wheelR;
            public float wheelBase;
            public Renderer[] flashA, flashB, flashC, flashD;
            public Color colA, colB, colC, colD;
            public Renderer[] barLamps;
            public readonly Transform[] doors = new Transform[4];
            public readonly float[] doorSign = new float[4];
            public readonly float[] doorMax = new float[4];
            public readonly Vector3[] doorOut = new Vector3[4];
            public readonly List<Transform> spin = new List<Transform>();
            public readonly List<Transform> steerers = new List<Transform>();
            public List<MeshRenderer> unbaked;
            public List<GameObject> baked;
            public bool cabinShown;
            public bool driverShown;
            public bool driverIn;
            /// <summary>The responder at its wheel.</summary>
            public Hand wheel;
            public bool wheelDead;
            public bool blown;
            public bool burnt;
            public bool dark;
            public bool parked;
            public bool stuck;
            public bool thrown;
            public bool leaving;
            public bool reverse;
            public bool gone;
            public string goneNote = "";
            public float leaveT;
            public Vector3 leaveFrom;
            public float leaveYaw0;
            public float leaveYaw1;
            public readonly List<Vector2> pts = new List<Vector2>();
            public readonly List<float> acc = new List<float>();
            public float total;
            public float s;
            public float v;
            public float lastV;
            public float steer;
            /// <summary>Where it parks: along the street and across it, m.</summary>
            public float bayAlong, bayAcross;
            /// <summary>Seconds parked, and its lamps this beat: 0 dark, 1 the first set lit, 2 the second.</summary>
            public float stayT;
            public int lit = -1;
        }

        /// <summary>One responder: where he rides and how he is.</summary>
        private sealed class Hand
        {
            public string name = "";
            public Truck car;
            public bool inCar;
            /// <summary>His body in the seat, while he rides.</summary>
            public SwingCabCrew ride;
            public bool dead;
            public bool talking;
            public float crouch;
            /// <summary>His figure, in his seat or on the street.</summary>
            public Transform body;
        }

        private sealed partial class Response
        {
            public const float U = 6.76f;
            const string Mark = "[SWING] responders · ";
            /// <summary>Twice the braking, m/s²: v² over this is the stopping distance.</summary>
            const float TwiceBraking = 14f;
            /// <summary>How far from the start the drive-off path runs, m.</summary>
            const float RideDropOut = 140f;
            /// <summary>A cruiser's cruising speed, m/s.</summary>
            const float PoliceSpeed = 14f;
            /// <summary>Room kept for the baked meshes of one car.</summary>
            const int MaxRiding = 16;
            static readonly Color Red = new Color(1f, 0.08f, 0.06f);
            static readonly Color Blue = new Color(0.1f, 0.3f, 1f);
            static readonly SwingBystanders.Outfit CopUniform = new SwingBystanders.Outfit
            {
                head = 13212280, chest = 1780298, arms = 1780298, hands = 13212280,
                pelvis = 1383468, legs = 1383468, feet = 855311
            };

            /// <summary>True while the response is on the street.</summary>
            public bool live;
            /// <summary>True when it answers the store, with lights and no siren.</summary>
            public bool store;
            private Transform _root;
            private readonly List<Truck> _trucks = new List<Truck>();
            private readonly List<Hand> _hands = new List<Hand>();
            /// <summary>The street's axis and its cross axis.</summary>
            private Vector3 _ax = Vector3.right, _az = Vector3.forward;
            /// <summary>The way the cars leave along the axis, and the way the traffic flows.</summary>
            private float _dir = 1f, _flow = 1f;
            /// <summary>The near outbound lane and the far lane, across the street.</summary>
            private float _zNearOut, _zFar;
            private bool _anyWreck;
            private bool _blockersDirty;
            private readonly Vector2[] _c4 = new Vector2[4];

            /// <summary>A 0xRRGGBB integer as a colour.</summary>
            static Color Hex(int rgb) => SwingCopCars.Hex(rgb);

            /// <summary>A plain lit material of a 0xRRGGBB colour; em, when given, makes it glow.</summary>
            static Material Mat(string n, int rgb, float smooth, float metal, Color? em) => SwingCopCars.Mat(n, Hex(rgb), smooth, metal, em);

            /// <summary>A child with a mesh and material at a local position, in metres.</summary>
            static Transform Part(Transform parent, string name, Mesh mesh, Material mat, float x, float y, float z)
            {
                var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
                go.transform.SetParent(parent, false);
                go.GetComponent<MeshFilter>().sharedMesh = mesh;
                go.GetComponent<MeshRenderer>().sharedMaterial = mat;
                go.transform.localPosition = new Vector3(x, y, z);
                return go.transform;
            }

            /// <summary>A line of text on a part, facing along yawDeg; null when no text can be made.</summary>
            static Transform Label(Transform parent, string text, Vector3 local, float yawDeg, float size, Color col)
            {
                try
                {
                    var go = new GameObject("Label", typeof(MeshRenderer), typeof(TextMesh));
                    go.transform.SetParent(parent, false);
                    go.transform.localPosition = local;
                    go.transform.localRotation = Quaternion.Euler(0f, yawDeg, 0f);
                    var tm = go.GetComponent<TextMesh>();
                    var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    tm.font = font;
                    tm.text = text;
                    tm.fontSize = 48;
                    tm.characterSize = size / 10f;
                    tm.anchor = TextAnchor.MiddleCenter;
                    tm.color = col;
                    return go.transform;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>Lights a set of lamps in a colour, or puts them out.</summary>
            static void Glow(Renderer[] lamps, Color col, bool on)
            {
                if (lamps == null) return;
                foreach (Renderer r in lamps)
                {
                    if (r == null) continue;
                    Material m = r.material;
                    m.EnableKeyword("_EMISSION");
                    m.SetColor("_EmissionColor", on ? col : Color.black);
                }
            }

            /// <summary>Smoothstep of t clamped to 0..1.</summary>
            static float Smooth(float t)
            {
                t = Mathf.Clamp01(t);
                return t * t * (3f - 2f * t);
            }

            /// <summary>The point at t on the cubic Bezier a, b, c, d.</summary>
            static Vector2 Bez(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
            {
                float u = 1f - t;
                return u * u * u * a + 3f * u * u * t * b + 3f * u * t * t * c + t * t * t * d;
            }

            /// <summary>The yaw, in degrees, that faces along a direction.</summary>
            static float YawOf(Vector3 dir)
            {
                return Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            }

            /// <summary>A world point in street terms: along the axis, and across it.</summary>
            Vector2 Loc(Vector3 p)
            {
                return new Vector2(Vector3.Dot(p, _ax), Vector3.Dot(p, _az));
            }

            /// <summary>The four corners of a body of a length and width centred at c and heading
            /// along h, in street terms, written into into.</summary>
            static void Corners(Vector2 c, Vector2 h, float len, float wid, Vector2[] into)
            {
                Vector2 f = h * (len * 0.5f);
                Vector2 r = new Vector2(-h.y, h.x) * (wid * 0.5f);
                into[0] = c + f + r;
                into[1] = c + f - r;
                into[2] = c - f - r;
                into[3] = c - f + r;
            }

            /// <summary>Respaces a path to points step apart; acc gets each point's distance along it.</summary>
            static void Resample(List<Vector2> path, float step, List<Vector2> pts, List<float> acc)
            {
                pts.Clear();
                acc.Clear();
                if (path == null || path.Count == 0 || step <= 0f) return;
                pts.Add(path[0]);
                acc.Add(0f);
                float along = 0f, next = step;
                for (int i = 1; i < path.Count; i++)
                {
                    Vector2 a = path[i - 1], b = path[i];
                    float seg = Vector2.Distance(a, b);
                    while (seg > 0f && next <= along + seg)
                    {
                        pts.Add(Vector2.Lerp(a, b, (next - along) / seg));
                        acc.Add(next);
                        next += step;
                    }
                    along += seg;
                }
            }

            /// <summary>Turns the wheels for the car's speed and steers the front ones.</summary>
            static void Wheels(Truck tr, float dt)
            {
                float turn = tr.wheelR > 0f ? tr.v * dt / tr.wheelR * Mathf.Rad2Deg : 0f;
                foreach (Transform t in tr.spin)
                {
                    if (t != null) t.localRotation = t.localRotation * Quaternion.Euler(turn, 0f, 0f);
                }
                foreach (Transform t in tr.steerers)
                {
                    if (t != null) t.localRotation = Quaternion.Euler(0f, tr.steer, 0f);
                }
            }

            // What follows is the responders' drive and the wreck.

            /// <summary>How far back along the street the cars start their drive in, m.</summary>
            const float DriveIn = 70f;
            /// <summary>Seconds on the scene before the crews get back in and leave.</summary>
            const float OnScene = 12f;
            /// <summary>Seconds a crew takes to get out once parked.</summary>
            const float GetOut = 1.5f;

            string _what = "";
            static SwingPlayerMotor _him;
            /// <summary>Which side of the street the bays are on, +1 or -1 across it.</summary>
            float _kerbSign = 1f;

            /// <summary>The response's cars.</summary>
            public List<Truck> Trucks => _trucks;

            /// <summary>Sends the cars: fire brings an engine and an ambulance, police two cruisers.
            /// They come along the street in its flow and park in bays behind the incident at the
            /// kerb.</summary>
            public void Begin(Vector3 at, bool fire, bool police, string what)
            {
                live = true;
                _what = what;
                _root = new GameObject("Responders · " + what).transform;
                SwingRoads.Lane lane = SwingRoads.NearestLane(at.x * U, at.z * U);
                bool alongZ = lane.alongZ;
                _ax = alongZ ? Vector3.forward : Vector3.right;
                _az = alongZ ? Vector3.right : Vector3.forward;
                _dir = _flow = lane.dir;
                float cell = alongZ ? SwingCityBoxes.CellX : SwingCityBoxes.CellZ;
                float across = alongZ ? at.x * U : at.z * U;
                float centre = (Mathf.Round(across / cell - 0.5f) + 0.5f) * cell;
                _kerbSign = SwingRoads.LaneSide(alongZ) * _dir;
                _zNearOut = SwingRoads.LaneAt(alongZ, centre, _dir, 0) / U;
                _zFar = SwingRoads.LaneAt(alongZ, centre, -_dir, 0) / U;
                float inLane = SwingRoads.LaneAt(alongZ, centre, _dir, SwingRoads.LaneCount(alongZ) - 1) / U;
                float kerb = (centre + _kerbSign * SwingRoads.HalfWidth(alongZ)) / U;

                if (police) { MakeCruiser(1); MakeCruiser(2); }
                if (fire) { MakeTruck(Kind.FireTruck); MakeTruck(Kind.Ambulance); }
                float a0 = Loc(at).x, bay = a0, back = 0f;
                foreach (Truck tr in _trucks)
                {
                    // Bays stack back from the incident, a metre and a half apart.
                    bay -= _dir * tr.len * 0.5f;
                    tr.bayAlong = bay;
                    tr.bayAcross = kerb - _kerbSign * (tr.wid * 0.5f + 0.4f);
                    bay -= _dir * (tr.len * 0.5f + 1.5f);
                    // The way in: down the outer lane from out of the way, then a swing into the bay.
                    var path = new List<Vector2>(200);
                    Vector2 from = new Vector2(a0 - _dir * (DriveIn + back), inLane);
                    Vector2 near = new Vector2(tr.bayAlong - _dir * 12f, inLane);
                    Vector2 to = new Vector2(tr.bayAlong, tr.bayAcross);
                    for (float x = from.x; (near.x - x) * _dir > 0f; x += _dir * 0.5f) path.Add(new Vector2(x, inLane));
                    for (int k = 0; k <= 24; k++) path.Add(Bez(near, near + new Vector2(_dir * 4.5f, 0f), to - new Vector2(_dir * 4.5f, 0f), to, k / 24f));
                    back += tr.len + 6f;
                    Resample(path, 0.5f, tr.pts, tr.acc);
                    tr.total = tr.acc.Count > 0 ? tr.acc[tr.acc.Count - 1] : 0f;
                    tr.s = 0f;
                    tr.v = tr.lastV = tr.speed;
                    tr.root.gameObject.SetActive(true);
                    tr.driverIn = true;
                    Crew(tr);
                    PlaceOnPath(tr, 0f, 0f);
                    tr.motorClip = "car_eng_high_on";
                    tr.motor = Loop(tr.root, tr.motorClip, 5f, 140f, out tr.motorLp);
                    if (!store)
                    {
                        tr.siren = Loop(tr.root, "siren", 10f, 400f, out _);
                    }
                }
                Debug.Log(Mark + _trucks.Count + " cars sent to " + what + " at " + at.ToString("0") + (store ? ", lights and no siren" : ", lights and sirens"));
            }

            /// <summary>The crew that rides in a car: at its wheel first, then the rest.</summary>
            void Crew(Truck tr)
            {
                string who = tr.kind == Kind.Cruiser ? "Officer" : tr.kind == Kind.FireTruck ? "Firefighter" : "Medic";
                int n = tr.kind == Kind.FireTruck ? 3 : 2;
                for (int i = 0; i < n; i++)
                {
                    var seat = new GameObject("Responders seat " + i).transform;
                    seat.SetParent(tr.root, false);
                    seat.localPosition = new Vector3((i % 2 == 0 ? -1f : 1f) * tr.wid * 0.22f, 0.75f, (i < 2 ? 0.35f : -0.6f) * tr.len * 0.3f);
                    var h = new Hand { name = who + " " + (_hands.Count + 1), car = tr, inCar = true };
                    h.body = Part(_root, h.name, SwingPrimitives.Cylinder, Mat("Responder", tr.kind == Kind.Cruiser ? 0x1b2a44 : tr.kind == Kind.FireTruck ? 0x3a3020 : 0x2a7a6a, 0.3f, 0f, null), 0f, 0f, 0f);
                    h.body.localScale = new Vector3(0.5f, 0.9f, 0.5f);
                    h.ride = new SwingCabCrew { frame = seat, body = h.body };
                    SwingCabCrew.Ride(h.ride);
                    if (i == 0) tr.wheel = h;
                    _hands.Add(h);
                }
            }

            /// <summary>An engine or an ambulance: a plain box body, its bar lamps, two cab doors.</summary>
            Truck MakeTruck(Kind kind)
            {
                bool engine = kind == Kind.FireTruck;
                var tr = new Truck
                {
                    kind = kind,
                    name = engine ? "fire engine" : "ambulance",
                    speed = engine ? 12f : 13f,
                    rate = engine ? 1.3f : 1.8f,
                    phase = Random.value,
                    len = engine ? 9.5f : 6.6f,
                    wid = engine ? 2.5f : 2.3f,
                    tall = engine ? 3f : 2.7f,
                    wheelR = 0.5f,
                    wheelBase = engine ? 5.2f : 3.8f,
                };
                tr.root = new GameObject("Responders " + tr.name + "~nomerge").transform;
                tr.root.SetParent(_root, false);
                Material paint = Mat(tr.name, engine ? 0xc8140f : 0xf0f0ea, 0.55f, 0.2f, null);
                Material trim = Mat("Responders trim", 0x1a1a1e, 0.3f, 0f, null);
                float cab = tr.len * 0.26f;
                Transform box = Part(tr.root, "Body", SwingPrimitives.Cube, paint, 0f, 0.55f + (tr.tall - 0.55f) * 0.5f, -cab * 0.5f);
                box.localScale = new Vector3(tr.wid, tr.tall - 0.55f, tr.len - cab);
                Transform front = Part(tr.root, "Cab", SwingPrimitives.Cube, paint, 0f, 0.55f + (tr.tall * 0.8f - 0.55f) * 0.5f, (tr.len - cab) * 0.5f);
                front.localScale = new Vector3(tr.wid, tr.tall * 0.8f - 0.55f, cab);
                for (int side = -1; side <= 1; side += 2)
                {
                    for (int axle = -1; axle <= 1; axle += 2)
                    {
                        Transform wheel = new GameObject(axle > 0 ? "wheelFront" : "wheelRear").transform;
                        wheel.SetParent(tr.root, false);
                        wheel.localPosition = new Vector3(side * (tr.wid * 0.5f - 0.15f), tr.wheelR, axle * tr.wheelBase * 0.5f);
                        Transform spin = Part(wheel, "spin", SwingPrimitives.Cylinder, trim, 0f, 0f, 0f);
                        spin.localScale = new Vector3(tr.wheelR * 2f, 0.15f, tr.wheelR * 2f);
                        spin.localRotation = Quaternion.Euler(0f, 0f, 90f);
                        tr.spin.Add(spin);
                        if (axle > 0) tr.steerers.Add(wheel);
                    }
                    // The cab door swings on a hinge at its front edge.
                    Transform hinge = new GameObject("driverDoorHinge").transform;
                    hinge.SetParent(tr.root, false);
                    hinge.localPosition = new Vector3(side * tr.wid * 0.5f, 0f, tr.len * 0.5f - 0.2f);
                    Transform door = Part(hinge, "door", SwingPrimitives.Cube, paint, 0f, 1.3f, -cab * 0.5f);
                    door.localScale = new Vector3(0.06f, 1.2f, cab * 0.8f);
                    int d = side < 0 ? 0 : 1;
                    tr.doors[d] = hinge;
                    tr.doorSign[d] = -side;
                    tr.doorMax[d] = 62f;
                    tr.doorOut[d] = new Vector3(side * (tr.wid * 0.5f + 0.5f), 0f, tr.len * 0.5f - cab);
                    tr.doorOut[d + 2] = new Vector3(side * (tr.wid * 0.5f + 0.5f), 0f, -tr.len * 0.2f);
                }
                Transform red = Part(tr.root, "bar red", SwingPrimitives.Cube, Mat("Responders red", 0x7a0a08, 0.6f, 0f, null), -tr.wid * 0.2f, tr.tall * 0.8f + 0.1f, (tr.len - cab) * 0.5f);
                red.localScale = new Vector3(tr.wid * 0.35f, 0.18f, 0.3f);
                Transform white = Part(tr.root, "bar white", SwingPrimitives.Cube, Mat("Responders white", 0x888888, 0.6f, 0f, null), tr.wid * 0.2f, tr.tall * 0.8f + 0.1f, (tr.len - cab) * 0.5f);
                white.localScale = new Vector3(tr.wid * 0.35f, 0.18f, 0.3f);
                tr.flashA = new[] { red.GetComponent<Renderer>() }; tr.colA = Red;
                tr.flashC = new[] { white.GetComponent<Renderer>() }; tr.colC = engine ? Red : Color.white;
                tr.barLamps = new[] { tr.flashA[0], tr.flashC[0] };
                tr.shell = new SwingTraffic.Car
                {
                    root = tr.root,
                    kind = new SwingTraffic.Kind { k = engine ? "engine" : "ambulance", w = tr.wid * U, l = tr.len * U, h = tr.tall * U, top = tr.tall * U, m = engine ? 14000f : 4200f, colour = paint.color },
                };
                tr.shell.shadow = SwingCarShadow.Attach(tr.root, tr.wid * U, tr.len * U);
                var col = tr.root.gameObject.AddComponent<BoxCollider>();
                col.center = new Vector3(0f, tr.tall * 0.5f + 0.2f, 0f);
                col.size = new Vector3(tr.wid, tr.tall - 0.4f, tr.len);
                col.enabled = false;
                tr.col = col;
                tr.unbaked = new List<MeshRenderer>(16);
                tr.baked = new List<GameObject>(MaxRiding);
                int shards = Bake(tr.root, t => t.name.StartsWith("driverDoor") || t.name.StartsWith("wheel") || t.name.StartsWith("bar ") ||
                    t.name == "ContactShadow" || t.name.StartsWith("Responders "), tr.unbaked, tr.baked);
                tr.root.gameObject.SetActive(false);
                _trucks.Add(tr);
                Debug.Log(Mark + tr.name + " made (" + shards + " meshes for what doesn't move)");
                return tr;
            }

            /// <summary>One frame of the response; false once every car is gone.</summary>
            public bool Tick(float dt)
            {
                bool any = false, moving = false;
                foreach (Truck tr in _trucks)
                {
                    if (tr.gone) continue;
                    any = true;
                    if (tr.stuck) continue;
                    moving = true;
                    Flash(tr);
                    if (tr.leaving) Leave(tr, dt);
                    else if (tr.parked) Stay(tr, dt);
                    else Drive(tr, dt);
                    if (!tr.gone) continue;
                    // Gone with the car: its crew ride off out of the street.
                    foreach (Hand h in _hands)
                    {
                        if (h.car != tr) continue;
                        SwingCabCrew.Off(h.ride);
                        h.body.gameObject.SetActive(false);
                    }
                }
                live = moving;
                return any;
            }

            /// <summary>The drive in: up to its speed, braking to stop in its bay and for anything in
            /// the way.</summary>
            void Drive(Truck tr, float dt)
            {
                float target = Mathf.Min(tr.speed, Mathf.Sqrt(TwiceBraking * Mathf.Max(0f, tr.total - tr.s)));
                if (InTheWay(tr) || DeadAhead(tr, tr.v * tr.v / TwiceBraking + 6f, out _) >= 0f || HisAhead(tr, tr.v * tr.v / TwiceBraking + 6f, out _) >= 0f) target = 0f;
                tr.v = Mathf.MoveTowards(tr.v, target, (target > tr.v ? 3f : 7f) * dt);
                tr.s = Mathf.Min(tr.total, tr.s + Mathf.Max(tr.v, target > 0f ? 0.3f : 0f) * dt);
                float decel = (tr.lastV - tr.v) / dt;
                tr.lastV = tr.v;
                PlaceOnPath(tr, dt, decel);
                if (tr.s >= tr.total - 0.05f) Park(tr);
            }

            /// <summary>In its bay: the siren off, the motor idling, the crew out.</summary>
            void Park(Truck tr)
            {
                tr.parked = true;
                tr.v = tr.lastV = 0f;
                tr.stayT = 0f;
                tr.steer = 0f;
                _blockersDirty = true;
                if (tr.siren != null)
                {
                    Object.Destroy(tr.siren.gameObject);
                    tr.siren = null;
                }
                if ((Object)tr.col != null) tr.col.enabled = true;
                Debug.Log(Mark + tr.name + " parks for " + _what);
            }

            /// <summary>On the scene: the doors open and the crew get out; once the call is over they
            /// get back in and the car leaves.</summary>
            void Stay(Truck tr, float dt)
            {
                tr.stayT += dt;
                float open = Smooth(tr.stayT / 0.6f) * Smooth((OnScene + GetOut - tr.stayT) / 0.6f);
                for (int d = 0; d < 4; d++)
                {
                    if (tr.doors[d] != null) tr.doors[d].localRotation = Quaternion.Euler(0f, tr.doorSign[d] * tr.doorMax[d] * open, 0f);
                }
                int k = 0;
                foreach (Hand h in _hands)
                {
                    if (h.car != tr || h.dead) continue;
                    int d = k++ % 4;
                    if (h.inCar && tr.stayT >= GetOut * 0.5f && tr.stayT < OnScene)
                    {
                        // Out by his door, a step clear of the body and facing the incident.
                        h.inCar = false;
                        if (h == tr.wheel) tr.driverIn = false;
                        SwingCabCrew.Off(h.ride);
                        Vector3 at = tr.root.TransformPoint(tr.doorOut[d]);
                        at.y = RoadY(at) + 0.9f;
                        h.body.position = at;
                        h.body.rotation = Quaternion.Euler(0f, YawOf(_ax * _dir), 0f);
                        Debug.Log(Mark + h.name.ToLowerInvariant() + " gets out of " + tr.name);
                    }
                    else if (!h.inCar && tr.stayT >= OnScene)
                    {
                        h.inCar = true;
                        if (h == tr.wheel) tr.driverIn = true;
                        SwingCabCrew.Ride(h.ride);
                        Debug.Log(Mark + h.name.ToLowerInvariant() + " gets back in " + tr.name);
                    }
                }
                if (tr.stayT >= OnScene + GetOut)
                {
                    if (tr.wheel == null || tr.wheel.dead)
                    {
                        Strand(tr, "no one left to drive it");
                        return;
                    }
                    StartLeave(tr, "the call is over");
                }
            }

            /// <summary>The bar lamps flash at the car's rate until it is dark; leaving a call it goes
            /// without them, leaving the store with them.</summary>
            void Flash(Truck tr)
            {
                bool lamps = !tr.dark && (store || !tr.leaving);
                bool on = lamps && Mathf.Repeat(Time.time * tr.rate + tr.phase, 1f) < 0.5f;
                int state = !lamps ? 0 : on ? 1 : 2;
                if (state == tr.lit) return;
                tr.lit = state;
                Glow(tr.flashA, tr.colA, on);
                Glow(tr.flashB, tr.colB, on);
                Glow(tr.flashC, tr.colC, !on && lamps);
                Glow(tr.flashD, tr.colD, !on && lamps);
                if (tr.light != null)
                {
                    tr.light.enabled = lamps;
                    tr.light.color = on ? tr.colA : tr.colC;
                    tr.light.intensity = lamps ? 2f : 0f;
                }
            }

            /// <summary>A blast of radius (m) at a point knocks the cars in it out of their drive and
            /// leaves them where they lie; returns how many.</summary>
            public int Strike(Vector3 at, float radius)
            {
                int n = 0;
                foreach (Truck tr in _trucks)
                {
                    if (tr.gone || tr.root == null || !tr.root.gameObject.activeSelf) continue;
                    Vector3 d = tr.root.position - at;
                    d.y = 0f;
                    if (d.magnitude > radius + tr.len * 0.5f) continue;
                    n++;
                    if (tr.stuck) continue;
                    tr.thrown = true;
                    Strand(tr, "knocked out by a blast");
                }
                return n;
            }

            /// <summary>A round from a to b kills the first rider it passes within a body's
            /// half-width of; returns whether it hit one.</summary>
            public bool Shoot(Vector3 a, Vector3 b, Vector3 vel)
            {
                Vector3 ray = b - a;
                foreach (Hand h in _hands)
                {
                    if (!h.inCar || h.dead || h.body == null || h.car.gone) continue;
                    Vector3 p = h.body.position;
                    float t = ray.sqrMagnitude > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - a, ray) / ray.sqrMagnitude) : 0f;
                    if ((a + ray * t - p).sqrMagnitude > 0.45f * 0.45f) continue;
                    Vector3 away = vel.sqrMagnitude > 0.0001f ? vel.normalized : ray.normalized;
                    if (h == h.car.wheel && h.car.driverIn)
                    {
                        KillAtWheel(h.car, away, p, "shot at the wheel of " + h.car.name);
                    }
                    else
                    {
                        h.dead = true;
                        SwingCabCrew.Kill(h.ride, p, away);
                        Debug.Log(Mark + h.name.ToLowerInvariant() + " shot in " + h.car.name);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>Takes the response's objects off the street.</summary>
            public void Clear()
            {
                foreach (Hand h in _hands) SwingCabCrew.Off(h.ride);
                if (_root != null) Object.Destroy(_root.gameObject);
            }

            /// <summary>The road's height under a point.</summary>
            float RoadY(Vector3 p) => SwingCityBoxes.StreetSurfaceHeightAt(p.x * U, p.z * U) / U;

            /// <summary>Which side the kerb is on, -1 or 1.</summary>
            float KerbSide(Truck tr) => Vector3.Dot(_az * _kerbSign, tr.root.right) >= 0f ? 1f : -1f;

            /// <summary>Whether another of the response's cars stands in the car's way.</summary>
            bool InTheWay(Truck tr)
            {
                foreach (Truck o in _trucks)
                {
                    if (o == tr || o.gone || o.stuck || o.thrown || o.root == null || !o.root.gameObject.activeSelf) continue;
                    // Only what it would reach before its path ends: a car parked in the bay ahead of its own is no bar.
                    if (Ahead(tr, o.root, o.len, o.wid, Mathf.Min(tr.v * tr.v / TwiceBraking + 2f, tr.total - tr.s)) >= 0f) return true;
                }
                return false;
            }

            /// <summary>How far a body of a length and width is ahead of the car, bumper to bumper, when
            /// it lies in its path within reach; below zero when not.</summary>
            float Ahead(Truck tr, Transform o, float oLen, float oWid, float reach)
            {
                Vector3 d = o.position - tr.root.position;
                float along = Vector3.Dot(d, tr.root.forward);
                float side = Vector3.Dot(d, tr.root.right);
                float gap = along - (tr.len + oLen) * 0.5f;
                if (along <= 0f || Mathf.Abs(side) > (tr.wid + oWid) * 0.5f + 0.3f || gap > reach) return -1f;
                return Mathf.Max(0f, gap);
            }

            /// <summary>The distance to a wreck or body ahead within reach, or below zero for none.</summary>
            float DeadAhead(Truck tr, float reach, out Transform what)
            {
                what = null;
                float best = -1f;
                for (int i = 0; _anyWreck && i < _trucks.Count; i++)
                {
                    Truck o = _trucks[i];
                    if (o == tr || !(o.stuck || o.thrown) || o.gone || o.root == null) continue;
                    float g = Ahead(tr, o.root, o.len, o.wid, reach);
                    if (g >= 0f && (best < 0f || g < best)) { best = g; what = o.root; }
                }
                return best;
            }

            /// <summary>The distance to him or what he left ahead within reach, or below zero for none.</summary>
            float HisAhead(Truck tr, float reach, out Transform what)
            {
                what = null;
                float best = -1f;
                for (int i = 0, n = HisLeftCount; i < n; i++)
                {
                    Transform body = HisLeft(i, out float len, out float wid, out _);
                    if (body == null) continue;
                    float g = Ahead(tr, body, len, wid, reach);
                    if (g >= 0f && (best < 0f || g < best)) { best = g; what = body; }
                }
                return best;
            }

            /// <summary>How many bodies he has left in the street: himself, then the cars he knocked loose.</summary>
            int HisLeftCount
            {
                get
                {
                    int n = 1;
                    SwingTraffic traffic = SwingTraffic.Instance;
                    if (traffic != null) foreach (SwingTraffic.Car c in traffic.Cars) if (c.loose && c.root != null) n++;
                    return n;
                }
            }

            /// <summary>The i-th body he left, with its size: 0 is himself.</summary>
            Transform HisLeft(int i, out float len, out float wid, out bool car)
            {
                len = wid = 0.8f;
                car = false;
                if (i == 0)
                {
                    if (_him == null) _him = Object.FindFirstObjectByType<SwingPlayerMotor>();
                    return _him != null ? _him.transform : null;
                }
                SwingTraffic traffic = SwingTraffic.Instance;
                if (traffic == null) return null;
                foreach (SwingTraffic.Car c in traffic.Cars)
                {
                    if (!c.loose || c.root == null || --i > 0) continue;
                    len = c.kind.l / U;
                    wid = c.kind.w / U;
                    car = true;
                    return c.root;
                }
                return null;
            }

            /// <summary>Whether a point can be seen from the camera.</summary>
            bool InSight(Vector3 p)
            {
                Camera cam = Camera.main;
                if (cam == null) return false;
                Vector3 v = cam.WorldToViewportPoint(p);
                return v.z > 0f && v.z < cam.farClipPlane && v.x > 0f && v.x < 1f && v.y > 0f && v.y < 1f;
            }

            /// <summary>Puts the car at its distance along its path, heading along it, the front wheels
            /// turned to the bend and the nose dipping as it brakes.</summary>
            void PlaceOnPath(Truck tr, float dt, float decel)
            {
                if (tr.pts.Count == 0) return;
                int i = 0;
                while (i < tr.acc.Count - 2 && tr.acc[i + 1] < tr.s) i++;
                int j = Mathf.Min(i + 1, tr.pts.Count - 1);
                float seg = j > i ? tr.acc[j] - tr.acc[i] : 0f;
                Vector2 here = seg > 0f ? Vector2.Lerp(tr.pts[i], tr.pts[j], (tr.s - tr.acc[i]) / seg) : tr.pts[i];
                Vector2 h = j > i ? tr.pts[j] - tr.pts[i] : new Vector2(_dir, 0f);
                Vector3 fwd = (_ax * h.x + _az * h.y).normalized;
                Vector3 pos = _ax * here.x + _az * here.y;
                pos.y = RoadY(pos);
                float yaw = YawOf(fwd);
                if (dt > 0f)
                {
                    tr.steer = Mathf.Clamp(Mathf.DeltaAngle(tr.root.eulerAngles.y, yaw) / dt * 0.1f, -30f, 30f);
                }
                tr.root.position = pos;
                tr.root.rotation = Quaternion.Euler(Mathf.Clamp(decel * 0.25f, 0f, 3f), yaw, 0f);
                Wheels(tr, dt);
            }

            /// <summary>Merges the meshes under a root that don't move, one mesh for each material;
            /// keep names what stays live. Returns how many meshes it made.</summary>
            int Bake(Transform root, Func<Transform, bool> keep, List<MeshRenderer> unbaked, List<GameObject> baked)
            {
                var groups = new Dictionary<Material, (List<Vector3> v, List<int> t)>();
                Matrix4x4 toRoot = root.worldToLocalMatrix;
                foreach (MeshRenderer r in root.GetComponentsInChildren<MeshRenderer>(true))
                {
                    MeshFilter f = r.GetComponent<MeshFilter>();
                    if (f == null || f.sharedMesh == null || !r.enabled || r.sharedMaterial == null) continue;
                    bool stays = false;
                    for (Transform t = r.transform; t != null && t != root && !stays; t = t.parent) stays = keep != null && keep(t);
                    if (stays) continue;
                    if (!groups.TryGetValue(r.sharedMaterial, out var g)) groups[r.sharedMaterial] = g = (new List<Vector3>(), new List<int>());
                    Matrix4x4 m = toRoot * r.transform.localToWorldMatrix;
                    int b = g.v.Count;
                    foreach (Vector3 p in f.sharedMesh.vertices) g.v.Add(m.MultiplyPoint3x4(p));
                    foreach (int k in f.sharedMesh.triangles) g.t.Add(b + k);
                    r.enabled = false;
                    unbaked?.Add(r);
                }
                foreach (var kv in groups)
                {
                    var mesh = new Mesh { name = "Responders baked", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                    mesh.SetVertices(kv.Value.v);
                    mesh.SetTriangles(kv.Value.t, 0);
                    mesh.RecalculateNormals();
                    mesh.RecalculateBounds();
                    Transform part = Part(root, "Baked " + kv.Key.name, mesh, kv.Key, 0f, 0f, 0f);
                    baked?.Add(part.gameObject);
                }
                return groups.Count;
            }

            /// <summary>Makes a baked car's meshes live again.</summary>
            void Unbake(Truck tr)
            {
                if (tr.baked == null) return;
                foreach (GameObject g in tr.baked) if (g != null) Object.Destroy(g);
                foreach (MeshRenderer r in tr.unbaked) if (r != null) r.enabled = true;
                tr.baked.Clear();
                tr.unbaked.Clear();
            }

            /// <summary>Brings the car's traffic shell up to date with its root, so what looks the
            /// shell up finds it where it stands.</summary>
            void Sync(Truck tr)
            {
                if (tr.shell == null || tr.root == null) return;
                Vector3 p = tr.root.position * U;
                bool alongZ = _ax == Vector3.forward;
                tr.shell.alongZ = alongZ;
                tr.shell.pos = alongZ ? p.z : p.x;
                tr.shell.lane = tr.shell.laneGoal = alongZ ? p.x : p.z;
                tr.shell.dir = _dir;
                tr.shell.speed = tr.v * U;
                tr.shell.previousWorld = p;
                tr.shell.hasPreviousWorld = true;
            }

            /// <summary>Leaves the car as a wreck where it lies: stopped, solid, out of the drive.</summary>
            void Strand(Truck tr, string why)
            {
                if (tr.stuck) return;
                tr.stuck = true;
                tr.parked = tr.leaving = false;
                tr.v = tr.lastV = 0f;
                tr.goneNote = " (" + why + ")";
                _anyWreck = true;
                _blockersDirty = true;
                if ((Object)tr.col != null) tr.col.enabled = true;
                if (tr.siren != null)
                {
                    Object.Destroy(tr.siren.gameObject);
                    tr.siren = null;
                }
                Sync(tr);
                Debug.Log(Mark + tr.name + " stranded: " + why);
            }

            /// <summary>Kills the responder at the wheel.</summary>
            void KillAtWheel(Truck tr, Vector3 away, Vector3 at, string why)
            {
                tr.wheelDead = true;
                Hand h = tr.wheel;
                if (h != null && !h.dead)
                {
                    h.dead = true;
                    h.talking = false;
                    if (h.ride != null) SwingCabCrew.Kill(h.ride, at, away);
                }
                Debug.Log(Mark + (h != null ? h.name.ToLowerInvariant() : "the driver") + " " + why);
                // A car whose driver dies on the way in or out is left where it stopped.
                if (!tr.parked) Strand(tr, "its driver killed");
            }

            /// <summary>A looping sound on a part; lp is its low-pass filter.</summary>
            AudioSource Loop(Transform on, string clip, float minDist, float maxDist, out AudioLowPassFilter lp)
            {
                var go = new GameObject("Responders sound " + clip);
                go.transform.SetParent(on, false);
                AudioSource src = go.AddComponent<AudioSource>();
                src.clip = SwingSfx.Clip(clip);
                src.loop = true;
                src.spatialBlend = 1f;
                src.minDistance = minDist;
                src.maxDistance = maxDist;
                lp = go.AddComponent<AudioLowPassFilter>();
                lp.cutoffFrequency = 22000f;
                if (src.clip != null) src.Play();
                return src;
            }
        }
    }
}
