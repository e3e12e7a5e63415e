using UnityEngine;

namespace Swing.UnityPort
{
    /// The rest of the motor: its tunables, its state and the steps that FixedUpdate runs.
    /// Tunables that a settings row binds by name (SwingSettingsMenu.Build.cs, "speed" and "web")
    /// are public instance float fields; rows marked metre show them times 6.76.
    public sealed partial class SwingPlayerMotor : MonoBehaviour
    {
        /// <summary>What kind of arc a vault-like move follows.</summary>
        public enum ArcKind { Vault, Mantle, Ledge, Window }

        /// <summary>How he goes over a low obstacle.</summary>
        public enum VaultStyle { Hurdle, HandOver }

        /// <summary>A wall he is clinging to while sliding on it; its axis runs along the wall.</summary>
        private sealed class WallSlide
        {
            public Vector3 WallAxis;
        }

        // ------------------------------------------------------------ settings

        /// <summary>Whether landing speed is kept whole instead of held to 1.5 times the run
        /// speed. Default from SwingSettingsDialed "game.continuous physics".</summary>
        public static bool ContinuousPhysics = true;

        /// <summary>The top running speed in the apartment tower, m/s; zero or below is off.
        /// Default from SwingSettingsDialed "game.indoor pace".</summary>
        public static float IndoorPace = 10.5f;

        /// <summary>Source units in one metre, the scale the city and the tower are built in.</summary>
        public const float SourceUnitsPerMetre = 6.76f;

        // ------------------------------------------------------------ tunables

        /// <summary>Downward pull in m/s², for him and the webs he hangs from.</summary>
        public float gravity = 20f;
        /// <summary>Gravity times this while he falls.</summary>
        public float fallMultiplier = 1.6f;
        /// <summary>Top walking speed, m/s.</summary>
        public float walkSpeed = 2.2f;
        /// <summary>Top running speed before the sprint, m/s.</summary>
        public float runSpeed = 9f;
        /// <summary>The share of the stick that walks; past it he runs.</summary>
        public float walkZone = 0.5f;
        /// <summary>The run speed times this while sprinting.</summary>
        public float sprintMultiplier = 1.4f;
        /// <summary>Speed times this at a full boost.</summary>
        public float boostSpeedMultiplier = 1.6f;
        /// <summary>Air control, m/s².</summary>
        public float airAcceleration = 14f;
        /// <summary>Share of the air speed lost each second.</summary>
        public float airDrag = 0.1f;
        /// <summary>Ground friction, per second.</summary>
        public float groundFriction = 10f;
        /// <summary>How far under his feet the ground probe looks, m.</summary>
        public float groundProbeDistance = 0.2f;
        /// <summary>The steepest ground he stands on, degrees.</summary>
        public float maxGroundSlope = 50f;
        /// <summary>Seconds after leaving the ground that a jump still counts.</summary>
        public float coyoteTime = 0.12f;
        /// <summary>Seconds a jump press is held waiting for the ground.</summary>
        public float jumpBufferTime = 0.12f;
        /// <summary>Braking of a committed drift, m/s².</summary>
        public float driftBrakeDeceleration = 6f;
        /// <summary>Grip while a drift slides.</summary>
        public float driftSlideGrip = 0.25f;
        /// <summary>Friction times this while a drift steers.</summary>
        public float driftSteerFriction = 0.6f;
        /// <summary>The landing speed, m/s, from which a free runner rolls.</summary>
        public float rollMinImpact = 9f;
        /// <summary>Seconds a landing roll takes.</summary>
        public float rollDuration = 0.6f;
        /// <summary>Seconds a landing roll takes in the course mission.</summary>
        public float CourseRollTime = 0.45f;
        /// <summary>Upward speed of a jump off a wall, m/s.</summary>
        public float climbJump = 6f;
        /// <summary>Length of the bar swing's pendulum, m.</summary>
        public float barLength = 2.2f;
        /// <summary>How far ahead the wall probe looks, m.</summary>
        public float wallProbeDistance = 0.9f;
        /// <summary>Push into the wall that holds him on it, m/s².</summary>
        public float wallStickAcceleration = 12f;
        /// <summary>The outward share of a kick off a held wall.</summary>
        public float wallHoldDetachPush = 0.8f;
        /// <summary>Lean of the free wall run, degrees.</summary>
        public float freeWallRunLeanDegrees = 18f;
        /// <summary>Seconds a web wall run survives without contact.</summary>
        public float webRunGraceTime = 0.25f;
        /// <summary>How far the flight facing turns toward the path, 0..1.</summary>
        public float flightFacingFollowsPath = 0.35f;
        /// <summary>Whether the first-person neck limits how far the head turns from the body.</summary>
        public bool firstPersonNeckLimit = true;
        /// <summary>How far the head turns before the body follows, degrees.</summary>
        public float neckYawLimitDegrees = 60f;
        /// <summary>How fast the body takes up the rest, per second.</summary>
        public float neckFollowRate = 8f;
        /// <summary>Seconds between flow beats before a chain ends.</summary>
        public float flowWindow = 2.5f;
        /// <summary>Speed bonus of each flow beat.</summary>
        public float flowSpeedPerBeat = 0.05f;
        /// <summary>Beats past which the flow bonus stops growing.</summary>
        public int flowSpeedBeats = 3;
        /// <summary>Logs the free-run moves to the console.</summary>
        public bool logFreeRun;

        public float webWallWalkSpeed = 3f;
        public float webWallWalkZone = 0.5f;
        public float webWallRunSpeed = 10f;
        public float webWallRunResponse = 10f;
        public float webWallRunRelease = 12f;
        public float webWallGravity = 0.15f;
        public float webWallGravityFast = 0.45f;
        public float webWallStickySpeed = 2f;
        public float webWallImpactKeep = 0.5f;
        public float webWallCarve = 6f;
        public float webWallCarveBleed = 0.2f;
        public float webWallSlideSpeed = 12f;
        public float webWallRunSteer = 0.8f;
        public float webWallJumpDistance = 1f;
        /// <summary>Sideways sway from the body's acceleration on a web wall.</summary>
        public float webWallInertia = 1f;
        /// <summary>Speed to hold a boosted wall run, times the sticky speed.</summary>
        public float speedWallHoldSpeed = 1.2f;
        public float speedWallImpactKeep = 0.8f;
        public float speedWallGravityFast = 0.3f;
        public float speedWallCarveBleed = 0.1f;

        // Fixed amounts the steps share.
        const float AHoldMax = 0.2f;                 // longest a jump waits for a vault to take it, s
        const float CourseArcCarry = 0.72f;          // wall contact probe radius, times the capsule radius
        const float CourseCoyote = 0.2f;             // course coyote time, s
        const float CourseExtraReach = 0.35f;        // m
        const float CourseJumpBuffer = 0.25f;        // course jump buffer, s
        const float FlightAimSnap = 6f;              // per second
        const float FlightLeavesGround = 4f;
        const float LieHipsOverSeat = 0.1f;          // m over the cushion
        const float LieRollDeg = 22f;                // lying rolled onto one side, degrees
        const float MarkClimbTop = 90f;              // the slope read when the probe finds nothing, degrees
        const float OnFootBreakSpeed = 9f;           // m/s
        const float SmashSpeed = 14f;                // m/s
        const float ArcCoM = 0.85f;                  // hip height the poses pivot about, m
        const float FirstPersonShoulderLock = 75f;   // degrees
        const bool WallRunGroundLike = false;        // wall runs fall down the wall, not toward it

        // ------------------------------------------------------------ components

        /// <summary>The player's input.</summary>
        public SwingInput input;
        /// <summary>The camera that decides which way the stick points.</summary>
        public Camera movementCamera;
        /// <summary>What counts as world for his probes; by default all but Ignore Raycast.</summary>
        public LayerMask environmentMask = ~(1 << 2);
        /// <summary>The body that turns with his facing.</summary>
        public Transform facingRoot;
        /// <summary>His web hands.</summary>
        public SwingWebSystem webs;
        /// <summary>His air poses.</summary>
        public SwingAirTricks tricks;

