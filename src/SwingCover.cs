using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    [DefaultExecutionOrder(-60)]
    public sealed class SwingCover : MonoBehaviour
    {
        // Taking cover.
        //
        // A press looks ahead of him for a face to get behind (walls and fences from the physics world, stopped
        // cars and vans as boxes), runs him in and holds him on it. Held there he slides along it, steps out
        // round a corner to aim, fires blind over it, or hops on to the next cover; low cover has him down
        // behind it, high cover has him standing.

        // ---- the body metres, and how every other system reads this -------------------------

        /// <summary>How far his hips have sunk behind the cover, in the port's units.</summary>
        public static float SinkSource
        {
            // The sink is the kneel scaled by this cover's depth plus the settle jolt, so it is
            // zero on high cover except for the jolt.
            get { return Instance != null ? (Instance._crouch * Instance._sinkDeep + Instance._kick) * U : 0f; }
        }

        /// <summary>How far forward the upper body leans, radians.</summary>
        public static float HunchRadians { get { return Instance != null ? Instance.HunchNow() : 0f; } }

        /// <summary>How far he is knelt: 1 = knelt, 0 = standing; eased off while he moves along the cover.</summary>
        public static float StanceK { get { return Instance != null ? Instance._crouch * (1f - Instance._moveK) : 0f; } }

        /// <summary>The offset that leans his body onto the cover, world metres.</summary>
        public static Vector3 RigOffset { get { return Instance != null ? Instance._rigOffset : Vector3.zero; } }

        /// <summary>How far he has leaned round the corner off it, world metres (only while walking past).</summary>
        public static Vector3 PeekWorld { get { return Instance != null ? Instance._t * (Instance._side * Instance._peekK) : Vector3.zero; } }

        /// <summary>How far his weight goes on the cover (1 = pushed onto the face), K.</summary>
        public static float HeldIn { get { return Instance != null ? Instance._holdK * (1f - Mathf.Max(Instance._aimK, Instance._blindK)) : 0f; } }

        /// <summary>How far the hands have come up to fire blind over it, K.</summary>
        public static float Blind { get { return Instance != null ? Instance._blindK : 0f; } }

        /// <summary>Where the hands go while he fires blind over the cover, a world offset.</summary>
        public static Vector3 BlindHands { get { return Instance != null ? Instance._blindHands : Vector3.zero; } }

        /// <summary>How far he has come out round the edge to aim (lean out), K. 0 = on cover, 1 = leaning out to fire.</summary>
        public static float AimOut { get { return Instance != null ? Instance._aimK : 0f; } }
        /// <summary>How much of the cover frame the camera has blended to (0 = free, 1 = at cover), K.</summary>
        public static float CameraBlend { get { return Instance != null ? Instance._camK : 0f; } }
        /// <summary>The shoulder offset the camera has come round to, world metres along the wall.</summary>
        public static Vector3 CameraShoulder { get { return Instance != null ? Instance._camShoulder : Vector3.zero; } }
        /// <summary>How far the camera has dropped for the held-down cover, world metres.</summary>
        public static float CameraLift { get { return Instance != null ? Instance._camLift : 0f; } }
        /// <summary>How far the camera has come in off the shoulder at the cover, world metres.</summary>
        public static float CameraPull { get { return Instance != null ? Instance._camPullNow : 0f; } }

        /// <summary>The extra spread while firing blind over the cover, degrees.</summary>
        public static float BlindSpreadDeg { get { return Instance != null ? Instance._blindK * (1f - Instance._aimK) * Instance.blindSpread : 0f; } }

        /// <summary>Holding cover and held down behind it rather than standing on it.</summary>
        public static bool Low { get { return Instance != null && Instance._phase != Phase.None && Instance._face.low; } }
        // ---- the API the rest of the port reads ---------------------------------------------

        public static SwingCover Instance { get; private set; }

        /// <summary>True while he is at cover: running in to it or holding it.</summary>
        public static bool Active { get { return Instance != null && Instance._phase != Phase.None; } }

        /// <summary>In cover and held on it (not walking to, settling, or off it).</summary>
        public static bool Holding { get { return Instance != null && Instance._phase == Phase.Hold; } }
        /// <summary>True when a press could put him in cover right now.</summary>
        public static bool InReach
        {
            get
            {
                if (Instance == null || Instance._phase != Phase.None) return false;
                string why;
                Face _;
                // InReach runs a full Find with no press, so it carries the same cost as a press;
                // it fails whenever he is already at cover.
                return Instance.Allowed(out why) && Instance.FindFromHere(Instance.reach, 0f, out _);
            }
        }

        /// <summary>
        /// Port units per metre: this class works in metres and multiplies by U wherever it hands a
        /// value to the port or reads one back, so 1 m of sink is 6.76 port units.
        /// </summary>
        const float U = 6.76f;

        // ---- tuning (metres, real seconds) ----------------------------------------------------

        [Header("Finding it")]
        [Tooltip("How far from his middle a face can be and still be taken, metres (his: GTA's and RDR2's few metres).")]
        [Range(1.5f, 4f)] public float reach = 3f;
        /// <summary>How far A looks for the next cover, metres.</summary>
        [Tooltip("How far A looks for the next cover, metres.")]
        [Range(4f, 16f)] public float nextReach = 10f;
        /// <summary>Under this, above his feet, it is low cover and he gets down behind it; over it, he stands.
        /// Metres, height of the face over the feet.</summary>
        [Tooltip("Under this, above his feet, it is low cover and he gets down behind it; over it, he stands. Metres.")]
        [Range(0.9f, 1.6f)] public float lowTop = 1.3f;
        /// <summary>Lower than this is not cover at all (a kerb, a step). Metres.</summary>
        [Tooltip("Lower than this is not cover at all (a kerb, a step). Metres.")]
        [Range(0.3f, 1f)] public float minTop = 0.6f;

        [Header("Going in (RDR2: his weight carries him in)")]
        /// <summary>How fast he runs in, m/s.</summary>
        [Range(2f, 7f)] public float runIn = 4.4f;
        /// <summary>How fast he runs on to the next cover, m/s.</summary>
        [Range(2f, 8f)] public float runNext = 5.4f;
        /// <summary>How hard he gets going and slows, m/s per second: weight, not a snap.</summary>
        [Tooltip("How hard he gets going and slows, m/s per second: weight, not a snap.")]
        [Range(3f, 20f)] public float runAccel = 9f;
        /// <summary>The braking the run in plans on, m/s per second.</summary>
        [Tooltip("The braking the run in plans on, m/s per second, and the speed he still has when he meets it.")]
        [Range(2f, 14f)] public float arriveBrake = 7f;

        /// <summary>The speed he still has when he meets the cover.</summary>
        [Range(0.5f, 3f)] public float arriveSpeed = 1.8f;
        /// <summary>Seconds he is held in the settle after he meets it, before the stick moves him again.</summary>
        [Tooltip("Seconds he is held in the settle after he meets it, before the stick moves him again.")]
        [Range(0.1f, 0.9f)] public float settleTime = 0.45f;

        [Header("In it (RDR2: slow and deliberate)")]
        /// <summary>Sliding along low cover, m/s.</summary>
        [Range(0.6f, 3f)] public float crouchWalk = 1.35f;
        /// <summary>Sliding along high cover, m/s.</summary>
        [Range(0.6f, 3f)] public float sideStep = 1.6f;
        /// <summary>How quickly he picks the slide up, m/s per second.</summary>
        [Range(1f, 12f)] public float alongAccel = 5f;
        /// <summary>Seconds of the stick held away from it before he steps out.</summary>
        [Tooltip("Seconds of the stick held away from it before he steps out.")]
        [Range(0.05f, 1f)] public float leaveAway = 0.3f;
        /// <summary>Leaning out to aim, and back in, seconds.</summary>
        [Tooltip("Leaning out to aim, and back in: seconds, eased both ways.")]
        [Range(0.08f, 0.8f)] public float leanOutTime = 0.32f;

        [Range(0.08f, 0.8f)] public float leanBackTime = 0.36f;
        /// <summary>How far past a corner his middle goes when he leans out round it, metres.</summary>
        [Tooltip("How far past a corner his middle goes when he leans out round it, metres.")]
        [Range(0.1f, 0.8f)] public float stepPast = 0.38f;

        /// <summary>Blind fire's own spread on top of the hip's, degrees.</summary>
        [Tooltip("Blind fire's own spread on top of the hip's, degrees.")]
        [Range(0f, 20f)] public float blindSpread = 7f;
        /// <summary>How deep he can get: metres the hips may come down behind low cover.</summary>
        [Tooltip("How deep he can get down behind low cover (metres the hips drop), and how far forward he hunches (radians).")]
        [Range(0.1f, 0.7f)] public float crouchDeep = 0.55f;
        [Range(0f, 0.8f)] public float hunch = 0.55f;

        [Header("The view (real seconds)")]
        /// <summary>How far the camera comes round to his own shoulder, world metres.</summary>
        [Range(0f, 1.2f)] public float shoulderMetres = 0.62f;
        /// <summary>How far it comes in off the shoulder at cover, world metres.</summary>
        [Range(0f, 0.5f)] public float camPull = 0.14f;
        /// <summary>How much more of that it pulls in once he leans out to aim.</summary>
        [Range(0f, 0.6f)] public float camAimPull = 0.3f;
        [Range(-0.6f, 0.3f)] public float camLowLift = -0.15f;
        /// <summary>How quickly it ramps off and back on, seconds.</summary>
        [Range(0.05f, 1.5f)] public float camEase = 0.35f;

        /// <summary>A log line for every find, entry and exit.</summary>
        public bool logCover = true;

        // ---- state ---------------------------------------------------------------------------

        enum Phase { None, In, Hold }

        struct Face
        {
            public bool ok;
            public Vector3 point;   // where his middle meets it
            public Vector3 n;       // unit, horizontal, out of the cover
            public float hold;      // metres off it, where he is held
            public float top;       // metres, top of the cover
            public float depth;     // metres through it
            public bool low;        // he gets down behind it
            public bool box;        // taken off a vehicle box
            public bool car;        // a vehicle
            public Collider col;    // null for a box
            public string what;
        }

        Phase _phase;
        Face _face;
        Face _pending;
        Vector3 _target;
        Vector3 _home;
        Vector3 _out;
        float _inT, _inMax;
        float _settle;
        float _awayFor, _lostFor, _airT;
        float _sinkDeep;
        bool _next;
        bool _wantIn, _wantOut, _jumpReq;
        bool _pushingPast;
        bool _stepping, _stepBack;

        Vector3 _n = Vector3.forward;     // his, the way cover was taken: facing out
        Vector3 _t = Vector3.right;       // along it
        int _side = 1;
        float _shoulder = 1f;             // the camera's shoulder now, -1 left / +1 right

        readonly List<Box> _boxes = new List<Box>(32);
        readonly RaycastHit[] _hits = new RaycastHit[16];
        readonly Collider[] _overlap = new Collider[8];
        readonly Dictionary<Collider, bool> _solid = new Dictionary<Collider, bool>(64);
        string _why = "";

        const float CarPushOut = 0.6213017f;   // metres held off a car's panel
        const float VanPushOut = 0.47337276f;  // metres held off a van's panel

        struct Box { public Vector3 c, r, f; public float hw, hl, y0, y1, top, hold; public bool car; public string what; }
        struct Hit { public Vector3 point; public Vector3 n; public float dist; public Collider col; public int box; }

        /// <summary>True when an opponent's hand has a clear line onto the top of the low cover he is holding.</summary>
        public static bool Pinning(SwingOpponent o)
        {
            SwingCover c = Instance;
            // Only low cover while held and not leaned out past half can be pinned; a null
            // opponent or one with no N reads as not pinning.
            if (c == null || c._phase != Phase.Hold || !c._face.low || c._aimK > 0.5f || o == null || o.N == null) return false;
            Vector3 hand = o.N[1].pos;
            Vector3 hm = hand / U;
            Vector3 mid = c._face.point;
            // The hand must be at least a metre out on the far side of the face and within 70 m of
            // it, compared squared so no root is taken.
            if (Vector3.Dot(hm - mid, -c._n) < 1f || (hm - mid).sqrMagnitude > 70f * 70f) return false;
            // The point checked is 0.12 m over the top and 0.1 m back on his side, roughly where
            // his head rests behind it.
            Vector3 rest = new Vector3(mid.x, c._face.top + 0.12f, mid.z) + c._n * 0.1f;
            return SwingBullets.ClearLine(hand, rest * U);
        }

        /// <summary>Aims a pinning opponent at the cover's far face, under its top.</summary>
        public static bool PinAim(SwingOpponent o, ref Vector3 aimAt)
        {
            if (!Pinning(o)) return false;
            SwingCover c = Instance;
            float feet = c.transform.position.y;
            // The aim height over his feet stays between 0.3 and 0.7 m, so on a 1.2 m wall it
            // lands 0.7 m up, and lower walls still give at least 0.3 m.
            float rise = Mathf.Clamp(c._face.top - feet - 0.35f, 0.3f, 0.7f);
            // Taken back through the depth, so the shot meets the far face rather than the side he
            // holds.
            Vector3 wall = c._face.point - c._n * c._face.depth + Vector3.up * (feet + rise - c._face.point.y);
            // Converted to port units, then dropped a further 6 units, just under a metre.
            aimAt = wall * U + Vector3.down * 6f;
            return true;
        }

        /// <summary>The cover press: out of cover when in it, otherwise in to the cover in reach, if any.</summary>
        public static bool TakesPress()
        {
            SwingCover c = Instance;
            string why;
            if (c == null || !c.Allowed(out why)) return false;
            // A press while at cover only asks to leave; the leaving itself happens in Update.
            if (c._phase != Phase.None) { c._wantOut = true; return true; }
            if (!c._motor.Grounded) return false;
            // The face found now is kept in _pending and taken in Update, so a press and its entry
            // both read the same find.
            if (c.FindFromHere(c.reach, 0f, out c._pending))
            { c._wantIn = true; return true; }
            return false;
        }

        /// <summary>The stepping at cover: the motor hands it over from its rigidbody block.</summary>
        public static bool TickBody(SwingPlayerMotor motor, float dt)
        {
            SwingCover c = Instance;
            // A false return hands the body back to the motor for this step.
            return c != null && c._phase != Phase.None && c._motor == motor && c.Step(dt);
        }

        /// <summary>While he is at cover his body faces the way cover sets, not the gunner's aim.</summary>
        public static bool FacingOverride(out float yaw)
        {
            SwingCover c = Instance;
            yaw = c != null ? c._yaw : 0f;
            // _yawSet is cleared on leaving, so the override ends with cover and is set again by
            // the first Turn.
            return c != null && c._phase != Phase.None && c._yawSet > 0f;
        }

        /// <summary>How far along an aim ray the cover he holds is to be skipped, metres.</summary>
        public static float AimRaySkip(Vector3 origin, Vector3 dir)
        {
            SwingCover c = Instance;
            if (c == null || c._phase != Phase.Hold || c._stepping) return 0f;
            // Only rays going back through the face count; under 0.15 the ray is near edge-on and
            // the skip would blow up, since it divides by head.
            float head = Vector3.Dot(dir, -c._n);
            if (head < 0.15f) return 0f;
            // The distance along the ray to the plane of his side of the face.
            float dist = Vector3.Dot(origin - c._face.point, c._n) / head;
            if (dist < 0f) return 0f;                                // the ray starts on that side
            // Adds the cover's depth plus 0.2 m slack, all along the slanted ray, capped at 12 m
            // so a glancing ray never skips far.
            return Mathf.Clamp(dist + (c._face.depth + 0.2f) / head, 0f, 12f);
        }

        /// <summary>Blind fire only: the aim point lifted over the cover's top where it is close behind the
        /// cover, so the shot does not go into the cover's own face.</summary>
        public static Vector3 BlindAimPoint(Vector3 aim)
        {
            SwingCover c = Instance;
            if (c == null || c._phase != Phase.Hold || c._blindK < 0.3f || c._stepping) return aim;
            float range = Vector3.Dot(aim - c._face.point, -c._n);
            float chest = c._face.top + 0.2f;
            // Only aim points under chest height that lie beyond the face and less than its depth
            // plus 8 m away are lifted; further ones clear the top by the slope alone.
            if (range > 0f && range < c._face.depth + 8f && aim.y < chest) aim.y = chest;
            return aim;
        }

        /// <summary>The hit test's body top, lowered by how far he is down behind cover.</summary>
        public static float HitTop(float standing)
        {
            SwingCover c = Instance;
            if (c == null || c._phase == Phase.None) return standing;
            // The drop is scaled by 1.6 over the sink, but the body top never goes under 3.5 port
            // units.
            return Mathf.Max(3.5f, standing - (c._crouch * c._sinkDeep + c._kick) * U * 1.6f);
        }

        // ---- the feel ------------------------------------------------------------------------

        float _yaw, _yawSet;           // where his body faces while he is at cover
        float _crouch;                 // 0..1, how far down he is
        float _kick;                   // the settle's jolt, metres, a damped spring
        float _kickVel;
        float _aimLin, _aimK;          // the lean to aim, eased both ways
        float _blindLin, _blindK;      // firing blind over it
        float _peekK;                  // how far he has leant round the corner off the wall, walking past it
        float _holdK;                  // how far his weight has come on the cover
        float _camK;                   // how far the camera has come round to the cover frame, eased
        float _moveK;                  // how far he is moving along it
        float _camLift;                // how far the camera has dropped for the held-down cover, metres (world)
        float _camPullNow;             // how far it has come in off the shoulder at the cover, metres (world)
        Vector3 _rigOffset;            // the lean onto the cover
        Vector3 _blindHands;           // the hands while firing blind
        Vector3 _camShoulder;          // how far it has come round to his own shoulder, metres (world)

        SwingPlayerMotor _motor;
        SwingInput _input;
        Rigidbody _rb;
        CapsuleCollider _cap;
        SwingGunner _gunner;
        SwingCombat _combat;
        SwingPlayerCombatState _combatState;

        void Resolve()
        {
            if (_motor == null) _motor = GetComponent<SwingPlayerMotor>();
            if (_input == null) _input = GetComponent<SwingInput>();
            if (_rb == null) _rb = GetComponent<Rigidbody>();
            if (_cap == null) _cap = GetComponent<CapsuleCollider>();
            if (_gunner == null) _gunner = GetComponent<SwingGunner>();
            if (_combat == null) _combat = GetComponent<SwingCombat>();
            if (_combatState == null) _combatState = GetComponent<SwingPlayerCombatState>();
        }

        /// <summary>He is on his feet and awake, walking, with nothing else taking the body (a menu, a vehicle,
        /// another way of moving, being knocked down, a lesson, a cutscene).</summary>
        bool Allowed(out string why)
        {
            why = null;
            Resolve();
            // Each refusal leaves a short reason, which Update passes to Leave for the log.
            if (_motor == null || _input == null || _rb == null) { why = "no body"; return false; }
            if (!SwingAbilityWheel.GunnerEnabled) { why = "GUNNER put away"; return false; }
            if (_input.MenuOpen || _input.SettingsOpen || _input.CharacterStudioActive) { why = "a menu"; return false; }
            if (SwingDriver.Active || SwingDriver.Transitioning || SwingBoats.AtHelm || SwingAircraft.Piloting
                || SwingParachute.Holding || SwingShark.Holding) { why = "taken up by something else"; return false; }
            if (_rb.isKinematic || _motor.Seated || _motor.Flying || _motor.Vaulting
                || _motor.Climbing || _motor.BarHanging || _motor.Rolling) { why = "on the move another way"; return false; }
            if (SwingPlayerDamage.Dead || (_combatState != null && _combatState.ControlLocked)) { why = "knocked down"; return false; }
            // The range lesson allows cover inside its house only.
            if ((SwingRangeMission.Running && !SwingRangeMission.InHouse) || SwingOverwatch.Running
                || SwingCourseMission.Running) { why = "a lesson"; return false; }
            if (SwingCutscene.Playing) { why = "a scene"; return false; }
            return true;
        }

        // ---- finding it ----------------------------------------------------------------------

        // Horizontal angles fanned round the look direction, nearest first.
        static readonly float[] Fan = { 0f, -14f, 14f, -28f, 28f, -42f, 42f, -58f, 58f };

        /// <summary>Gathers the stopped cars and vans around the feet as boxes to take cover behind.</summary>
        void GatherBoxes(Vector3 at, float radius)
        {
            // Rebuilt on every find and every held frame; Ray reads these by index, so a Hit's box
            // index holds only until the next gather.
            _boxes.Clear();
            float r2 = radius * radius;
            SwingTraffic T = SwingTraffic.Instance;
            if (T != null)
            {
                var cars = T.Cars;
                for (int i = 0; i < cars.Count; i++)
                {
                    SwingTraffic.Car c = cars[i];
                    if (c == null || c.root == null || !c.root.gameObject.activeSelf) continue;
                    // Trucks, jets and boats in traffic are left out; vans come from their own
                    // list below.
                    if (c.truck != null || c.jet != null || c.boat != null) continue;
                    // Parked and loose cars are taken at any speed; others only when under 1 m/s.
                    if (!c.parked && !c.loose && Mathf.Abs(c.speed) > 1f) continue;
                    // A loose car is placed from its transform; others from their simulated
                    // position in port units.
                    Vector3 p = c.loose ? c.root.position : c.WorldPos / U;
                    p.y = c.root.position.y;
                    float ddx = p.x - at.x, ddz = p.z - at.z;
                    if (ddx * ddx + ddz * ddz > r2) continue;
                    float yaw = c.root.eulerAngles.y * Mathf.Deg2Rad;
                    // The box's top is taken from the kind's h while y1, the reach of the rays, is
                    // taken from top; both are in port units, so both divide by U.
                    float len = c.kind.h / U;
                    _boxes.Add(new Box
                    {
                        c = p,
                        r = new Vector3(Mathf.Cos(yaw), 0f, -Mathf.Sin(yaw)),
                        f = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw)),
                        hw = c.kind.w / U * 0.5f,                                    // half width
                        hl = c.kind.l / U * 0.5f,                                    // half length
                        y0 = p.y - 0.3f, y1 = p.y + c.kind.top / U,
                        top = p.y + len,
                        hold = CarPushOut + 0.03f,
                        car = true, what = c.kind.k
                    });
                }
            }
            IReadOnlyList<SwingVan> vans = SwingVanController.AllVans;
            if (vans != null)
            {
                for (int i = 0; i < vans.Count; i++)
                {
                    SwingVan v = vans[i];
                    if (v == null || !v.initialized || v.army || v.root == null || !v.root.gameObject.activeSelf) continue;
                    // A van counts as cover only while nearly still.
                    if (Mathf.Abs(v.speed) > 1f) continue;
                    Vector3 p = v.pos / U;
                    float ddx = p.x - at.x, ddz = p.z - at.z;
                    if (ddx * ddx + ddz * ddz > r2) continue;
                    _boxes.Add(new Box
                    {
                        c = p,
                        r = new Vector3(Mathf.Cos(v.yaw), 0f, -Mathf.Sin(v.yaw)),
                        f = new Vector3(Mathf.Sin(v.yaw), 0f, Mathf.Cos(v.yaw)),
                        hw = 1.2721894f,
                        hl = 3.1804733f,
                        y0 = p.y - 0.3f, y1 = p.y + 2.8698223f,
                        top = p.y + 2.8698223f,
                        hold = VanPushOut + 0.03f,
                        car = true, what = "truck"
                    });
                }
            }
        }

        /// <summary>
        /// A slab test in the box's own flat frame: x along r against the half width, z along f
        /// against the half length. Height only gates the ray's start point, so a ray is never
        /// tested for leaving through the top.
        /// </summary>
        static bool RayBox(in Box b, Vector3 o, Vector3 d, float reach, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if (o.y < b.y0 || o.y > b.y1) return false;
            Vector3 w = o - b.c;
            float ox = w.x * b.r.x + w.z * b.r.z, oz = w.x * b.f.x + w.z * b.f.z;
            float dx = d.x * b.r.x + d.z * b.r.z, dz = d.x * b.f.x + d.z * b.f.z;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            float nx = 0f, nz = 0f; int axis = -1;
            // A ray parallel to a slab misses unless it starts inside it.
            if (Mathf.Abs(dx) < 1e-6f)
            {
                if (Mathf.Abs(ox) > b.hw) return false;
            }
            else
            {
                float a = (-b.hw - ox) / dx, c = (b.hw - ox) / dx;
                float lo = Mathf.Min(a, c), hi = Mathf.Max(a, c);
                // The slab entered last sets the hit face; its normal points back against the ray
                // along that axis.
                if (lo > t0) { t0 = lo; axis = 0; nx = -Mathf.Sign(dx); nz = 0f; }
                if (hi < t1) t1 = hi;
            }
            if (Mathf.Abs(dz) < 1e-6f)
            {
                if (Mathf.Abs(oz) > b.hl) return false;
            }
            else
            {
                float a = (-b.hl - oz) / dz, c = (b.hl - oz) / dz;
                float lo = Mathf.Min(a, c), hi = Mathf.Max(a, c);
                if (lo > t0) { t0 = lo; axis = 1; nx = 0f; nz = -Mathf.Sign(dz); }
                if (hi < t1) t1 = hi;
            }
            // No entry slab, a miss, a start inside the box (t0 below zero) or beyond reach all
            // refuse; so a probe starting inside a car finds nothing.
            if (axis < 0 || t0 > t1 || t0 < 0f || t0 > reach) return false;
            t = t0;
            n = (axis == 0 ? b.r : b.f) * (axis == 0 ? nx : nz);
            return true;
        }

        bool Solid(Collider c)
        {
            // His own colliders and triggers are never cover.
            if (c == null || c.isTrigger || c.transform.IsChildOf(transform)) return false;
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && !rb.isKinematic) return false;       // a loose object is not cover
            bool ok;
            // The answer is kept per collider since the component and name checks cost more than
            // the rays that ask.
            if (_solid.TryGetValue(c, out ok)) return ok;          // the name work is per-collider, not per-look
            // The cache is dropped whole past 512 entries, so it stays bounded as he moves through
            // a big world.
            if (_solid.Count > 512) _solid.Clear();
            ok = c.GetComponent<SwingApartmentGlass>() == null;
            SwingBreakable b = ok ? c.GetComponentInParent<SwingBreakable>() : null;
            if (b != null && b.stuff == SwingBreakable.Stuff.Foliage) ok = false;
            string nm = c.name;
            if (ok && (nm == "B" || nm == "D" || nm == "Leaf"
                || nm.StartsWith("StairDoor") || nm.StartsWith("Glass") || nm.StartsWith("PlantLeaf"))) ok = false;
            _solid[c] = ok;
            return ok;
        }

        bool Ray(Vector3 o, Vector3 d, float reach, out Hit hit)
        {
            hit = default;
            hit.box = -1;
            hit.dist = float.MaxValue;

            int mask = _motor != null ? _motor.environmentMask.value : Physics.DefaultRaycastLayers;
            int n = Physics.RaycastNonAlloc(o, d, _hits, reach, mask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                RaycastHit h = _hits[i];
                if (h.distance >= hit.dist || !Solid(h.collider)) continue;
                // The nearest accepted physics hit wins; the non-alloc buffer holds 16, so more
                // hits than that on one ray are not seen.
                hit.dist = h.distance; hit.point = h.point; hit.n = h.normal; hit.col = h.collider; hit.box = -1;
            }
            for (int i = 0; i < _boxes.Count; i++)
            {
                Box b = _boxes[i];
                // A vehicle box closer than the physics hit replaces it, with no collider.
                if (!RayBox(b, o, d, reach, out float t, out Vector3 n2) || t >= hit.dist) continue;
                hit.dist = t; hit.point = o + d * t; hit.n = n2; hit.col = null; hit.box = i;
            }
            if (hit.dist == float.MaxValue) return false;
            // Normals steeper than about 27 degrees off the horizontal are floors, roofs or ramps;
            // the rest are flattened to unit horizontal.
            if (Mathf.Abs(hit.n.y) > 0.45f) return false;          // a roof or a floor is not a face to take
            hit.n.y = 0f; hit.n.Normalize();
            return true;
        }

        /// <summary>True when there is a face behind him at this height, facing his way.</summary>
        bool Behind(Vector3 feet, Vector3 n, Vector3 along, float h, out Hit hit)
        {
            // The probe starts 0.3 m out from where he stands and looks back in, so a face right
            // against his body is still met from outside.
            Vector3 o = feet + Vector3.up * h + n * 0.3f + along;
            if (!Ray(o, -n, 1.7f, out hit)) return false;
            hit.dist -= 0.3f;                                     // measured off where he stands, not off the probe
            // The face must turn his way within about 57 degrees, so a side wall or corner does
            // not pass as the cover behind him.
            return Vector3.Dot(hit.n, n) > 0.55f;
        }

        /// <summary>How high the behind-cover probe reads, metres above his feet.</summary>
        float ProbeH(bool low) { return low ? 0.5f : 1.15f; }

        /// <summary>A cover in reach ahead of him: the stick's direction, or the camera's when the stick is idle.</summary>
        bool FindFromHere(float range, float minDist, out Face face)
        {
            face = default;
            Resolve();
            if (_motor == null || _rb == null) return false;
            Vector3 ahead = Vector3.zero;
            Vector2 mv = _input != null ? _input.Move : Vector2.zero;
            // A stick nudge under about 0.24 is ignored and the camera's look is used instead.
            if (mv.sqrMagnitude > 0.06f) ahead = _motor.WishDirectionFor(mv);
            if (ahead.sqrMagnitude < 0.01f)
            {
                Camera cam = _motor.movementCamera != null ? _motor.movementCamera : Camera.main;
                ahead = cam != null ? cam.transform.forward : transform.forward;
            }
            ahead.y = 0f;
            // A camera looking straight up or down gives no flat direction, and so no cover.
            if (ahead.sqrMagnitude < 1e-4f) return false;
            return Find(_rb.position, ahead.normalized, range, minDist, out face);
        }

        /// <summary>The nearest cover ahead: a fan of rays at two heights, each hit checked by MakeFace.</summary>
        bool Find(Vector3 feet, Vector3 dir, float range, float minDist, out Face best)
        {
            best = default;
            // The 8 m beyond the range takes in a vehicle whose centre is outside it but whose
            // side is in reach.
            GatherBoxes(feet, range + 8f);
            float bestScore = float.MaxValue;
            float radius = _cap != null ? _cap.radius : 0.44f;

            for (int i = 0; i < Fan.Length; i++)
            {
                Vector3 dir2 = Quaternion.AngleAxis(Fan[i], Vector3.up) * dir;
                for (int s = 0; s < 2; s++)                        // hip height, then chest height
                {
                    float h = s == 0 ? 0.5f : 1f;
                    if (!Ray(feet + Vector3.up * h, dir2, range, out Hit hit)) continue;
                    if (hit.dist < minDist) continue;
                    if (Vector3.Dot(hit.n, -dir2) < 0.3f) continue;   // an edge-on face is no cover

                    // Score: metres, plus 0.02 per degree off the look (0.28 m at 14 degrees) and
                    // 0.25 for the chest ray, so a face 2 m straight ahead beats one 1.8 m off at
                    // 28 degrees.
                    float score = hit.dist + Mathf.Abs(Fan[i]) * 0.02f + s * 0.25f;
                    // The score is checked before MakeFace so the costly checks run only on hits
                    // that could win.
                    if (score >= bestScore) continue;
                    if (!MakeFace(hit, feet, radius, out Face f)) continue;
                    best = f; bestScore = score;
                }
            }
            return best.ok;
        }

        /// <summary>Turns a raw hit into a cover to hold, or refuses it.</summary>
        bool MakeFace(Hit hit, Vector3 feet, float radius, out Face f)
        {
            f = default;
            // _why is rebuilt for every candidate, so after a failed find it holds only the last
            // refusal.
            _why = (hit.col != null ? hit.col.name : (hit.box >= 0 ? _boxes[hit.box].what : "?")) + " at " + hit.dist.ToString("0.0") + " m: ";
            Vector3 n = hit.n;
            Vector3 along = Vector3.Cross(Vector3.up, n).normalized;
            Vector3 mid = new Vector3(hit.point.x, feet.y, hit.point.z);

            if (hit.box >= 0)
            {
                // A vehicle box: keep his middle off the ends of the side he met.
                Box b = _boxes[hit.box];
                // Broad is the long side: its normal lies along the box's r, so the face runs
                // along f.
                Vector3 rel = mid - b.c;
                bool broad = Mathf.Abs(Vector3.Dot(n, b.r)) > 0.7f;
                Vector3 axis = broad ? b.f : b.r;                  // the axis the face lies along
                float half = broad ? b.hl : b.hw;                  // that side's half-extent
                float along0 = Vector3.Dot(rel, axis);             // how far along the side his middle lands
                float cap = Mathf.Max(0f, half - 0.45f);
                // His middle is kept 0.45 m inside either end of that side; a side whose half is
                // under 0.45 centres him exactly.
                mid += axis * (Mathf.Clamp(along0, -cap, cap) - along0);
                f.hold = b.hold; f.top = b.top;
                f.depth = 2f * (broad ? b.hw : b.hl);              // through the bulk
                f.box = true; f.car = b.car; f.what = b.what;
                // Under 0.5 m of half-extent the side is too short to hide behind.
                if (half < 0.5f) { _why += "too short"; return false; }
            }
            else
            {
                f.col = hit.col;
                f.hold = radius + 0.03f;
                f.what = hit.col != null ? hit.col.name : "?";
                f.depth = 0.4f;

                // The top: climb the face until it is open.
                float topY = feet.y;
                bool open = false;
                // Fifteen steps of 0.15 m from 0.25 m up, to 2.35 m; the top is the last height
                // the face answered, plus half a step.
                for (int s = 0; s < 15; s++)
                {
                    float h = 0.25f + s * 0.15f;
                    Vector3 o = mid + n * 0.75f + Vector3.up * h;
                    // A vehicle box higher up is not taken for this wall's face.
                    if (Ray(o, -n, 1.1f, out Hit up) && !(up.box >= 0) && Vector3.Dot(up.n, n) > 0.5f)
                    { topY = feet.y + h + 0.075f; open = true; }
                    else if (open) break;
                }
                if (!open) { _why += "no face up it"; return false; }
                // Still answering at the last step means the climb ran out; it is treated as a 3 m
                // wall, which makes it high cover.
                if (topY >= feet.y + 0.25f + 2.1f) topY = feet.y + 3f;   // the probe ran out: a tall wall
                f.top = topY;

                // Width: the face must carry across his body (not a pole, a tree, a lamp post).
                int hits = 0;
                for (int k = -2; k <= 2; k++)
                {
                    if (k == 0) continue;
                    // Four probes at ±0.3 and ±0.6 m along the face, at half the top's height but
                    // no higher than 0.5 m.
                    Vector3 o = mid + along * (k * 0.3f) + n * 0.5f + Vector3.up * Mathf.Min(0.5f, (topY - feet.y) * 0.5f);
                    if (Ray(o, -n, 1f, out Hit rh) && Vector3.Dot(rh.n, n) > 0.5f) hits++;
                }
                // Two of four is enough, so a face flush to one side of him still counts.
                if (hits < 2) { _why += "too narrow"; return false; }

                // Centre it on the face: read how far the face carries either side of his middle.
                float lo = Mathf.Min(0.5f, (topY - feet.y) * 0.5f);
                float right = 0f, left = 0f;
                for (float k = 0.1f; k <= 0.45f; k += 0.1f)
                {
                    if (!Ray(mid + along * k + n * 0.5f + Vector3.up * lo, -n, 1f, out Hit rh) || Vector3.Dot(rh.n, n) <= 0.5f) break;
                    right = k;
                }
                for (float k = 0.1f; k <= 0.45f; k += 0.1f)
                {
                    if (!Ray(mid - along * k + n * 0.5f + Vector3.up * lo, -n, 1f, out Hit rh) || Vector3.Dot(rh.n, n) <= 0.5f) break;
                    left = k;
                }
                // Under 0.8 m of face read in all, he is centred on what there is; otherwise the
                // side reading under 0.4 m is pushed back to 0.4.
                if (right + left < 0.8f) mid += along * ((right - left) * 0.5f);
                else if (right < 0.4f) mid -= along * (0.4f - right);
                else if (left < 0.4f) mid += along * (0.4f - left);
            }

            if (f.top - feet.y < minTop) { _why += "too low (" + (f.top - feet.y).ToString("0.00") + " m)"; return false; }
            // Low against lowTop, from his own feet, so the same wall can read low from higher
            // ground.
            f.low = (f.top - feet.y) < lowTop;
            f.point = mid;
            f.n = n;
            Vector3 at = mid + n * f.hold;                        // where he is held, off it
            float r2 = radius * 0.85f;
            float sh = _cap != null ? _cap.height : 1.86f;
            // The standing capsule, slightly thinner than his own, starts 0.35 m above the held
            // point so a kerb or step there does not block it.
            int got = Physics.OverlapCapsuleNonAlloc(at + Vector3.up * (r2 + 0.35f), at + Vector3.up * (sh - r2), r2,
                _overlap, _motor.environmentMask.value, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < got; i++)
                if (Solid(_overlap[i]) && _overlap[i] != f.col)
                { _why += "no room to stand (" + _overlap[i].name + ")"; return false; }
            f.ok = true;
            return true;
        }

        // ---- holding it ----------------------------------------------------------------------

        void Begin(Face f, bool next)
        {
            _face = f;
            _phase = Phase.In;
            _next = next;
            _n = f.n;
            _t = Vector3.Cross(Vector3.up, _n).normalized;
            Vector3 at = _rb.position;
            _target = f.point + f.n * f.hold;
            _target.y = at.y;
            float d = Flat(_target - at).magnitude;
            _inT = 0f;
            // The run-in time limit: 1.2 s plus half a second per metre, so 4 m away gives 3.2 s
            // before he gives up.
            _inMax = 1.2f + d / 2f;
            _airT = _lostFor = _awayFor = 0f;
            _stepping = _stepBack = false;
            _jumpReq = false;
            float along = Vector3.Dot(Flat(_target - at), _t);
            Vector3 to = CamRight();
            // Over 0.6 m along the face, he faces the way he came in; nearer, the camera's right
            // side picks it.
            _side = Mathf.Abs(along) > 0.6f ? (along > 0f ? 1 : -1) : (Vector3.Dot(to, _t) >= 0f ? 1 : -1);
            // Low cover sinks him so his head sits about 0.14 m under the top, taking 1.78 m as
            // his height and 0.12 m for the top's give, kept between 0.2 m and crouchDeep; a 1 m
            // top gives 1.78 - 0.88 - 0.14 = 0.76, clamped to crouchDeep.
            _sinkDeep = f.low ? Mathf.Clamp(1.78f - (f.top - at.y - 0.12f) - 0.14f, 0.2f, crouchDeep) : 0f;
            // A yaw already being set is kept, so hopping on to the next cover turns from where he
            // faces rather than snapping.
            if (_yawSet <= 0f) { _yaw = _motor.FacingYaw; _yawSet = 1f; }
            // Hops to the next cover do not count toward the tip.
            if (!next) CountHisOwn();
            if (logCover) Debug.Log("[SWING] cover · " + (next ? "on to the next: " : "in to ") + f.what
                + " (" + (f.low ? "low, top " : "high, top ") + (f.top - at.y).ToString("0.00") + " m) "
                + d.ToString("0.0") + " m off, facing " + (_side > 0 ? "+" : "-") + " along it");
        }

        /// <summary>He left the cover.</summary>
        void Leave(string why)
        {
            if (_phase == Phase.None) return;
            _phase = Phase.None;
            _stepping = _stepBack = false;
            _jumpReq = false;
            _yawSet = 0f;
            if (logCover) Debug.Log("[SWING] cover · out: " + why);
        }

        void Settle(float speed, Vector3 at)
        {
            // Speed as a share of 3.2 m/s: at 1.8 m/s it is about 0.56, setting the settle, jolt,
            // sound, rumble and shake together.
            float hit = Mathf.Clamp01(speed / 3.2f);
            _settle = settleTime * (0.6f + 0.4f * hit);
            // Added to the spring's speed, so a second meet during a jolt builds on it.
            _kickVel += 0.6f + 1.2f * hit;
            if (_face.car) SwingSfx.Scene("impact_car", at, 0.25f + 0.35f * hit, 8f, 22000f);
            else SwingSfx.Scene("land_light", at, 0.5f + 0.4f * hit, 8f, 22000f);
            SwingRumble.Pulse(0.2f + 0.3f * hit, 0.08f, 0.12f, 0f, 0f);
            if (_combat != null) _combat.RaiseShake(0.06f + 0.1f * hit);
            if (logCover) Debug.Log("[SWING] cover · in it, met at " + speed.ToString("0.0") + " m/s");
        }

        /// <summary>One frame of cover. True while it still holds the body.</summary>
        bool Step(float dt)
        {
            if (_rb == null || _rb.isKinematic) { Leave("held by something else"); return false; }
            if (!_motor.Grounded)
            {
                _airT += dt;
                // Up to 0.2 s off the ground is allowed, for steps and bumps, before cover lets
                // go.
                if (_airT > 0.2f) { Leave("off his feet"); return false; }
            }
            else _airT = 0f;
            Vector3 p = _rb.position;
            // Boxes are regathered each frame so the probes see vehicles that have moved or
            // stopped.
            GatherBoxes(p, 14f);
            Vector3 vel = _rb.linearVelocity;
            Vector3 flat = new Vector3(vel.x, 0f, vel.z);

            if (_jumpReq)
            {
                _jumpReq = false;
                // A jump while stepping out round a corner is dropped, not held for later.
                if (_phase == Phase.Hold && !_stepping)           // mid-step he is already committed to one
                {
                    _why = "nothing met";
                    // At least 1.6 m out, so the cover he is on is not found again.
                    if (FindFromHere(nextReach, 1.6f, out Face next)) Begin(next, true);
                    else { Leave("A, and no cover that way (last looked at: " + _why + ")"); return false; }
                }
            }
            return _phase == Phase.In ? StepIn(p, flat, dt) : StepHold(p, flat, dt);
        }

        /// <summary>Running in: he brakes into the cover and turns square to it as he closes it.</summary>
        bool StepIn(Vector3 p, Vector3 flat, float dt)
        {
            _inT += dt;
            Vector3 to = Flat(_target - p);
            float d = to.magnitude;
            // He is also met when the face he runs to comes within his hold distance plus 5 cm,
            // even short of the target point.
            bool met = Behind(p, _n, Vector3.zero, ProbeH(_face.low), out Hit got) && got.dist <= _face.hold + 0.05f && got.col == _face.col;
            if (d < 0.08f || met)
            {
                _phase = Phase.Hold;
                // The sound plays from about where his chest meets the wall.
                Settle(flat.magnitude, p - _n * 0.2f + Vector3.up * 0.9f);   // where the wall meets him
                Write(Vector3.zero);
                Turn(dt, 1f);
                return true;
            }
            if (_inT > _inMax) { Leave("could not get there"); return false; }

            // The speed cap follows v² = 2ad so he can brake at arriveBrake to arriveSpeed at the
            // face: 2 m out at 7 m/s² gives about 5.3 + 1.8, capped by runIn.
            float cap = Mathf.Min(_next ? runNext : runIn, Mathf.Sqrt(2f * arriveBrake * Mathf.Max(0f, d - 0.05f)) + arriveSpeed);
            // The cap of d over dt keeps one physics step from carrying him past the target.
            Vector3 want = d > 0f ? (to / d) * Mathf.Min(cap, d / Mathf.Max(dt, 0.001f)) : Vector3.zero;   // never past the cover in one frame
            flat = Vector3.MoveTowards(flat, want, runAccel * dt);

            Write(flat);
            _moveK = Mathf.Clamp01(flat.magnitude / 1.2f);
            // Within 0.25 m he faces the cover's heading fully; from 1.15 m out he still faces his
            // run.
            float square = 1f - Mathf.Clamp01((d - 0.25f) / 0.9f);        // the last metre: turn to the cover's heading
            Vector3 face = Vector3.Slerp(flat.sqrMagnitude > 0.04f ? flat.normalized : to / Mathf.Max(d, 1e-4f), CoverHeading(), square);
            Turn(dt, 0f, face);
            return true;
        }

        /// <summary>At the cover: hold it, slide along it, step out round the end to aim, or step away from it.</summary>
        bool StepHold(Vector3 p, Vector3 flat, float dt)
        {
            float h = ProbeH(_face.low);
            _settle = Mathf.Max(0f, _settle - dt);

            // The face behind him and how far he is from it. Leaning out is held on its own button.
            bool lean = _input.WallRunLeftHeld && !SwingGunner.WheelUp;
            float depth = _face.hold;
            if (!_stepping)
            {
                // Tried at the probe height, then at a second height, so a gap or dip in one does
                // not drop him.
                if (!Behind(p, _n, Vector3.zero, h, out Hit back)
                    && !Behind(p, _n, Vector3.zero, _face.low ? 0.9f : 0.5f, out back))
                {
                    _lostFor += dt;
                    // Only 0.15 s without a face behind ends the cover, riding out a gap.
                    if (_lostFor > 0.15f) { Leave("the cover went (" + _face.what + ")"); return false; }
                }
                else
                {
                    _lostFor = 0f;
                    depth = back.dist;
                    _n = Vector3.Slerp(_n, back.n, 1f - Mathf.Exp(-12f * dt));      // he turns with a curved wall
                    _n.y = 0f; _n.Normalize();
                    _t = Vector3.Cross(Vector3.up, _n).normalized;
                    _face.point = new Vector3(back.point.x, p.y, back.point.z);
                    // The held collider follows the one behind him, so the room check's exception
                    // keeps up as he slides along joined pieces.
                    if (back.col != null && _face.col != back.col) _face.col = back.col;
                }
            }

            // The sides: still covered a little way along, and open further along (a corner to step round).
            Hit sh;
            // Covered at 0.4 m each way and open past 0.62 m; the hits are not used.
            bool cL = Behind(p, _n, _t *  0.4f, h, out sh), cR = Behind(p, _n, _t * -0.4f, h, out sh);
            bool freeL = !Behind(p, _n, _t *  0.62f, h, out sh);
            bool freeR = !Behind(p, _n, _t * -0.62f, h, out sh);
            bool onto = _side > 0 ? freeL : freeR;
            // Only high cover is leaned out round; low cover is fired over.
            bool peek = lean && !_face.low && onto && !_stepping && _settle <= 0f;

            if (peek)
            {
                // Step out past the end to aim, then back to where he was when the lean is let go.
                float past = 0f;
                for (float k = 0.1f; k <= 0.9f; k += 0.1f)
                {
                    if (!Behind(p, _n, _t * (_side * k), h, out sh)) break;
                    past = k;
                }
                _home = p;
                // He stops 6 cm out from the face, past the last covered probe by stepPast.
                _out = p + _t * (_side * (past + stepPast)) + _n * 0.06f;
                _out.y = p.y;
                _stepping = true; _stepBack = false;
                if (logCover) Debug.Log("[SWING] cover · out round the " + (_side > 0 ? "+" : "-") + " corner to aim");
            }
            if (_stepping)
            {
                // Once he lets go, the step back runs to its end even if the lean is held again.
                if (!lean) _stepBack = true;
                Vector3 toP = Flat((_stepBack ? _home : _out) - p);
                // Six times the gap, up to 2.4 m/s, so he slows into both ends.
                Vector3 want2 = Vector3.ClampMagnitude(toP * 6f, 2.4f);
                Write(Vector3.MoveTowards(flat, want2, 14f * dt));
                // Back within 4 cm, the step ends and he is stopped.
                if (_stepBack && toP.magnitude < 0.04f) { _stepping = _stepBack = false; Write(Vector3.zero); }
                _pushingPast = false; _moveK = 0f;
                Turn(dt, 0f);
                return true;
            }

            // The stick: along the cover slides him along it while it still covers him; away from it, held a
            // beat, he steps out.
            Vector2 mv = _input.Move;
            float m = Mathf.Clamp01(mv.magnitude);
            Vector3 want = m > 0.15f ? _motor.WishDirectionFor(mv) * m : Vector3.zero;
            float along = Vector3.Dot(want, _t);
            float into = Vector3.Dot(want, _n);
            float plan = 0f;
            _pushingPast = false;
            // The stick does nothing while leaning, settling or more than a fifth aimed.
            if (!lean && _settle <= 0f && _aimK <= 0.2f)
            {
                if (Mathf.Abs(along) > 0.2f)
                {
                    int side = along > 0f ? 1 : -1;
                    if (side != _side) _side = side;
                    bool covered = side > 0 ? cL : cR;
                    if (covered) plan = along * (_face.low ? crouchWalk : sideStep);
                    else _pushingPast = true;                     // the stick pushing out round the end
                }
                _awayFor = into > 0.6f ? _awayFor + dt : 0f;
                // He leaves with 1.2 m/s away from the face so he clears it.
                if (_awayFor > leaveAway) { Leave("stepped away from it (stick " + mv.ToString("0.00") + ", away " + into.ToString("0.00") + ", along " + along.ToString("0.00") + ")"); Write(_n * 1.2f); return false; }
            }
            else _awayFor = 0f;

            float along2 = Mathf.MoveTowards(Vector3.Dot(flat, _t), plan, alongAccel * dt);
            // A slide is stopped where its side is no longer covered, even one carried from
            // earlier speed.
            if ((along2 > 0f && !cL) || (along2 < 0f && !cR)) along2 = 0f;   // no sliding off the end
            _moveK = Mathf.Clamp01(Mathf.Abs(along2) / 1.2f);

            float gap = depth - _face.hold;
            // A spring onto the hold distance with a 3 cm dead band: 10 cm too far out pulls at
            // 0.68 m/s, up to 1.5 m/s in, and at most 0.5 m/s out.
            float keep = gap > 0.03f ? Mathf.Min(1.5f, (gap - 0.015f) * 8f)
                       : gap < -0.03f ? Mathf.Max(-0.5f, (gap + 0.015f) * 8f) : 0f;

            Write(_t * along2 - _n * keep);
            Turn(dt, 0f);
            return true;
        }

        void Write(Vector3 flat)
        {
            if (_rb == null || _rb.isKinematic) return;
            // Upward speed is capped at 1.5 m/s while grounded so a step does not launch him;
            // falling is left as it is.
            float vy = _motor.Grounded ? Mathf.Min(1.5f, _rb.linearVelocity.y) : _rb.linearVelocity.y;
            _rb.linearVelocity = new Vector3(flat.x, vy, flat.z);
        }

        /// <summary>The heading at cover: turned from facing out towards the side he is going, further at low
        /// cover and further again while firing blind.</summary>
        Vector3 CoverHeading()
        {
            float onCover = _face.low ? 62f : 28f;
            // Blind fire turns him further round, up to 104 degrees at low cover and 90 at high,
            // so he faces along or past the face.
            if (_blindK > 0.01f) onCover = Mathf.Lerp(onCover, _face.low ? 104f : 90f, _blindK);
            float a = onCover * Mathf.Deg2Rad;
            return (_n * Mathf.Cos(a) + _t * (_side * Mathf.Sin(a))).normalized;
        }

        void Turn(float dt, float snap, Vector3? want = null)
        {
            Vector3 dir = want ?? CoverHeading();
            float target = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            if (_aimK > 0.001f)                                   // leaning out to aim: face where the camera looks
            {
                Camera cam = _motor.movementCamera != null ? _motor.movementCamera : Camera.main;
                if (cam != null)
                {
                    Vector3 f = cam.transform.forward; f.y = 0f;
                    if (f.sqrMagnitude > 1e-4f)
                        target = Mathf.LerpAngle(target, Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, _aimK);
                }
            }
            float rate = _aimK > 0.5f ? 16f : 9f;
            // A snap of 1 goes half way at once, on meeting the cover; otherwise it eases at 9 per
            // second, 16 once mostly aimed.
            _yaw = snap >= 1f ? Mathf.LerpAngle(_yaw, target, 0.5f)
                              : Mathf.LerpAngle(_yaw, target, 1f - Mathf.Exp(-rate * dt));
            _yawSet = 1f;
        }

        /// <summary>Every held value, eased once a frame: the lean, blind fire, the kneel, the jolt, the
        /// body's lean onto the cover and the camera.</summary>
        void Ease(float dt, float real)
        {
            bool at = _phase != Phase.None;
            bool atHold = _phase == Phase.Hold;
            bool lean = atHold && _input.WallRunLeftHeld && !SwingGunner.WheelUp;
            bool blind = atHold && !lean && _input.WallRunRightHeld && !SwingGunner.WheelUp;

            // Linear in time over the lean times, then smoothstepped below so it starts and ends
            // gently.
            _aimLin = Mathf.MoveTowards(_aimLin, lean ? 1f : 0f, dt / (lean ? leanOutTime : leanBackTime));
            _aimK = _aimLin * _aimLin * (3f - 2f * _aimLin);                                 // a smoothstep
            _blindLin = Mathf.MoveTowards(_blindLin, blind ? 1f : 0f, dt / 0.22f);
            _blindK = _blindLin * _blindLin * (3f - 2f * _blindLin);

            // The kneel: down behind low cover as he gets near it, up a little while leaning out.
            float near = _phase == Phase.In ? 1f - Mathf.Clamp01((Flat(_target - transform.position).magnitude - 0.4f) / 1.4f) : 1f;
            // Hopping on to the next cover he runs at 0.45 knelt; at low cover he goes down fully
            // as he nears it, and leaning out brings him up to 0.08.
            float want = !at || !_face.low ? (_phase == Phase.In && _next ? 0.45f : 0f)
                       : (_phase == Phase.In ? Mathf.Max(_next ? 0.45f : 0f, near) : 1f - 0.92f * _aimK);
            if (_phase == Phase.In && _next && !_face.low) want = 0.45f * (1f - near);       // ending high, he comes up to it
            // Hopping to high cover gives the run's half kneel its depth.
            if (!_face.low && _phase == Phase.In && _next) _sinkDeep = crouchDeep;
            // Goes down at rate 8 and up at 6.
            _crouch += (want - _crouch) * (1f - Mathf.Exp(-(want > _crouch ? 8f : 6f) * dt));

            // The jolt: an underdamped spring, stepped at 120 Hz.
            float omega = 11f, zeta = 0.42f;
            // Fixed substeps keep the spring stable at any frame rate; dt is already capped at 0.1
            // s, so at most 12 substeps.
            for (float left = dt; left > 1e-5f;)
            {
                float h = Mathf.Min(left, 1f / 120f);
                _kickVel += (-omega * omega * _kick - 2f * zeta * omega * _kickVel) * h;
                _kick += _kickVel * h;
                left -= h;
            }
            // The jolt is held from 6 cm up to 28 cm down.
            _kick = Mathf.Clamp(_kick, -0.06f, 0.28f);

            // The peek round the end while walking past it (PeekWorld).
            bool peek = atHold && _pushingPast && !lean;
            _peekK = Mathf.MoveTowards(_peekK, peek ? 1f : 0f, dt / 0.3f);
            _holdK += ((at ? 1f : 0f) - _holdK) * (1f - Mathf.Exp(-7f * dt));
            if (!at) _moveK = 0f;
            // Holding it leans him onto the surface, less while leaning out.
            float plant = Mathf.Max(0f, _face.hold - 0.24f);
            float unbuild = _stepping ? _aimK : 0f;
            _rigOffset = -_n * (plant * _holdK * (1f - 0.5f * _aimK) * (1f - unbuild));

            // Blind fire: low, the hands come up over the cover's top; high, out to the side he is on.
            if (_blindK > 0.001f && at)
            {
                // Kneel: a head height of 1.42 m over the feet, less the sink.
                float kneel = transform.position.y + 1.42f - _crouch * _sinkDeep;
                Vector3 plant2;
                if (_face.low)
                    plant2 = Vector3.up * Mathf.Max(0.25f, _face.top + 0.32f - kneel) - _n * 0.12f;
                else
                    plant2 = _t * (_side * 0.5f) + Vector3.up * 0.05f;
                _blindHands = plant2 * _blindK;
            }
            else _blindHands = Vector3.zero;

            // The camera comes round to his own shoulder.
            _camK = Mathf.MoveTowards(_camK, at ? 1f : 0f, real / Mathf.Max(0.05f, camEase));
            // The shoulder swings across over 0.4 s when he turns to face the other way.
            _shoulder = Mathf.MoveTowards(_shoulder, _side, real / 0.4f);
            float ck = _camK * _camK * (3f - 2f * _camK);
            _camShoulder = _t * (_shoulder * shoulderMetres * ck) + _t * (_side * 0.3f * _peekK);   // along the wall, then round it for the look
            _camLift = (_face.low ? camLowLift * _crouch * (1f - _aimK) : 0f) * ck;
            _camPullNow = (camPull + camAimPull * _aimK) * ck;
        }

        /// <summary>The upper body's forward lean, radians: hunched behind low cover, leaning back a little
        /// at high cover, plus the jolt.</summary>
        float HunchNow()
        {
            float l = _face.low ? _crouch * hunch * (1f - 0.55f * _blindK) + 0.12f * _aimK
                                : -0.05f * _holdK * (1f - _aimK);
            return l + _kick * 0.6f;
        }

        // ---- teaching it ---------------------------------------------------------------------

        float _tipUntil = -1f;                                    // until when the take-cover tip shows
        int _shotsSeen = -1;                                      // the gunner's count, for "in a fight"
        int _covers = -1;                                         // covers he has taken on his own, saved

        static readonly SwingAsk CoverAsk = SwingAsk.Click(SwingBtn.LSClick, "SHIFT", "TAKE COVER");
        static readonly SwingAsk[] InAsks =
        {
            SwingAsk.Aim("LEAN OUT"), SwingAsk.Fire("BLIND FIRE"), SwingAsk.Jump("NEXT COVER"),
            SwingAsk.Click(SwingBtn.LSClick, "SHIFT", "LEAVE COVER")
        };

        const string TipsKey = "swing.cover.tips";   // count of take-cover tips shown
        const string CoversKey = "swing.cover.covers";
        const int TipTimes = 3;
        const int CoversKnown = 3;

        float _tipCheckAt = 0f;
        float _fightUntil = 0f;

        /// <summary>Counts a cover he took on his own, and stops the take-cover tip.</summary>
        void CountHisOwn()
        {
            // Read once on first need and kept after.
            if (_covers < 0) _covers = PlayerPrefs.GetInt(CoversKey, 0);
            _covers++;
            // Saving stops one past the known count, as the count no longer changes anything.
            if (_covers <= CoversKnown + 1)
            {
                PlayerPrefs.SetInt(CoversKey, _covers);
                if (logCover) Debug.Log("[SWING] cover · his own, " + _covers + " of " + CoversKnown + " before the tip stops");
            }
            _tipUntil = -1f;
        }

        /// <summary>The cover prompts: the controls while he holds his first few covers, and a take-cover tip
        /// a few times when he is in a fight with cover in reach.</summary>
        void Teach()
        {
            float now = Time.unscaledTime;
            if (_gunner != null && _gunner.ShotCount != _shotsSeen)
            {
                // The first read only seeds the count; later shots hold the fight for 6 s.
                if (_shotsSeen >= 0) _fightUntil = now + 6f;      // a shot: in a fight for a while
                _shotsSeen = _gunner.ShotCount;
            }
            // Any wanted level keeps it in a fight one more second.
            if (SwingWanted.Stars > 0) _fightUntil = Mathf.Max(_fightUntil, now + 1f);

            if (!SwingHud.Tips || !SwingHud.Play || SwingRangeMission.InCoverDrill) { _tipUntil = -1f; return; }
            if (_covers < 0) _covers = PlayerPrefs.GetInt(CoversKey, 0);

            // While he holds one of his first covers, the controls in cover.
            if (_phase == Phase.Hold && _covers <= CoversKnown)
            {
                SwingHud.Prompt(InAsks, InAsks.Length, SwingHud.Pri.Teach, false);
                return;
            }
            if (_tipUntil > now)
            {
                if (_phase != Phase.None || !SwingAbilityWheel.GunnerEnabled) _tipUntil = -1f;   // in it after all, or the gunner is put away
                else SwingHud.Prompt(CoverAsk, SwingHud.Pri.Teach);
                return;
            }
            if (_phase != Phase.None || now > _fightUntil || now < _tipCheckAt) return;
            // A quarter second between finds, since each find sweeps 18 rays and the checks behind
            // them.
            _tipCheckAt = now + 0.25f;               // finding cover sweeps; it needs no more often than this
            if (_covers >= CoversKnown || !Allowed(out _) || !_motor.Grounded) return;
            int tips = PlayerPrefs.GetInt(TipsKey, 0);
            if (tips >= TipTimes || !FindFromHere(reach, 0f, out _)) return;

            // A tip counts as shown when it starts, so three starts use it up.
            PlayerPrefs.SetInt(TipsKey, tips + 1);
            _tipUntil = now + 3.5f;
            SwingHud.Prompt(CoverAsk, SwingHud.Pri.Teach);
            if (logCover) Debug.Log("[SWING] cover · tip " + (tips + 1) + " of " + TipTimes + " (" + (SwingPrompt.Pad ? "pad" : "keys") + ")");
        }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        Vector3 CamRight()
        {
            Camera cam = _motor != null && _motor.movementCamera != null ? _motor.movementCamera : Camera.main;
            Vector3 r = cam != null ? cam.transform.right : Vector3.right;
            r.y = 0f;
            return r.sqrMagnitude > 1e-4f ? r.normalized : Vector3.right;
        }

        // ---- unity ---------------------------------------------------------------------------

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Attach()
        {
            SwingPlayerMotor m = Object.FindFirstObjectByType<SwingPlayerMotor>();
            // Added once to the first motor found after a scene loads.
            if (m != null && m.GetComponent<SwingCover>() == null) m.gameObject.AddComponent<SwingCover>();
        }

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Takes the jump press at cover as a request for the next cover.</summary>
        void FixedUpdate()
        {
            // Read in FixedUpdate, where jump presses are handled, and taken so the motor does not
            // also jump.
            if (_phase != Phase.None && _input != null && _input.JumpPressed)
            {
                _input.ConsumeJumpPressed();
                _jumpReq = true;
            }
        }

        void Update()
        {
            Resolve();
            if (_motor == null || _input == null) return;

            // Anything that stops cover being allowed also ends it, with the reason for the log.
            if (_phase != Phase.None && !Allowed(out string why)) Leave(why);
            if (_wantOut) { _wantOut = false; if (_phase != Phase.None) Leave("LS again"); }
            // Taken only if still out of cover, using the face found at the press.
            if (_wantIn) { _wantIn = false; if (_phase == Phase.None && _pending.ok) Begin(_pending, false); }

            // Both deltas are capped at 0.1 s so a hitch does not throw the easing and spring.
            Ease(Mathf.Min(Time.deltaTime, 0.1f), Mathf.Min(Time.unscaledDeltaTime, 0.1f));
            Teach();
        }
    }
}
