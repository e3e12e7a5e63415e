using UnityEngine;

namespace Swing.UnityPort
{
    /// The rest of the motor: its tunables, its state and the steps that FixedUpdate runs.
    /// Tunables that a settings row binds by name (SwingSettingsMenu.6.cs, "speed" and "web")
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
        const float AHoldMax = 0.2f;                 // grip held after a landing with the stick idle, s
        const float BarSweetAngle = 0.1f;            // extra reach of the smash cast, m
        const float CourseArcCarry = 0.72f;          // wall contact probe radius, times the capsule radius
        const float CourseCoyote = 0.2f;             // course coyote time; also the idle-stick share and pose ease-in, s
        const float CourseExtraReach = 0.35f;        // m
        const float CourseJumpBuffer = 0.25f;        // course jump buffer, s
        const float FlightAimSnap = 6f;              // per second
        const float FlightLeavesGround = 4f;
        const float LieHipsOverSeat = 0.1f;          // m over the cushion; also the least stick that starts a wall run
        const float LieRollDeg = 22f;                // lying rolled onto one side, degrees
        const float MarkClimbTop = 90f;              // the slope read when the probe finds nothing, degrees
        const float OnFootBreakSpeed = 9f;           // m/s
        const float PendulumMinOmega = 0.35f;
        const float RopeReach = 1.1f;                // ground drive, times the asked-for speed
        const float SmashSpeed = 14f;                // m/s
        const float ArcCoM = 0.85f;                  // hip height the poses pivot about, m
        const float BarSwingQuicken = 2f;            // height of the roof probe over him, m
        const float TapTime = 0.25f;                 // how far past the wall face the roof probe starts, m
        const float BoostMax = 6f;                   // least rate of the neck follow, per second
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

        // ------------------------------------------------------------ moves (the hero issue)

        /// <summary>Lets the roof he stands on carry him.</summary>
        private void RideRoof() { throw new System.NotImplementedException("gap"); }
        /// <summary>Ends the air moves while a vehicle or holder has him; keepGrounded leaves the
        /// ground state as it was.</summary>
        private void StandDownAir(bool keepGrounded) { throw new System.NotImplementedException("gap"); }
        /// <summary>Hangs him still in the air where he is.</summary>
        public void FloatHere() { throw new System.NotImplementedException("gap"); }
        private void TickSkidDrift(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickBoost(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickFlight(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickFlyMovement(float dt) { throw new System.NotImplementedException("gap"); }
        private void KeepOffWater() { throw new System.NotImplementedException("gap"); }
        private void UpdateWallDetachHold(float dt) { throw new System.NotImplementedException("gap"); }
        private void SuppressRivalWallSystems() { throw new System.NotImplementedException("gap"); }
        private void TickVault(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickRoll(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickHang(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickFreeWallRun(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickWallHop(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickClimb(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickAutoWallRun(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickAirWebSlam(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickFlightSmash(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickElectricSlamDive(float dt) { throw new System.NotImplementedException("gap"); }
        private void TickGroundSlam(float dt) { throw new System.NotImplementedException("gap"); }
        private bool TryEnterBarHang() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterRope() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterZip() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterFreeWallRun() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterVault() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterMantle() { throw new System.NotImplementedException("gap"); }
        private bool TryTicTac() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterLedgeCatch() { throw new System.NotImplementedException("gap"); }
        private bool TryAutoLeap() { throw new System.NotImplementedException("gap"); }
        private bool TryEnterClimb() { throw new System.NotImplementedException("gap"); }
        /// <summary>Starts a landing roll along the ground velocity.</summary>
        private void BeginRoll(Vector3 hv, float landingSpeed) { throw new System.NotImplementedException("gap"); }
        /// <summary>Whether a free runner lands into a move instead of a roll; fell names it.</summary>
        private bool FreeRunMoveAhead(Vector3 hv, float landingSpeed, out string fell) { throw new System.NotImplementedException("gap"); }
        /// <summary>Whether a held jump is kept for a move rather than jumped at once.</summary>
        private bool HoldJumpForMove(Vector3 hv, float dt) { throw new System.NotImplementedException("gap"); }
        /// <summary>Jumps: sets the vertical speed in v from the ground velocity hv.</summary>
        private void PerformJump(ref Vector3 v, Vector3 hv) { throw new System.NotImplementedException("gap"); }
        /// <summary>Holds him back from running off an edge in the course mission.</summary>
        private Vector3 EdgeHold(Vector3 hv, float dt) { throw new System.NotImplementedException("gap"); }
        /// <summary>Whether a collider is the obstacle he is vaulting over.</summary>
        private bool VaultIgnores(Collider c) { throw new System.NotImplementedException("gap"); }
        /// <summary>Sets the frame of an open window aside while he climbs through it.</summary>
        private void IgnoreWindowFrame(Vector3 opening, Vector3 outward, float sillY) { throw new System.NotImplementedException("gap"); }
    }
}