        private Rigidbody _rb;
        private CapsuleCollider _capsule;
        private SwingCombat _combat;
        private SwingCameraRig _cameraRig;
        private SwingGunner _gunner;
        private SwingGunner _gunnerForNeck;
        private WallSlide _slide;
        private readonly RaycastHit[] _wallGuardHits = new RaycastHit[16];
        private readonly Collider[] _penetrationHits = new Collider[16];

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            _capsule = GetComponent<CapsuleCollider>();
            if (input == null) input = GetComponent<SwingInput>();
            if (webs == null) webs = GetComponent<SwingWebSystem>();
            if (tricks == null) tricks = GetComponent<SwingAirTricks>();
        }

        // ------------------------------------------------------------ state

        public bool Grounded { get; private set; }
        public bool Climbing { get; private set; }
        public bool Vaulting { get; private set; }
        public bool Seated { get; private set; }
        public bool Lying { get; private set; }
        public bool Flying { get; private set; }
        public bool WallHopping { get; private set; }
        public bool WebWallRunning { get; private set; }
        /// <summary>True while he hangs still in the air.</summary>
        public bool Floating { get; private set; }
        /// <summary>True while flight is at its top speed.</summary>
        public bool Zooming { get; private set; }
        /// <summary>True while he is off the ground.</summary>
        public bool Aloft => !Grounded;
        /// <summary>The seat he sits on, or null.</summary>
        public SwingSeat SeatedOn { get; private set; }
        /// <summary>How far he drops from standing to sitting, m.</summary>
        public float SeatDropMetres { get; private set; }
        /// <summary>The zip line he holds, or null.</summary>
        public Transform HeldZip { get; private set; }

        /// <summary>Which way his body faces, degrees about up.</summary>
        public float FacingYaw => _facingYaw;
        /// <summary>The body's velocity, zero without a body.</summary>
        public Vector3 Velocity => _rb != null ? _rb.linearVelocity : Vector3.zero;
        /// <summary>The change of velocity over the last step, m/s².</summary>
        public Vector3 Acceleration { get; private set; }
        /// <summary>How far the stick is pushed, 0..1.</summary>
        public float InputMagnitude { get; private set; }
        /// <summary>The camera-relative direction the stick asks for, flat and unit (or zero).</summary>
        public Vector3 WishDirection { get; private set; }

        public float BoostBlend => _boostBlend;
        public float DriftBlend { get; private set; }
        public bool DriftEngaged => _driftCapable && Grounded;
        public float FlashStopBlend { get; private set; }
        /// <summary>Boost multiplier on the wall speeds; 1 is no boost.</summary>
        public float SpeedBoost { get; private set; } = 1f;
        /// <summary>Whether a speed surface moves him rather than the stick.</summary>
        public bool SpeedSurfaceOwnsVelocity { get; private set; }
        /// <summary>Whether a wall run moves him rather than the stick.</summary>
        public bool WallRunOwnsVelocity { get; private set; }
        /// <summary>True while he stands at the top of a perch pole.</summary>
        public bool AntennaPerch { get; private set; }
        /// <summary>The top of the perch pole he stands on, in source units.</summary>
        public Vector3 PerchCenterSource { get; private set; }
        /// <summary>The stick's push toward the wall while climbing.</summary>
        public Vector3 ClimbIntent { get; private set; }
        /// <summary>The normal of the wall he climbs.</summary>
        public Vector3 ClimbNormal { get; private set; }
        /// <summary>The normal of the wall his web wall run holds.</summary>
        public Vector3 WebRunNormal { get; private set; }
        /// <summary>His speed in the plane of the wall he runs on.</summary>
        public float WebRunPlaneSpeed => _rb != null ? Vector3.ProjectOnPlane(_rb.linearVelocity, WebRunNormal).magnitude : 0f;
        /// <summary>Seconds left of a slam's web lines.</summary>
        public float SlamTimer { get; private set; }
        /// <summary>Where the slam's left web line ends.</summary>
        public Vector3 SlamLeft { get; private set; }
        /// <summary>Where the slam's right web line ends.</summary>
        public Vector3 SlamRight { get; private set; }
        /// <summary>The last free-run move, for the wheel readout.</summary>
        public string LastFreeRunTrace { get; private set; } = "";
        public float LastFreeRunTraceAt { get; private set; }
        /// <summary>The last move that made a flow beat.</summary>
        public string FlowLast { get; private set; } = "";

        float ActiveWalkSpeed => walkSpeed;
        float ActiveRunSpeed => runSpeed;
        float ActiveAirAcceleration => airAcceleration;
        /// <summary>A cap on speed, times the walk speed; zero or below leaves speed uncapped.</summary>
        float StanceCap => 0f;

        private bool _accelerationPrimed;
        private Vector3 _previousStepVelocity;
        private bool _groundStateInitialized;
        private bool _wasGrounded;
        private bool _safeHad;
        private Vector3 _safePos;
        private float _wallGuardSaidAt = -10f;
        private float _indoorCheckT;
        private float _indoorK;
        private bool _indoorNow;
        private bool _antennaDescending;

        private float _jumpBuffer;
        private float _coyote;
        private bool _aCommitted;
        private float _aHold;
        private float _fallSpeed;
        private float _descentNow;
        private float _descentPrev;
        private float _landGrip;
        private float _landingTimer;
        private float _takeoffTimer;
        private float _comboWindow;
        private float _wallComboWindow;
        private Vector3 _comboLaunch;
        private float _throttle;
        private float _boostBlend;
        private bool _driftCapable;
        private bool _driftTurning;
        private float _energized;
        private float _energizedSurge;
        private bool _flipAir;
        private float _aimedFlightUntil;
        private bool _freeRunHeldPrev;
        private bool _freeRunAblePrev;
        private float _freeRunLogAt;
        private int _flowCount;
        private float _flowAt = -1f;
        private float _ticTacAt = -1f;

        private float _facingYaw;
        private Quaternion _tiltCarry = Quaternion.identity;
        private Vector3 _pivotCarry;
        private float _tiltCarryBlend;
        private float _tiltCarryTime = 0.22f;
        private float _flightPoseBlend;
        private float _flightYawDeg;

        private Vector3 _seatPos;
        private float _seatYaw;
        private float _seatTime;
        private float _seatPushTime;
        private Vector3 _seatStep;
        private float _seatRise;
        private Quaternion _lieRot = Quaternion.identity;
        private Vector3 _lieOffset;
        private Vector3 _lieStandPos;
        private float _lieStandYaw;

        private bool _vaultWindow;
        private float _vaultT;
        private float _vaultDuration;
        private float _vaultHump;
        private Vector3 _vaultStart;
        private Vector3 _vaultLand;
        private Vector3 _vaultCarryVel;
        private Vector3 _vaultOutward;
        private VaultStyle _vaultStyle;
        private ArcKind _arcKind;
        private bool _arcJumpQueued;
        private Vector3 _arcDir;
        private float _arcFaceX;
        private float _arcTotal;
        private float _arcSpeed;
        private float _arcEntrySpeed;
        private float _arcHand;
        private Vector3 _arcHandL;
        private Vector3 _arcHandR;
        private float _arcHandSide;
        private float _arcStepLead = 1f;
        private Vector3 _arcFootLead;
        private Vector3 _arcFootTrail;
        private float _arcPitch;
        private float _arcRoll;
        private float _arcBell;
        private float _arcReach;
        private string _arcPhase = "";
        private string _arcObstacle = "";
        private float _arcObstacleH;

        private float _rollT;
        private Vector3 _rollDir = Vector3.forward;

        private Vector3 _barHang;
        private Vector3 _barRight = Vector3.right;
        private Vector3 _barSwingDir = Vector3.forward;
        private float _barTheta;
        private float _barTime;

        private Vector3 _fwrNormal;
        private Vector3 _fwrAlong = Vector3.forward;
        private float _fwrAlongNow;
        private float _fwrSide;
        private float _fwrTime;

        private bool _climbBoxSet;
        private Vector3 _climbMove;
        private float _climbGrace;
        private float _wallGather;
        private float _wallGatherTotal;
        private float _wallDetachLock;
        private float _wallRunAmt;
        private float _wallRunSide;
        private float _wallRunUpAmt;
        private float _wallSlideAmt;
        private float _webRunAngle;
        private float _webRunBank;
        private float _webRunGrace;
        private float _stickyK;

        // ------------------------------------------------------------ short steps

        /// <summary>Turns him to face a yaw, in degrees, at once.</summary>
        public void FaceYaw(float yaw)
        {
            _facingYaw = yaw;
            _tiltCarryBlend = 0f;
            if (facingRoot) facingRoot.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        /// <summary>Drops a buffered jump, so a press that did something else does not also jump.</summary>
        public void ClearJumpBuffer()
        {
            _jumpBuffer = 0f;
            _aCommitted = false;
            _aHold = 0f;
        }

        /// <summary>Lets an impulse lift him: he is off the ground from this step.</summary>
        public void LeaveGroundForImpulse()
        {
            Grounded = false;
            _coyote = 0f;
            _takeoffTimer = 0.15f;
        }

        /// <summary>Ends a chain of wall moves.</summary>
        private void ResetWallChain()
        {
            WallHopping = false;
            TicTacChain = 0;
            _wallComboWindow = 0f;
        }

        /// <summary>Ends every move in progress, so he is back on his feet or falling.</summary>
        public void ResetTraversalState()
        {
            Climbing = false;
            _climbBoxSet = false;
            _climbMove = Vector3.zero;
            ClimbIntent = Vector3.zero;
            Vaulting = false;
            _vaultWindow = false;
            _arcJumpQueued = false;
            Rolling = false;
            BarHanging = false;
            HeldZip = null;
            FreeWallRunning = false;
            WebWallRunning = false;
            WallRunOwnsVelocity = false;
            SpeedSurfaceOwnsVelocity = false;
            Flying = false;
            Floating = false;
            Zooming = false;
            ClearJumpBuffer();
            ClearFall();
            ResetWallChain();
        }

        /// <summary>One step of falling: the vertical speed less gravity over the step.</summary>
        private static float FallStep(float vy, float g, float dt)
        {
            return vy - g * dt;
        }

        // ------------------------------------------------------------ moves

        /// <summary>Upward speed of a jump off the ground, m/s.</summary>
        public float jumpVelocity = 9f;
        /// <summary>Top speed of the climb up a wall, m/s.</summary>
        public float crawlSpeed = 4f;
        /// <summary>Cruising speed of flight, m/s; the free-run button doubles it.</summary>
        public float flySpeed = 20f;

        private Transform _roof;
        private Vector3 _roofAt;
        private Collider _vaultObstacle;
        private readonly System.Collections.Generic.List<Collider> _windowFrame = new System.Collections.Generic.List<Collider>();
        private readonly Collider[] _clearHits = new Collider[16];
        private Collider _hold;
        private Vector3 _zipAxis;
        private float _barOmega;
        private int _slamDive;          // 0 none, 1 a web slam, 2 an electric dive

        /// <summary>The chest of his capsule, where the wall probes start.</summary>
        private Vector3 Chest => _rb.position + Vector3.up * (_capsule.height * 0.52f);

        /// <summary>The flat way he travels, or the stick's way when he stands.</summary>
        private Vector3 TravelDirection()
        {
            Vector3 flat = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
            if (flat.sqrMagnitude > 0.25f) return flat.normalized;
            if (WishDirection.sqrMagnitude > 0.01f) return WishDirection;
            float yaw = _facingYaw * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
        }

        /// <summary>Whether his capsule, with its feet at p, would overlap nothing of the world.</summary>
        private bool ClearAt(Vector3 p)
        {
            float half = Mathf.Max(0f, _capsule.height * 0.5f - _capsule.radius);
            Vector3 c = p + _capsule.center;
            int n = Physics.OverlapCapsuleNonAlloc(c + Vector3.up * half, c - Vector3.up * (half - 0.05f),
                                                   _capsule.radius * 0.95f, _clearHits, environmentMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
                if (_clearHits[i] != _capsule && !_clearHits[i].transform.IsChildOf(transform)) return false;
            return true;
        }

        /// <summary>A steep face ahead of his chest along dir within reach, as a flat normal.</summary>
        private bool WallAhead(Vector3 dir, float reach, out RaycastHit hit, out Vector3 normal)
        {
            normal = Vector3.zero;
            if (!Physics.SphereCast(Chest, _capsule.radius * CourseArcCarry, dir, out hit, reach, environmentMask, QueryTriggerInteraction.Ignore))
                return false;
            if (Mathf.Abs(hit.normal.y) > 0.3f || hit.collider.transform.IsChildOf(transform)) return false;
            normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
            return normal.sqrMagnitude > 0.5f;
        }

        /// <summary>Lets the roof he stands on carry him: what moved under his feet since the last
        /// step moves him too.</summary>
        private void RideRoof()
        {
            if (_rb == null || _capsule == null || !Grounded || Seated || _rb.isKinematic) { _roof = null; return; }
            if (!Physics.Raycast(_rb.position + Vector3.up * 0.3f, Vector3.down, out RaycastHit h, 0.38f + groundProbeDistance,
                                 environmentMask, QueryTriggerInteraction.Ignore)) { _roof = null; return; }
            Transform t = h.collider.attachedRigidbody != null ? h.collider.attachedRigidbody.transform : h.collider.transform;
            if (t.IsChildOf(transform)) { _roof = null; return; }
            if (t == _roof)
            {
                Vector3 moved = t.position - _roofAt;
                // Moves of 8 m or more are a roof put somewhere else, not one that carries him.
                if (moved.sqrMagnitude > 1e-8f && moved.sqrMagnitude < 64f) _rb.position += moved;
            }
            _roof = t;
            _roofAt = t.position;
        }

        /// <summary>Ends the air moves while a vehicle or holder has him; keepGrounded leaves the
        /// ground state as it was.</summary>
        private void StandDownAir(bool keepGrounded)
        {
            bool grounded = Grounded;
            if (Vaulting && _rb != null) _rb.isKinematic = false;
            ResetTraversalState();
            ExitClimb();
            _windowFrame.Clear();
            _vaultObstacle = null;
            _slamDive = 0;
            SlamTimer = 0f;
            _hold = null;
            Grounded = keepGrounded && grounded;
        }

        /// <summary>Hangs him still in the air where he is.</summary>
        public void FloatHere()
        {
            if (_rb == null) return;
            ResetTraversalState();
            Flying = true;
            Floating = true;
            Grounded = false;
            _flightYawDeg = _facingYaw;
            if (!_rb.isKinematic) _rb.linearVelocity = Vector3.zero;
        }

        /// <summary>A sharp change of the stick at speed on the ground: turned past 120° from his
        /// travel he skids to a stop (the flash stop), turned 45–120° he drifts round.</summary>
        private void TickSkidDrift(float dt)
        {
            Vector3 hv = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
            float speed = hv.magnitude;
            bool onFoot = Grounded && !Seated && !Vaulting && !Climbing && !Rolling && !Flying;
            float angle = speed > 0.1f && WishDirection.sqrMagnitude > 0.01f ? Vector3.Angle(hv, WishDirection) : 0f;
            if (!onFoot || speed < 1f || InputMagnitude < 0.3f) _driftCapable = false;
            else if (!_driftCapable) {
                // Only a run starts one; once started it holds down to a jog.
                if (speed > walkSpeed * 2f && angle > 45f) { _driftCapable = true; _driftTurning = angle <= 120f; }
            }
            else if (angle < 25f) _driftCapable = false;
            else _driftTurning = angle <= 120f;
            float rate = Mathf.Min(1f, dt * 8f);
            DriftBlend += ((_driftCapable && _driftTurning ? 1f : 0f) - DriftBlend) * rate;
            FlashStopBlend += ((_driftCapable && !_driftTurning ? 1f : 0f) - FlashStopBlend) * rate;
        }

        /// <summary>The boost builds while he sprints flat out with the free-run button held on the
        /// ground and fades when he lets up; under super speed it also lifts his wall speeds.</summary>
        private void TickBoost(float dt)
        {
            float flat = new Vector2(_rb.linearVelocity.x, _rb.linearVelocity.z).magnitude;
            bool building = Grounded && FreeRunning && _throttle > 0.95f && flat > ActiveRunSpeed * 0.9f;
            if (building) _boostBlend = Mathf.MoveTowards(_boostBlend, 1f, dt);
            // In the air it holds; on the ground it drains when he lets up.
            else if (Grounded) _boostBlend = Mathf.MoveTowards(_boostBlend, 0f, dt * 2f);
            SpeedBoost = SwingAbilityWheel.SuperSpeedActive ? Mathf.Lerp(1f, boostSpeedMultiplier, _boostBlend) : 1f;
        }

        /// <summary>Starts, holds and ends flight: with flight on the wheel a jump pressed in the air
        /// takes off; landing, a jump while he floats, or flight leaving the wheel ends it.</summary>
        private void TickFlight(float dt)
        {
            bool jump = input != null && input.JumpPressed;
            if (Flying)
            {
                // A hover the lock-on holds while he flies floats him where he is, as FloatHere
                // does for one entered from a jump.
                var hover = GetComponent<SwingLockOn>();
                if (hover != null && (hover.HoverBare || hover.HoverLocked)) Floating = true;
                if (Floating && jump)
                {
                    // A jump drops him out of the hover.
                    Flying = Floating = Zooming = false;
                    input.ConsumeJumpPressed();
                }
                else if (!Floating && (!SwingAbilityWheel.FlightEnabled || (Grounded && _rb.linearVelocity.y <= 0.01f)))
                    Flying = Zooming = false;
            }
            else if (SwingAbilityWheel.FlightEnabled && jump && !Grounded && _coyote <= 0f && !Seated && !Vaulting)
            {
                ResetTraversalState();
                Flying = true;
                _flightYawDeg = _facingYaw;
                input.ConsumeJumpPressed();
                FreeRunTrace("FLIGHT · took off", false);
            }
            _flightPoseBlend = Mathf.MoveTowards(_flightPoseBlend, Flying ? 1f : 0f, dt * FlightAimSnap);
        }

        /// <summary>Flight: the stick flies along the camera's look, a held jump climbs, the free-run
        /// button doubles the speed; floating holds him still until the stick moves him on.</summary>
        private void TickFlyMovement(float dt)
        {
            Vector2 move = input ? input.Move : Vector2.zero;
            if (Floating)
            {
                // With flight on the wheel a push of the stick flies him out of the hover.
                if (SwingAbilityWheel.FlightEnabled && move.sqrMagnitude > 0.09f) Floating = false;
                else { if (!_rb.isKinematic) _rb.linearVelocity = Vector3.zero; Zooming = false; return; }
            }
            Vector3 look = movementCamera ? movementCamera.transform.forward : Quaternion.Euler(0f, _facingYaw, 0f) * Vector3.forward;
            Vector3 flatLook = Vector3.ProjectOnPlane(look, Vector3.up);
            Vector3 right = flatLook.sqrMagnitude > 1e-4f ? Vector3.Cross(Vector3.up, flatLook.normalized) : Vector3.right;
            Vector3 wish = Vector3.ClampMagnitude(look * move.y + right * move.x, 1f);
            if (input != null && input.JumpHeld) wish += Vector3.up * 0.6f;
            float top = flySpeed * (input != null && input.FreeRunHeld ? 2f : 1f);
            Vector3 v = Vector3.Lerp(_rb.linearVelocity, wish * top, 1f - Mathf.Exp(-FlightAimSnap * dt * 0.5f));
            if (!_rb.isKinematic) _rb.linearVelocity = v;
            Zooming = v.magnitude > flySpeed * 1.5f;
            Vector3 flatWish = new Vector3(wish.x, 0f, wish.z);
            if (flatWish.sqrMagnitude > 0.01f) _flightYawDeg = Mathf.Atan2(flatWish.x, flatWish.z) * Mathf.Rad2Deg;
            Grounded = false;
        }

        /// <summary>Keeps him flying over the sea rather than into it.</summary>
        private void KeepOffWater()
        {
            Vector3 p = _rb.position;
            if (SwingOcean.IsLand(p.x * SourceUnitsPerMetre, p.z * SourceUnitsPerMetre)) return;
            float sea = SwingOcean.RestY + SwingOcean.HeightAt(p.x, p.z) + 0.5f;
            if (p.y >= sea) return;
            p.y = sea;
            _rb.position = p;
            Vector3 v = _rb.linearVelocity;
            if (v.y < 0f && !_rb.isKinematic) { v.y = 0f; _rb.linearVelocity = v; }
        }

        /// <summary>The detach button lets go of the wall he holds, kicked out from it.</summary>
        private void UpdateWallDetachHold(float dt)
        {
            if (input == null || !input.DetachPressed) return;
            Vector3 n;
            if (Climbing || WallHopping) n = ClimbNormal;
            else if (WebWallRunning) n = WebRunNormal;
            else if (FreeWallRunning) n = _fwrNormal;
            else return;
            ExitClimb();
            ExitWebWallRun();
            FreeWallRunning = false;
            ResetWallChain();
            _rb.linearVelocity = n * (climbJump * wallHoldDetachPush) + Vector3.up * Mathf.Min(0f, _rb.linearVelocity.y);
            _wallDetachLock = 0.5f;
            FreeRunTrace("LET GO of the wall", false);
        }

        /// <summary>Only one wall move holds him at a time: the free wall run outranks the web wall
        /// run, which outranks the climb, as FixedUpdate tries them.</summary>
        private void SuppressRivalWallSystems()
        {
            if (FreeWallRunning)
            {
                if (Climbing) ExitClimb();
                if (WebWallRunning) ExitWebWallRun();
            }
            else if (WebWallRunning && Climbing) ExitClimb();
            if ((FreeWallRunning || WebWallRunning || Climbing) && WallHopping) WallHopping = false;
        }

        /// <summary>Carries him along the arc of a vault, mantle, ledge or window climb.</summary>
        private void TickVault(float dt)
        {
            // The arc moves him itself; the body's physics waits until it lands.
            if (!_rb.isKinematic) { _rb.linearVelocity = Vector3.zero; _rb.isKinematic = true; }
            _vaultT += dt;
            float t = Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration));
            Vector3 flat = Vector3.Lerp(_vaultStart, _vaultLand, t);
            Vector3 p;
            if (_vaultWindow || _arcKind == ArcKind.Vault)
            {
                // Straight over with a hump: a parabola peaking mid-arc.
                float hump = _vaultWindow ? 0.35f : _vaultHump;
                p = flat + Vector3.up * (hump * 4f * t * (1f - t));
                if (!_vaultWindow)
                {
                    _arcPhase = t < 0.3f ? "plant" : t < 0.75f ? "over" : "land";
                    _arcHand = S01(t / 0.2f) * (1f - S01((t - 0.6f) / 0.25f));
                    _arcBell = Mathf.Sin(t * Mathf.PI);
                    _arcPitch = _arcBell * (_vaultStyle == VaultStyle.HandOver ? 24f : 12f);
                    _arcRoll = _vaultStyle == VaultStyle.HandOver ? _arcHandSide * _arcBell * 25f : 0f;
                    _arcReach = S01((t - 0.7f) / 0.3f);
                }
            }
            else
            {
                // Mantle and ledge: up the face first, then forward over the top.
                float up = S01(t / 0.65f), over = S01((t - 0.35f) / 0.65f);
                p = new Vector3(Mathf.Lerp(_vaultStart.x, _vaultLand.x, over),
                                Mathf.Lerp(_vaultStart.y, _vaultLand.y, up),
                                Mathf.Lerp(_vaultStart.z, _vaultLand.z, over));
                _arcPhase = t < 0.65f ? "pull" : "step";
            }
            _rb.position = p;
            transform.position = p;
            if (t < 1f) return;

            // Landed: physics comes back with the carried speed.
            Vaulting = false;
            _vaultWindow = false;
            _windowFrame.Clear();
            _vaultObstacle = null;
            _arcPhase = "";
            _rb.isKinematic = false;
            _rb.linearVelocity = _vaultCarryVel;
            Grounded = true;
            _coyote = coyoteTime;
            _comboWindow = 0.45f;
            ForgetSafePosition();
            if (_arcJumpQueued)
            {
                _arcJumpQueued = false;
                Vector3 v = _vaultCarryVel;
                PerformJump(ref v, new Vector3(v.x, 0f, v.z));
                _rb.linearVelocity = v;
            }
        }

        /// <summary>The landing roll: he tumbles along his travel, keeping his speed, for the roll's time.</summary>
        private void TickRoll(float dt)
        {
            _rollT += dt;
            Vector3 v = _rb.linearVelocity;
            float speed = Mathf.Max(new Vector2(v.x, v.z).magnitude, ActiveRunSpeed * 0.6f);
            Vector3 hv = _rollDir * Mathf.MoveTowards(speed, ActiveRunSpeed * 0.6f, dt * groundFriction * 0.3f);
            v.x = hv.x; v.z = hv.z;
            if (!Grounded) v.y = FallStep(v.y, gravity * fallMultiplier, dt);
            if (_rollT >= RollTime || (_jumpBuffer > 0f && _rollT > RollTime * 0.5f))
            {
                Rolling = false;
                if (_jumpBuffer > 0f && Grounded) PerformJump(ref v, hv);
            }
            _rb.linearVelocity = v;
        }

        /// <summary>Hanging from a bar or rope (a pendulum about his grip) or riding a zip line down
        /// its slope; a jump lets go with the swing's speed.</summary>
        private void TickHang(float dt)
        {
            _barTime += dt;
            bool letGo = _jumpBuffer > 0f || (input != null && input.DetachPressed) || _hold == null || !_hold.enabled;
            if (HeldZip != null)
            {
                // Down the line under gravity, less a little drag.
                Vector3 down = _zipAxis.y <= 0f ? _zipAxis : -_zipAxis;
                float along = Vector3.Dot(_rb.linearVelocity, down);
                along = Mathf.Max(0f, along + gravity * -down.y * dt - along * 0.1f * dt);
                Vector3 next = _barHang + down * along * dt;
                Bounds b = _hold != null ? _hold.bounds : default;
                if (_hold == null || !b.Contains(next + down * 0.3f)) letGo = true;
                _barHang = next;
                _rb.position = _barHang - Vector3.up * (_capsule.height + 0.15f);
                _rb.linearVelocity = down * along;
                if (letGo) LetGoOfHold(down * along);
                return;
            }
            // The pendulum: theta'' = -(g / L) sin theta, the stick pumping it.
            float L = BarSwingLength;
            float pump = input != null ? Vector3.Dot(WishDirection, _barSwingDir) * 2f : 0f;
            _barOmega += (-(gravity / L) * Mathf.Sin(_barTheta) + pump * Mathf.Cos(_barTheta) / L) * dt;
            _barOmega *= Mathf.Exp(-0.3f * dt);
            _barTheta = Mathf.Clamp(_barTheta + _barOmega * dt, -1.45f, 1.45f);
            Vector3 hip = _barHang + (-Vector3.up * Mathf.Cos(_barTheta) + _barSwingDir * Mathf.Sin(_barTheta)) * L;
            Vector3 feet = hip - Vector3.up * (_capsule.height * 0.5f);
            Vector3 vel = (Vector3.up * Mathf.Sin(_barTheta) + _barSwingDir * Mathf.Cos(_barTheta)) * (_barOmega * L);
            _rb.position = feet;
            _rb.linearVelocity = vel;
            Grounded = false;
            if (letGo) LetGoOfHold(vel + (_jumpBuffer > 0f ? Vector3.up * climbJump * 0.5f : Vector3.zero));
        }

        private void LetGoOfHold(Vector3 v)
        {
            BarHanging = false;
            HeldZip = null;
            _hold = null;
            _jumpBuffer = 0f;
            _wallDetachLock = 0.3f;
            _rb.linearVelocity = v;
            FreeRunTrace("LET GO · " + v.magnitude.ToString("0.0") + " m/s", false);
        }

        /// <summary>Running along a wall beside him with the free-run button held: the wall holds
        /// him up for a while, a jump kicks off it, and he drops when the wall or the button goes.</summary>
        private void TickFreeWallRun(float dt)
        {
            _fwrTime += dt;
            bool contact = Physics.Raycast(Chest, -_fwrNormal, out RaycastHit h, FreeWallRunStandoff + 0.5f,
                                           environmentMask, QueryTriggerInteraction.Ignore)
                           && Mathf.Abs(h.normal.y) < 0.3f;
            if (contact) _fwrNormal = new Vector3(h.normal.x, 0f, h.normal.z).normalized;
            Vector3 v = _rb.linearVelocity;
            if (_jumpBuffer > 0f && contact)
            {
                // Kicked off the wall, keeping the run.
                v = _fwrAlong * _fwrAlongNow + _fwrNormal * (climbJump * wallHoldDetachPush) + Vector3.up * climbJump;
                EndFreeWallRun();
                _rb.linearVelocity = v;
                _jumpBuffer = 0f;
                _wallDetachLock = 0.3f;
                _wallComboWindow = 0.6f;
                FlowBeat("wall jump");
                FreeRunTrace("WALL JUMP off the run", false);
                return;
            }
            if (!contact || !FreeRunning || Grounded || _fwrTime > 1.6f)
            {
                EndFreeWallRun();
                return;
            }
            _fwrAlong = Vector3.ProjectOnPlane(_fwrAlong, _fwrNormal).normalized;
            _fwrAlongNow = Mathf.MoveTowards(_fwrAlongNow, ActiveRunSpeed, dt * 4f);
            // The lift of the entry bleeds away at a third of gravity, then he slides down.
            float vy = Mathf.Max(v.y - gravity * 0.35f * dt, -3f);
            _rb.position = new Vector3(h.point.x, _rb.position.y, h.point.z) + _fwrNormal * FreeWallRunStandoff;
            _rb.linearVelocity = _fwrAlong * _fwrAlongNow + Vector3.up * vy;
            Grounded = false;
        }

        private void EndFreeWallRun()
        {
            FreeWallRunning = false;
            _fwrTime = 0f;
        }

        /// <summary>A hop up the wall from the climb: he rises along it and takes hold again at the
        /// top of the hop, or tops out when the wall ends.</summary>
        private void TickWallHop(float dt)
        {
            if (TryMantleRoofFrom(ClimbNormal)) { ResetWallChain(); return; }
            Vector3 v = _rb.linearVelocity;
            v.y = FallStep(v.y, gravity, dt);
            Vector3 along = Vector3.Cross(Vector3.up, ClimbNormal) * Vector3.Dot(v, Vector3.Cross(Vector3.up, ClimbNormal));
            v = new Vector3(along.x, v.y, along.z) - ClimbNormal * 0.5f;
            _rb.linearVelocity = v;
            if (v.y > 0f) return;
            WallHopping = false;
            if (WallAhead(-ClimbNormal, wallProbeDistance, out _, out Vector3 n))
            {
                Climbing = true;
                ClimbNormal = n;
                _climbGrace = 0.2f;
                _rb.linearVelocity = Vector3.zero;
            }
        }

        /// <summary>On a wall: the stick crawls him up, down and along it, he tops out over its lip, a
        /// jump hops up it (or kicks off with the stick pulled back), and he drops when it ends.</summary>
        private void TickClimb(float dt)
        {
            Vector2 move = input ? input.Move : Vector2.zero;
            ClimbIntent = -ClimbNormal * Mathf.Clamp01(move.magnitude);
            // He tops out once his head is over the lip.
            if (!FaceAt(_rb.position + Vector3.up * (_capsule.height + 0.1f), ClimbNormal, wallProbeDistance + _capsule.radius)
                && TryMantleRoofFrom(ClimbNormal)) { FlowBeat("mantle"); FreeRunTrace("TOPPED OUT", false); return; }
            if (WallAhead(-ClimbNormal, wallProbeDistance, out RaycastHit h, out Vector3 n))
            {
                ClimbNormal = n;
                _climbGrace = 0.2f;
                // He keeps a hand's breadth off the face.
                Vector3 at = new Vector3(h.point.x, _rb.position.y, h.point.z) + ClimbNormal * (_capsule.radius + 0.05f);
                _rb.position = Vector3.Lerp(_rb.position, at, Mathf.Min(1f, dt * 10f));
            }
            else
            {
                _climbGrace -= dt;
                if (_climbGrace <= 0f) { ExitClimb(); return; }
            }
            Vector3 side = Vector3.Cross(Vector3.up, ClimbNormal);
            if (_jumpBuffer > 0f)
            {
                _jumpBuffer = 0f;
                if (move.y < -0.3f)
                {
                    ExitClimb();
                    _rb.linearVelocity = ClimbNormal * (climbJump * wallHoldDetachPush) + Vector3.up * climbJump * 0.6f;
                    _wallDetachLock = 0.4f;
                    FlowBeat("wall jump");
                    return;
                }
                Climbing = false;
                WallHopping = true;
                _wallComboWindow = 0.6f;
                _rb.linearVelocity = Vector3.up * climbJump - side * (move.x * 2f);
                FlowBeat("hop");
                return;
            }
            // Pulled down onto the ground beneath, he steps off the wall.
            if (move.y < -0.3f && Physics.Raycast(_rb.position + Vector3.up * 0.1f, Vector3.down, 0.25f, environmentMask, QueryTriggerInteraction.Ignore))
            {
                ExitClimb();
                return;
            }
            _climbMove = Vector3.Lerp(_climbMove, (Vector3.up * move.y - side * move.x) * crawlSpeed, Mathf.Min(1f, dt * 12f));
            _rb.linearVelocity = _climbMove - ClimbNormal * 0.5f;
            Grounded = false;
        }

        /// <summary>Banks him with a wall run beside him: toward the wall's side, easing in and out.</summary>
        private void TickAutoWallRun(float dt)
        {
            float target = 0f;
            if (FreeWallRunning) { target = 1f; _wallRunSide = _fwrSide; }
            else if (WebWallRunning)
            {
                target = 1f;
                _wallRunSide = Mathf.Sign(Vector3.Dot(_rb.linearVelocity, Vector3.Cross(Vector3.up, WebRunNormal)));
            }
            _wallRunAmt = Mathf.MoveTowards(_wallRunAmt, target, dt * 4f);
        }

        /// <summary>The web slam: in the air with webs on, a kick press while falling throws two lines
        /// to the ground either side and yanks him down; the lines show for a moment.</summary>
        private void TickAirWebSlam(float dt)
        {
            SlamTimer = Mathf.Max(0f, SlamTimer - dt);
            if (Grounded || Flying || _slamDive != 0 || input == null || !input.KickPressed || !SwingAbilityWheel.WebsEnabled) return;
            if (_rb.linearVelocity.y > 0f || (webs != null && webs.HasAttachedWeb)) return;
            Vector3 side = Quaternion.Euler(0f, _facingYaw, 0f) * Vector3.right;
            if (!Physics.Raycast(_rb.position, (Vector3.down + side).normalized, out RaycastHit r, 40f, environmentMask, QueryTriggerInteraction.Ignore)) return;
            if (!Physics.Raycast(_rb.position, (Vector3.down - side).normalized, out RaycastHit l, 40f, environmentMask, QueryTriggerInteraction.Ignore)) return;
            SlamLeft = l.point;
            SlamRight = r.point;
            SlamTimer = 0.35f;
            _slamDive = 1;
            Vector3 v = _rb.linearVelocity;
            v.y = -SmashSpeed;
            _rb.linearVelocity = v;
            FreeRunTrace("WEB SLAM", false);
        }

        /// <summary>Flying flat out into the ground ends the flight with a slam.</summary>
        private void TickFlightSmash(float dt)
        {
            if (!Flying || Floating || _rb.linearVelocity.y > -SmashSpeed * 0.5f) return;
            if (!Physics.Raycast(_rb.position + Vector3.up * 0.2f, Vector3.down, Mathf.Max(0.5f, -_rb.linearVelocity.y * dt * 2f + 0.3f),
                                 environmentMask, QueryTriggerInteraction.Ignore)) return;
            Flying = Zooming = false;
            _slamDive = 3;
        }

        /// <summary>The electric dive: in the air with electric on the wheel, a kick press drives him
        /// straight down to slam the ground.</summary>
        private void TickElectricSlamDive(float dt)
        {
            if (Grounded || Flying || _slamDive != 0 || input == null || !input.KickPressed || !SwingAbilityWheel.ElectricEnabled) return;
            _slamDive = 2;
            _rb.linearVelocity = new Vector3(0f, -SmashSpeed * 2f, 0f);
            FreeRunTrace("ELECTRIC DIVE", false);
        }

        /// <summary>A slam or dive meeting the ground: the impact, with the electric dive's burst.</summary>
        private void TickGroundSlam(float dt)
        {
            if (_slamDive == 0 || !Grounded) return;
            if (_slamDive == 2) SwingSfx.Slam(_rb.position);
            Debug.Log("[SWING] slam · landed a " + (_slamDive == 1 ? "web slam" : _slamDive == 2 ? "electric dive" : "flight smash")
                      + " at " + _rb.position.ToString("F1"));
            _slamDive = 0;
        }

        /// <summary>A thin thing within his hands' reach: a bar (level), a rope (upright) or a zip line
        /// (sloped), as the collider and the axis it runs along.</summary>
        private bool FindHold(out Collider hold, out Vector3 axis, out Vector3 grip)
        {
            hold = null; axis = Vector3.zero; grip = Vector3.zero;
            if (Grounded || _wallDetachLock > 0f || _rb.linearVelocity.y > 4f) return false;
            Vector3 hands = _rb.position + Vector3.up * (_capsule.height + 0.15f);
            int n = Physics.OverlapSphereNonAlloc(hands, 0.45f, _clearHits, environmentMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider c = _clearHits[i];
                if (c == _capsule || c.transform.IsChildOf(transform)) continue;
                Vector3 s = c.bounds.size;
                // Thin across two of its sides and long along the third.
                float big = Mathf.Max(s.x, Mathf.Max(s.y, s.z));
                int thin = (s.x < 0.15f ? 1 : 0) + (s.y < 0.15f ? 1 : 0) + (s.z < 0.15f ? 1 : 0);
                if (big < 1f || (thin < 2 && !(c is CapsuleCollider))) continue;
                axis = c.transform.rotation * (c is CapsuleCollider cc ? (cc.direction == 0 ? Vector3.right : cc.direction == 1 ? Vector3.up : Vector3.forward)
                                               : (s.x >= big ? Vector3.right : s.y >= big ? Vector3.up : Vector3.forward));
                if (c is BoxCollider) axis = s.x >= big ? Vector3.right : s.y >= big ? Vector3.up : Vector3.forward;
                Vector3 centre = c.bounds.center;
                grip = centre + axis * Vector3.Dot(hands - centre, axis);
                hold = c;
                return true;
            }
            return false;
        }

        /// <summary>Catches a level bar over his head and swings from it.</summary>
        private bool TryEnterBarHang()
        {
            if (!FindHold(out Collider c, out Vector3 axis, out Vector3 grip) || Mathf.Abs(axis.y) > 0.17f) return false;
            BeginSwingHold(c, grip, axis.normalized);
            FlowBeat("bar swing");
            return true;
        }

        /// <summary>Catches an upright rope and swings on it from his grip.</summary>
        private bool TryEnterRope()
        {
            if (!FindHold(out Collider c, out Vector3 axis, out Vector3 grip) || Mathf.Abs(axis.y) < 0.98f) return false;
            Vector3 travel = TravelDirection();
            BeginSwingHold(c, grip, Vector3.Cross(Vector3.up, travel).normalized);
            FlowBeat("rope swing");
            return true;
        }

        private void BeginSwingHold(Collider c, Vector3 grip, Vector3 right)
        {
            ResetWallChain();
            _hold = c;
            BarHanging = true;
            _barHang = grip;
            _barRight = right;
            Vector3 swing = Vector3.Cross(right, Vector3.up).normalized;
            Vector3 v = _rb.linearVelocity;
            if (Vector3.Dot(v, swing) < 0f) swing = -swing;
            _barSwingDir = swing;
            _barTheta = 0f;
            _barOmega = Vector3.Dot(v, swing) / BarSwingLength;
            _barTime = 0f;
            _jumpBuffer = 0f;
        }

        /// <summary>Catches a sloped line over his head and rides it down.</summary>
        private bool TryEnterZip()
        {
            if (!FindHold(out Collider c, out Vector3 axis, out Vector3 grip)) return false;
            float slope = Mathf.Abs(axis.normalized.y);
            if (slope <= 0.17f || slope >= 0.98f) return false;
            ResetWallChain();
            _hold = c;
            HeldZip = c.transform;
            _zipAxis = axis.normalized;
            _barHang = grip;
            _barTime = 0f;
            _jumpBuffer = 0f;
            FlowBeat("zip line");
            return true;
        }

        /// <summary>Starts a free wall run: in the air with the free-run button held, moving along a
        /// wall close beside him.</summary>
        private bool TryEnterFreeWallRun()
        {
            if (Grounded || !FreeRunning || Climbing || WebWallRunning || Vaulting || _wallDetachLock > 0f) return false;
            Vector3 v = _rb.linearVelocity;
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            if (flat.magnitude < 3f) return false;
            Vector3 dir = flat.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            for (int s = -1; s <= 1; s += 2)
            {
                if (!Physics.Raycast(Chest, right * s, out RaycastHit h, _capsule.radius + 0.6f, environmentMask, QueryTriggerInteraction.Ignore)) continue;
                if (Mathf.Abs(h.normal.y) > 0.3f || h.collider.transform.IsChildOf(transform)) continue;
                Vector3 n = new Vector3(h.normal.x, 0f, h.normal.z).normalized;
                // Along the wall, not into it.
                if (Vector3.Dot(dir, -n) > 0.5f) continue;
                FreeWallRunning = true;
                _fwrNormal = n;
                _fwrAlong = Vector3.ProjectOnPlane(dir, n).normalized;
                _fwrSide = s;
                _fwrTime = 0f;
                _fwrAlongNow = Mathf.Max(Vector3.Dot(flat, _fwrAlong), ActiveRunSpeed * 0.8f);
                _rb.linearVelocity = new Vector3(v.x, Mathf.Max(v.y, 2f), v.z);
                ExitClimb();
                FlowBeat("wall run");
                FreeRunTrace("WALL RUN · " + (s > 0 ? "right" : "left") + " side", false);
                return true;
            }
            return false;
        }

        /// <summary>Over a low obstacle ahead that he can land beyond: run at it with a jump or the
        /// free-run button and he vaults it, keeping his speed.</summary>
        private bool TryEnterVault()
        {
            if (!Grounded && _coyote <= 0f) return false;
            if (!(FreeRunning || _jumpBuffer > 0f)) return false;
            Vector3 flat = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
            float speed = flat.magnitude;
            if (speed < 1.5f && InputMagnitude < 0.5f) return false;
            Vector3 dir = TravelDirection();
            Vector3 root = _rb.position;
            if (!ProbeObstacle(root, dir, 0.6f + speed * 0.12f, 0.2f, 1.4f, root.y + 1.6f, out RaycastHit hit, out float topY, out float depth))
                return false;
            float h = topY - root.y;
            if (h < 0.35f || h > 1.35f || depth > 1.2f) return false;
            // Lands past the far side on whatever ground is there.
            Vector3 face = new Vector3(hit.point.x, root.y, hit.point.z);
            Vector3 land = face + dir * (depth + _capsule.radius + 0.35f);
            if (Physics.Raycast(new Vector3(land.x, topY + 0.5f, land.z), Vector3.down, out RaycastHit g, topY - root.y + 2.5f,
                                environmentMask, QueryTriggerInteraction.Ignore)) land.y = g.point.y;
            if (land.y > topY - 0.2f || !ClearAt(land + Vector3.up * 0.05f)) return false;
            float carrySpeed = Mathf.Max(speed, 3f);
            float dist = Vector3.Distance(new Vector3(root.x, 0f, root.z), new Vector3(land.x, 0f, land.z));
            float duration = Mathf.Clamp(dist / carrySpeed, 0.35f, 0.8f);
            _vaultStyle = h < 0.8f ? VaultStyle.Hurdle : VaultStyle.HandOver;
            _arcHandSide = _arcHandSide >= 0f ? -1f : 1f;
            _arcTotal = dist;
            _arcSpeed = dist / duration;
            _arcEntrySpeed = speed;
            _arcObstacle = hit.collider.name;
            _arcObstacleH = h;
            VaultCombo = _comboWindow > 0f ? VaultCombo + 1 : 1;
            _vaultObstacle = hit.collider;
            BeginArc(ArcKind.Vault, root, land, dir * carrySpeed, topY + 0.15f - Mathf.Max(root.y, land.y), duration,
                     face, dir, topY, depth);
            FlowBeat(_vaultStyle == VaultStyle.Hurdle ? "hurdle" : "speed vault");
            FreeRunTrace("VAULT · " + _vaultStyle + " over '" + _arcObstacle + "' " + h.ToString("0.00") + " m", false);
            return true;
        }

        /// <summary>Onto a box too deep or too high to vault: with a jump or the free-run button he
        /// pulls himself up onto its top.</summary>
        private bool TryEnterMantle()
        {
            if (!Grounded && _coyote <= 0f) return false;
            if (!(FreeRunning || _jumpBuffer > 0f) || InputMagnitude < 0.3f) return false;
            Vector3 dir = TravelDirection();
            Vector3 root = _rb.position;
            if (!ProbeObstacle(root, dir, 0.9f, 0.2f, 2.0f, root.y + 2.4f, out RaycastHit hit, out float topY, out float depth))
                return false;
            float h = topY - root.y;
            if (h < 0.5f || h > 1.9f) return false;
            return BeginClimbArc(ArcKind.Mantle, hit, dir, topY, depth, 0.35f + 0.25f * h, "mantle");
        }

        /// <summary>The arc up onto a top: checks there is room for him there and starts it.</summary>
        private bool BeginClimbArc(ArcKind kind, RaycastHit hit, Vector3 dir, float topY, float depth, float duration, string move)
        {
            Vector3 root = _rb.position;
            Vector3 to = new Vector3(hit.point.x, topY + 0.02f, hit.point.z) + dir * Mathf.Min(Mathf.Max(depth, 0.3f), _capsule.radius + 0.25f);
            if (!ClearAt(to + Vector3.up * 0.05f)) return false;
            _arcObstacle = hit.collider.name;
            _arcObstacleH = topY - root.y;
            _arcEntrySpeed = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up).magnitude;
            _arcSpeed = 0f;
            _vaultObstacle = hit.collider;
            BeginArc(kind, root, to, dir * Mathf.Min(_arcEntrySpeed, 3f), 0f, duration, hit.point, dir, topY, depth);
            FlowBeat(move);
            FreeRunTrace((kind == ArcKind.Ledge ? "LEDGE · caught '" : "MANTLE · up onto '") + _arcObstacle + "' " + _arcObstacleH.ToString("0.00") + " m", false);
            return true;
        }

        /// <summary>The tic-tac: a jump in the air as he runs at a wall at a glancing angle kicks him off
        /// it, up and away along his run.</summary>
        private bool TryTicTac()
        {
            if (Grounded || _jumpBuffer <= 0f || !FreeRunning || _wallDetachLock > 0f) return false;
            Vector3 v = _rb.linearVelocity;
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            if (flat.magnitude < 2f) return false;
            Vector3 dir = flat.normalized;
            if (!WallAhead(dir, wallProbeDistance, out _, out Vector3 n)) return false;
            float into = Vector3.Dot(dir, -n);
            if (into < 0.2f || into > 0.9f) return false;
            Vector3 reflected = Vector3.Reflect(flat, n);
            _rb.linearVelocity = reflected + Vector3.up * climbJump;
            TicTacNormal = n;
            TicTacSide = Mathf.Sign(Vector3.Dot(Vector3.Cross(Vector3.up, dir), -n));
            TicTacChain = _wallComboWindow > 0f ? TicTacChain + 1 : 1;
            _ticTacAt = Time.time;
            _wallComboWindow = 0.6f;
            _jumpBuffer = 0f;
            _coyote = 0f;
            FlowBeat("tic-tac");
            FreeRunTrace("TIC-TAC ×" + TicTacChain, false);
            return true;
        }

        /// <summary>In the air beside a wall whose top is within his reach, he catches its ledge and
        /// pulls up onto it.</summary>
        private bool TryEnterLedgeCatch()
        {
            if (Grounded || _coyote > 0f || _wallDetachLock > 0f || InputMagnitude < 0.3f) return false;
            if (_rb.linearVelocity.y > 3f) return false;
            Vector3 dir = WishDirection.sqrMagnitude > 0.01f ? WishDirection : TravelDirection();
            Vector3 root = _rb.position;
            if (!ProbeObstacle(root, dir, 0.7f, 0.6f, 2.4f, root.y + 2.6f, out RaycastHit hit, out float topY, out float depth))
                return false;
            float h = topY - root.y;
            if (h < 0.6f || h > 2.3f) return false;
            return BeginClimbArc(ArcKind.Ledge, hit, dir, topY, depth, 0.45f + 0.2f * h, "ledge");
        }

        /// <summary>Free running flat out to an edge, he leaps off it on his own.</summary>
        private bool TryAutoLeap()
        {
            if (!Grounded || !FreeRunning || _jumpBuffer > 0f) return false;
            Vector3 v = _rb.linearVelocity;
            Vector3 flat = new Vector3(v.x, 0f, v.z);
            if (flat.magnitude < ActiveRunSpeed * 0.8f) return false;
            Vector3 ahead = _rb.position + flat.normalized * (_capsule.radius + 0.3f) + Vector3.up * 0.3f;
            if (Physics.Raycast(ahead, Vector3.down, 1.5f, environmentMask, QueryTriggerInteraction.Ignore)) return false;
            PerformJump(ref v, flat);
            v.x = flat.x; v.z = flat.z;
            _rb.linearVelocity = v;
            FlowBeat("leap");
            FreeRunTrace("LEAP off the edge at " + flat.magnitude.ToString("0.0") + " m/s", false);
            return true;
        }

        /// <summary>Pushing the stick into a wall too high to mantle takes hold of it: at once in the
        /// air, on the ground with a jump, the free-run button or a short push.</summary>
        private bool TryEnterClimb()
        {
            if (Seated || Vaulting || Climbing || _wallDetachLock > 0f || InputMagnitude < 0.5f) { _wallGather = 0f; return false; }
            if (!WallAhead(WishDirection, wallProbeDistance, out _, out Vector3 n) || Vector3.Dot(WishDirection, -n) < 0.7f)
            {
                _wallGather = 0f;
                return false;
            }
            // A wall, not a pole or a low box: the face is there at his knees, over his head and a
            // shoulder's width either side.
            Vector3 side = Vector3.Cross(Vector3.up, n) * 0.3f;
            float reach = wallProbeDistance + _capsule.radius;
            if (!FaceAt(_rb.position + Vector3.up * 0.3f, n, reach) || !FaceAt(_rb.position + Vector3.up * (_capsule.height + 0.3f), n, reach)
                || !FaceAt(Chest + side, n, reach) || !FaceAt(Chest - side, n, reach))
                return false;
            if (Grounded && _jumpBuffer <= 0f && !FreeRunning)
            {
                // On foot he gathers himself against the wall first.
                _wallGather += Time.fixedDeltaTime;
                _wallGatherTotal = 0.25f;
                if (_wallGather < _wallGatherTotal) return false;
            }
            _jumpBuffer = 0f;
            Climbing = true;
            Grounded = false;
            ClimbNormal = n;
            _climbGrace = 0.2f;
            _climbMove = Vector3.zero;
            _wallGather = 0f;
            _rb.linearVelocity = Vector3.zero;
            ResetWallChain();
            FreeRunTrace("CLIMB · took hold of the wall", false);
            return true;
        }

        /// <summary>Whether a ray from p into the wall of normal n meets its face within reach.</summary>
        private bool FaceAt(Vector3 p, Vector3 n, float reach)
        {
            return Physics.Raycast(p, -n, out RaycastHit h, reach, environmentMask, QueryTriggerInteraction.Ignore)
                   && Mathf.Abs(h.normal.y) < 0.3f && !h.collider.transform.IsChildOf(transform);
        }

        /// <summary>Starts a landing roll along the ground velocity.</summary>
        private void BeginRoll(Vector3 hv, float landingSpeed)
        {
            Rolling = true;
            _rollT = 0f;
            _rollDir = hv.sqrMagnitude > 0.01f ? hv.normalized : Quaternion.Euler(0f, _facingYaw, 0f) * Vector3.forward;
            _landingTimer = 0f;
            FlowBeat("roll");
            FreeRunTrace("ROLL · landed at " + landingSpeed.ToString("0.0") + " m/s down", false);
        }

        /// <summary>Whether a free runner lands into a move instead of a roll; fell names it.</summary>
        private bool FreeRunMoveAhead(Vector3 hv, float landingSpeed, out string fell)
        {
            fell = "";
            Vector3 dir = hv.normalized;
            Vector3 root = _rb.position;
            if (ProbeObstacle(root, dir, 0.8f + hv.magnitude * 0.25f, 0.2f, 1.4f, root.y + 1.6f, out _, out float topY, out _)
                && topY - root.y > 0.35f && topY - root.y < 1.35f)
            {
                fell = "into a vault";
                return true;
            }
            // A hard push on the stick from a drop he can run out of carries him on.
            if (InputMagnitude > 0.9f && landingSpeed < rollMinImpact * 1.6f)
            {
                fell = "run-out";
                return true;
            }
            return false;
        }

        /// <summary>Whether a held jump is kept for a move rather than jumped at once: a press with
        /// a vaultable obstacle just ahead waits, up to the hold's limit, for the vault to take it;
        /// the jump buffer doesn't run down while it waits.</summary>
        private bool HoldJumpForMove(Vector3 hv, float dt)
        {
            if (_aCommitted) return false;
            float speed = hv.magnitude;
            if (speed > 1.5f && _aHold < AHoldMax)
            {
                Vector3 root = _rb.position;
                if (ProbeObstacle(root, hv / speed, 0.6f + speed * 0.35f, 0.2f, 1.4f, root.y + 1.6f, out _, out float topY, out _)
                    && topY - root.y > 0.35f && topY - root.y < 1.9f)
                {
                    _aHold += dt;
                    _jumpBuffer += dt;
                    return true;
                }
            }
            _aCommitted = true;
            return false;
        }

        /// <summary>Jumps: sets the vertical speed in v from the ground velocity hv.</summary>
        private void PerformJump(ref Vector3 v, Vector3 hv)
        {
            v.y = Mathf.Max(v.y, 0f) + jumpVelocity;
            _jumpBuffer = 0f;
            _coyote = 0f;
            _aCommitted = false;
            _aHold = 0f;
            Grounded = false;
            _takeoffTimer = 0.15f;
            if (_comboWindow > 0f && hv.magnitude > ActiveRunSpeed * 0.6f) FlowBeat("hop");
        }

        /// <summary>Holds him back from running off an edge in the course mission.</summary>
        private Vector3 EdgeHold(Vector3 hv, float dt)
        {
            if (FreeRunning || hv.sqrMagnitude < 0.01f) return hv;
            Vector3 dir = hv.normalized;
            Vector3 ahead = _rb.position + dir * (_capsule.radius + 0.2f + hv.magnitude * dt) + Vector3.up * 0.3f;
            if (Physics.Raycast(ahead, Vector3.down, 1.5f, environmentMask, QueryTriggerInteraction.Ignore)) return hv;
            return hv - dir * Vector3.Dot(hv, dir);
        }

        /// <summary>Whether a collider is the obstacle he is vaulting over.</summary>
        private bool VaultIgnores(Collider c)
        {
            return c != null && (c == _vaultObstacle || _windowFrame.Contains(c));
        }

        /// <summary>Sets the frame of an open window aside while he climbs through it.</summary>
        private void IgnoreWindowFrame(Vector3 opening, Vector3 outward, float sillY)
        {
            _windowFrame.Clear();
            Vector3 mid = new Vector3(opening.x, sillY + 0.9f, opening.z);
            int n = Physics.OverlapCapsuleNonAlloc(mid - outward, mid + outward, 0.9f, _clearHits, environmentMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
                if (_clearHits[i] != _capsule && !_clearHits[i].transform.IsChildOf(transform)) _windowFrame.Add(_clearHits[i]);
        }
    }
}
