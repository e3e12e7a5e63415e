#if UNITY_6000_0_OR_NEWER || UNITY_2022_3_OR_NEWER
using UnityEngine;

namespace Swing.UnityPort
{
    [DefaultExecutionOrder(20)]
    [RequireComponent(typeof(SwingPlayerMotor))]
    [RequireComponent(typeof(SwingInput))]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class SwingWebSystem : MonoBehaviour
    {
        [Header("Source-tuned web physics (metres)")]
        public float grappleRange = 91.71597f;
        public float webShotSpeed = 82.84023f;
        public float webTravelTimeCap = 0.48f;
        public float ropeStiffness = 1.0f; // 1.0 = acts like an exact rigid rope constraint

        /// <summary>
        /// Which of the four thwip variations this hand last fired (0..3).
        /// </summary>
        public int ThwipStyle(bool left) => left ? _styleL : _styleR;

        static readonly float[] ThwipDur = { 0.28f, 0.24f, 0.32f, 0.28f };
        static readonly Vector3[] ThwipWindT =
        {
            new Vector3(1.15f, 0.40f, -0.70f), new Vector3(1.35f, -1.7f, -0.80f),
            new Vector3(1.95f, -0.4f, -1.30f), new Vector3(0.95f, 0.90f, -0.50f)
        };
        static readonly Vector3[] ThwipSnapT =
        {
            new Vector3(0.35f, 2.35f, 3.60f), new Vector3(0.55f, 0.55f, 4.10f),
            new Vector3(-1.65f, 1.70f, 3.20f), new Vector3(0.10f, 3.15f, 3.10f)
        };

        public static float ThwipDuration(int style) => ThwipDur[Mathf.Clamp(style, 0, 3)];
        public static Vector3 ThwipWind(int style, float side)
        {
            Vector3 w = ThwipWindT[Mathf.Clamp(style, 0, 3)];
            return new Vector3(side * w.x, w.y, w.z);
        }
        public static Vector3 ThwipSnap(int style, float side)
        {
            Vector3 s = ThwipSnapT[Mathf.Clamp(style, 0, 3)];
            return new Vector3(side * s.x, s.y, s.z);
        }

        /// <summary>The firing pose's remaining follow-through, in seconds.</summary>
        public float WebFireAnim(bool left) => left ? _fireAnimL : _fireAnimR;
        float _fireAnimL, _fireAnimR;
        int _thwipCycle;
        int _styleL, _styleR;

        /// <summary>
        /// One shot off the hand: a fresh variation and the firing pose's duration.
        /// </summary>
        public float PlayThwip(bool left)
        {
            SwingRumble.WebShot(left);
            SwingSfx.WebShot(transform.position + Vector3.up * WristHeight);
            // Advance by a random NON-ZERO step, then wrap: a shot can never be the
            // one just played (including across the two hands).
            _thwipCycle = (_thwipCycle + 1 + UnityEngine.Random.Range(0, 2)) % ThwipDur.Length;
            float dur = ThwipDur[_thwipCycle];
            if (left) { _styleL = _thwipCycle; _fireAnimL = dur; }
            else { _styleR = _thwipCycle; _fireAnimR = dur; }
            return dur;
        }

        void TickThwip(float dt)
        {
            if (_fireAnimL > 0f) _fireAnimL = Mathf.Max(0f, _fireAnimL - dt);
            if (_fireAnimR > 0f) _fireAnimR = Mathf.Max(0f, _fireAnimR - dt);
        }
        
        public float reelSpeed = 14.053254f;            // Manual reel pull-in speed
        /// <summary>Climb-by-jumping reel speed (m/s).</summary>
        public float jumpReelSpeed = 11.834319f;
        public float minRopeLength = 1.7751479f;        // Minimum line length when fully retracted
        public float releaseBoost = 1.13f;           // Speed kept when the last web is let go mid-air
        public float pullPunch = 11.538461f;            // Initial impulse upon web attachment
        public float pullUpBias = 0.38f;             // Upward bias added to attach pull direction
        public float pullSideBias = 0.30f;           // Lateral body bias (left/right sign) for attach pull
        public float swingPumpAcceleration = 11.538461f;   // Steering acceleration while swinging
        public float jumpYank = 3.2544377f;                // Additive jump boost while swinging
        public float swingMax = 59.171597f;                 // Maximum swing velocity cap (m/s)

        public float aimTargetRange = 281.0651f;         // Crosshair pick limit
        public float aimViewportY = 0.55f;            // Default crosshair screen Y-axis (upper-middle)
        public LayerMask grappleMask = ~(1 << 2);

        [Header("Visual")]
        public float lineWidth = 0.06508876f;
        const float TetherBase = 1.22f, TetherPulse = 0.22f;
        /// <summary>The "tightening" thrum plucked into a web, and the anchor's tail.</summary>
        const float ThrumAmp = 0.35f, ThrumFade = 0.22f, ThrumSpeed = 45f, ThrumWidth = 0.18f, ThrumWaves = 2.5f, ThrumTaut = 0.15f;
        const int ThrumPoints = 14, TailLinks = 9;
        const float TailMax = 2.6f, TailOut = 6f, TailIn = 3f, TailDrag = 8f;
        /// <summary>Height of his wrists over his feet, m: where a web leaves him and its sounds play when no rig shows the wrist.</summary>
        const float WristHeight = 1.4f;
        
        public HandState leftHand = new HandState { left = true };
        public HandState rightHand = new HandState { left = false };

        [System.Serializable]
        public sealed class HandState
        {
            public bool left;
            public bool flying;
            public bool attached;
            public bool fireLock;
            public Vector3 anchor;
            public float ropeLength;
            public float flightTime;
            public float flightTotal;
            public LineRenderer line;
            public float grabT;           // how long this fire button has been held
            // The surface normal at the anchor.
            public Vector3 anchorNormal;
            // Grappled-vehicle handle: which car this line is attached to, and
            // where the hook sits in the car's body, so the line stays on the
            // point as the car moves. Null when the line is not on a car.
            public SwingVehicleGrab.Ref carAttach;
            public Vector3 carOff;
            // A kinematic body caught the line: the anchor is held in the body's
            // space so the line follows it.
            [System.NonSerialized] public Transform anchorBody;
            [System.NonSerialized] public Vector3 anchorLocal;
            // The line is on a grabbed body.
            [System.NonSerialized] public bool onBody;
            // How much rope has been pulled in since the catch, and the animated tail.
            [System.NonSerialized] public float takenIn;
            [System.NonSerialized] public float tailLen;
            [System.NonSerialized] public float thrumT = 10f;
            [System.NonSerialized] public float thrumK;
            [System.NonSerialized] public int thrumBeat = -1;   // the climb beat that last plucked this line
            [System.NonSerialized] public bool tailLive;
            [System.NonSerialized] public Vector3[] tail;
            [System.NonSerialized] public Vector3[] tailWas;
        }
        
        private SwingOpponentDirector _director;
        private SwingLockOn _lock;
        private SwingRival _rival;
        private SwingWebThrow _throw;
        // A fire button released before this many seconds is a quick throw; later is a hold.
        public const float GrabHold = 0.2f;
        private Rigidbody _rb;
        private Material _lineMaterial;
        // Optional: how hard a catch made from the ground kicks off, by anchor point;
        // 0 keeps the feet down.
        public static System.Func<Vector3, float> KickFromFeet;
        /// <summary>A point a fire may be steered to, or null.</summary>
        public static System.Func<Vector3?> StoryAnchor;
        /// <summary>How far off the aim ray a story point may sit and still count (deg).</summary>
        public static float StoryAnchorDeg = 0f;

        int _caught;             // lines actually caught, in order
        public float PumpGainLine => _pumpLine == _caught ? _pumpGain : 1f;

        public const float PumpMax = 1.4f;

        [Header("References")]
        public SwingPlayerMotor motor;
        public SwingInput input;
        public SwingProceduralRig rig;
        public SwingAirTricks tricks;
        public Camera aimCamera;

        public const float PumpStill = 2f, PumpFull = 6f;

        // Steering while swinging: the wish direction with the part that points
        // along the rope(s) removed.
        void ApplyPlayerPump(float dt)
        {
            if (motor == null || motor.Grounded || motor.Climbing || !HasAttachedWeb || motor.InputMagnitude <= 0.05f) return;

            Vector3 w = motor.WishDirection;
            if (w.sqrMagnitude < 0.0001f) return;
            w.Normalize();

            Vector3 anchors = Vector3.zero;
            if (leftHand.attached) anchors += (leftHand.anchor - _rb.position).normalized;
            if (rightHand.attached) anchors += (rightHand.anchor - _rb.position).normalized;
            if (anchors.sqrMagnitude > 0.0001f)
            {
                anchors.Normalize();
                w -= anchors * Vector3.Dot(w, anchors);
            }

            _rb.linearVelocity += w * (swingPumpAcceleration * dt);
        }

        public float ClimbSpeed { get; private set; }

        /// <summary>
        /// How hard the climb is reeling right now, 0..1.
        /// </summary>
        public float Climb01 => jumpReelSpeed > 0f ? Mathf.Clamp01(ClimbSpeed / jumpReelSpeed) : 0f;

        public float ClimbFor { get; private set; }

        public float ClimbPace { get; private set; }

        /// <summary>
        /// The anchor the climb climbs with for this hand: its own world line, or
        /// the other hand's. False when this hand's line is in flight or on a body,
        /// or there is no world line.
        /// </summary>
        public bool ClimbLine(bool left, out Vector3 anchor)
        {
            HandState mine = left ? leftHand : rightHand;
            HandState other = left ? rightHand : leftHand;
            anchor = default;
            if (mine.flying || OnBody(mine)) return false;
            if (mine.attached) { anchor = mine.anchor; return true; }
            if (other.attached && !OnBody(other)) { anchor = other.anchor; return true; }
            return false;
        }

        public bool ClimbTwoLines => leftHand.attached && !OnBody(leftHand) && rightHand.attached && !OnBody(rightHand);

        void ClimbPump(Vector3 reeledAt, float wasL, float wasR)
        {
            if (_pumpLine != _caught) { _pumpLine = _caught; _pumpGain = 1f; }
            if (_rb.isKinematic) return;

            // The world line whose chord has grown most past its reeled length.
            HandState l = null;
            float ratio = 1f;
            foreach (HandState h in Hands)
            {
                if (h.attached && !OnBody(h) && h.carAttach == null && h.anchorBody == null)
                {
                    float was = h.left ? wasL : wasR;
                    float rope = h.ropeLength;
                    if (rope < 0.01f || rope >= was - 1e-5f) continue;
                    float chord = Mathf.Min(Vector3.Distance(reeledAt, h.anchor), was);
                    if (chord <= rope) continue;
                    float r = chord / rope;
                    if (r > ratio) { ratio = r; l = h; }
                }
            }
            if (l == null) return;

            Vector3 radial = _rb.position - l.anchor;
            float rr = radial.magnitude;
            if (rr < 0.001f) return;
            radial /= rr;

            Vector3 v = _rb.linearVelocity;
            float along = Vector3.Dot(v, radial);
            Vector3 tangent = v - radial * along;
            float speed = tangent.magnitude;
            if (speed < 0.001f) return;

            float want = 1f + (ratio - 1f) * Smooth01((speed - 2f) / 4f);
            // The gain on one caught line is capped at PumpMax in total.
            want = Mathf.Min(want, PumpMax / _pumpGain);
            if (want <= 1f) return;

            // Never push the swing past the speed cap.
            if ((radial * along + tangent * want).sqrMagnitude > swingMax * swingMax)
            {
                if (v.sqrMagnitude >= swingMax * swingMax) return;
                want = Mathf.Sqrt(Mathf.Max(0f, swingMax * swingMax - along * along)) / speed;
                if (want <= 1f) return;
            }

            _rb.linearVelocity = radial * along + tangent * want;
            _pumpGain *= want;
            _pumpHold *= want;
        }

        static float Smooth01(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }

        public const float TopOutCone = 50f;

        HandState[] _hands;

        // The climb tip is shown a few times, and not once the climb is known.
        const string ClimbTipsKey = "swing.climb.tips", ClimbsKey = "swing.climb.climbs";
        const int ClimbTipTimes = 3, ClimbsKnown = 3;
        const float ClimbTipLow = 12f, ClimbTipFor = 3f;
        static readonly SwingAsk ClimbAsk = SwingAsk.Hold(SwingBtn.A, "SPACE", "CLIMB YOUR LINE");
        public static bool ClimbOn = true;    // the Settings toggle

        const float ClimbCounts = 0.4f;        // seconds of holding it before it is a climb
        bool _climbCounted;

        const float TopOutTook = 0.5f;

        const float TopOutAim = 0.85f;

        const float TopOutFlatMax = 7f;

        const float TopOutTuck = 0.7f;

        const float TopOutLandIn = 0.6f;

        const float TopOutFeetClear = 0.15f;

        Vector3 _overTo;
        float _overUntil;
        bool _overOn;
        public float TopOutTime { get; private set; } = -10f;
        float _pumpGain = 1f, _pumpHold = 1f;
        int _pumpLine = -1;
        int _yankedOn = -1;              // the caught line the jump's one yank already spent
        float _climbTipUntil = -1f;

        UnityEngine.CapsuleCollider _capsule;
        float _holdTook;            // reel length taken in during the held climb
        public const float TopOutInset = 1.6f;

        public const float TopOutClear = 2.5f;

        public const float TopOutFaceClear = 1.5f;

        public const float TopOutFaceOut = 1.2f;   // how far off the wall it is sent

        public bool HasAttachedWeb => leftHand.attached || rightHand.attached;
        public bool HasAnyWeb => HasAttachedWeb || leftHand.flying || rightHand.flying;

        // Drops a line without the release boost or the free-shot effect.
        static void ClearHand(HandState hand)
        {
            hand.attached = false;
            hand.flying = false;
            hand.takenIn = hand.tailLen = 0f;
            if (hand.line) hand.line.enabled = false;
        }

        void TickBodyAnchor(HandState hand)
        {
            if (hand.anchorBody == null) return;
            if ((!hand.attached && !hand.flying)
                || hand.carAttach != null
                || !hand.anchorBody.gameObject.activeInHierarchy)
            {
                hand.anchorBody = null;
                return;
            }
            hand.anchor = hand.anchorBody.TransformPoint(hand.anchorLocal);
        }

        void TickVehicleAnchor(HandState hand)
        {
            if (hand.carAttach == null) return;
            if (!hand.attached && !hand.flying) { hand.carAttach = null; return; }
            if (!hand.carAttach.Valid) { hand.carAttach = null; return; }   // the car went - normal mount
            hand.anchor = SwingVehicleGrab.ToWorld(hand.carAttach, hand.carOff);
            if (hand.attached && !hand.carAttach.Tows)
                hand.ropeLength = Vector3.Distance(_rb.position, hand.anchor);
        }

        public bool HoldsCar(SwingTraffic.Car car) =>
            car != null && ((leftHand.carAttach != null && leftHand.carAttach.car == car)
                || (rightHand.carAttach != null && rightHand.carAttach.car == car));

        public bool HandBusy(bool left)
        {
            HandState hand = left ? leftHand : rightHand;
            return hand.attached || hand.flying;
        }

        public bool TryGetAnchor(bool left, out Vector3 anchor)
        {
            HandState hand = left ? leftHand : rightHand;
            anchor = hand.anchor;
            return hand.attached || hand.flying;
        }

        void Reset()
        {
            motor = GetComponent<SwingPlayerMotor>();
            input = GetComponent<SwingInput>();
            rig = GetComponentInChildren<SwingProceduralRig>();
            tricks = GetComponent<SwingAirTricks>();
            grappleMask = ~(1 << 2);
        }

        void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            if (!motor) motor = GetComponent<SwingPlayerMotor>();
            if (!input) input = GetComponent<SwingInput>();
            if (!rig) rig = GetComponentInChildren<SwingProceduralRig>();
            if (!tricks) tricks = GetComponent<SwingAirTricks>();
            if (!aimCamera) aimCamera = Camera.main;

            Shader unlit = Shader.Find("Universal Render Pipeline/Unlit");
            if (!unlit) unlit = Shader.Find("Sprites/Default");
            if (!unlit) unlit = Shader.Find("Standard");
            _lineMaterial = new Material(unlit);

            EnsureLine(leftHand, "Web_L");
            EnsureLine(rightHand, "Web_R");
        }

        void EnsureLine(HandState hand, string name)
        {
            if (hand.line) return;
            GameObject go = new GameObject(name);
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.positionCount = 2;
            lr.useWorldSpace = true;
            lr.widthMultiplier = lineWidth;
            lr.numCapVertices = 4;
            lr.numCornerVertices = 3;
            lr.material = _lineMaterial;
            lr.startColor = Color.white;
            lr.endColor = new Color(0.82f, 0.9f, 1.0f, 1.0f);
            lr.enabled = false;
            hand.line = lr;
        }

        void Update()
        {
            if (!aimCamera) aimCamera = Camera.main;

            HandleHeldInput(leftHand, input && input.LeftWebHeld);
            HandleHeldInput(rightHand, input && input.RightWebHeld);

            if (input)
            {
                if (input.DetachPressed || (motor && (motor.Grounded || motor.Climbing) && input.DpadUpPressed))
                {
                    Release(leftHand);
                    Release(rightHand);
                    leftHand.fireLock = rightHand.fireLock = true;
                }
            }

            // A tap releases under GrabHold, a hold at or past it; the hold time
            // each hand carries tells the two apart.
            ResolveGrabRelease(leftHand, input && input.LeftWebHeld, Time.deltaTime);
            ResolveGrabRelease(rightHand, input && input.RightWebHeld, Time.deltaTime);

            if (input && !input.LeftWebHeld) leftHand.fireLock = false;
            if (input && !input.RightWebHeld) rightHand.fireLock = false;

            TickThrown();

            TickThwip(Time.deltaTime);
            TickVehicleAnchor(leftHand);
            TickVehicleAnchor(rightHand);
            TickBodyAnchor(leftHand);
            TickBodyAnchor(rightHand);
            UpdateLineVisual(leftHand);
            UpdateLineVisual(rightHand);
            SwingSfx.Climb(Climb01);
            TeachClimb();
        }

        /// <summary>
        /// A fire button's release, decided by how long it was held: quick shoves
        /// what the line holds, a hold throws it where the camera looks.
        /// </summary>
        void ResolveGrabRelease(HandState hand, bool held, float dt)
        {
            if (held) { hand.grabT += dt; return; }
            if (hand.grabT <= 0f) return;
            float t = hand.grabT;
            hand.grabT = 0f;

            SwingOpponent target = hand.left ? SwingCombatWeb.TargetL : SwingCombatWeb.TargetR;
            SwingRival rival = hand.left ? SwingCombatWeb.RivalL : SwingCombatWeb.RivalR;
            SwingCombatWeb.Grab grab = hand.left ? SwingCombatWeb.GrabL : SwingCombatWeb.GrabR;

            if (grab != null)
            {
                if (grab.civ != null || grab.actor != null) SwingCombatWeb.ClearHand(hand.left);
            }

            // A car on the line: a tap shoves it, a hold hurls it along the camera.
            SwingVehicleGrab.Ref vr = hand.carAttach;
            if (vr != null && vr.Valid)
            {
                Vector3 host = SwingVehicleGrab.ToWorld(vr, hand.carOff);
                if (t < GrabHold)
                {
                    SwingVehicleGrab.Shove(vr, host, transform.position);
                }
                else
                {
                    Vector3 dH = aimCamera ? aimCamera.transform.forward : transform.forward;
                    float len = Mathf.Sqrt(dH.x * dH.x + dH.z * dH.z);
                    if (len < 0.0001f) len = 1f;
                    if (SwingVehicleGrab.Hurl(vr, host, new Vector3(dH.x / len, 0f, dH.z / len),
                            out float tv, out Vector3 car))
                        _rb.linearVelocity -= car * (tv * 0.08f / 6.76f);
                }
                hand.carAttach = null;
                if (target == null && rival == null) return;
            }
            else if (target == null && rival == null) return;

            // A live web-throw trap holding this target takes precedence.
            if (_throw == null) _throw = GetComponent<SwingWebThrow>();
            if (_throw != null && _throw.Active
                && ((target != null && _throw.SlingHeldCountFor(target) > 0)
                    || (rival != null && _throw.SlingHeldCountFor(rival) > 0)))
                return;

            Vector3 rider = transform.position * 6.76f;
            Vector3 bodyAt = target != null
                ? target.N[1].pos
                : rival.ChestPos;

            if (t < GrabHold && !SwingArmyRules.ThrowAlways)
            {
                float sdx = bodyAt.x - rider.x, sdz = bodyAt.z - rider.z;
                float sn = Mathf.Sqrt(sdx * sdx + sdz * sdz);
                if (sn < 0.0001f) { sdx = 0f; sdz = 1f; sn = 1f; }
                Bump(target, rival, sdx / sn, sdz / sn);
                return;
            }

            Vector3 fwd = aimCamera ? aimCamera.transform.forward : transform.forward;
            float len2 = Mathf.Sqrt(fwd.x * fwd.x + fwd.z * fwd.z);
            if (len2 < 0.0001f) len2 = 1f;
            object exclude = target != null ? (object)target : rival;
            if (SwingThrowTarget.Best(bodyAt.x, bodyAt.z, fwd.x / len2, fwd.z / len2, exclude, out Vector3 at))
            {
                float dx = at.x - bodyAt.x, dz = at.z - bodyAt.z;
                float hn = Mathf.Sqrt(dx * dx + dz * dz);
                if (hn < 0.0001f) hn = 1f;
                float nx = dx / hn, nz = dz / hn;
                float vv = Mathf.Max(150f, SwingWebThrow.WebForce * 1.55f);
                // A ballistic arc onto the chosen target.
                float up = SwingThrowTarget.BallisticLift(
                    bodyAt, at, vv, SwingTraffic.CarGravity,
                    16f,
                    float.MaxValue);
                Hurl(target, rival, nx, nz, vv, up);
            }
            else
            {
                // No target: thrown straight away from the swinger.
                float fdx = bodyAt.x - rider.x, fdz = bodyAt.z - rider.z;
                float fn = Mathf.Sqrt(fdx * fdx + fdz * fdz);
                if (fn < 0.0001f) { fdx = 0f; fdz = 1f; fn = 1f; }
                float speed = Mathf.Max(108f, SwingWebThrow.WebForce * 1.05f);
                Hurl(target, rival, fdx / fn, fdz / fn, speed, 21.76f);
            }
        }

        // A quick release: a short shove, no reel.
        static void Bump(SwingOpponent o, SwingRival rv, float nx, float nz)
        {
            float force = Mathf.Max(30f, SwingWebThrow.WebForce * 0.3f);
            if (o != null) { o.cd = 0f; SwingOpponentDamage.Hit(o, nx, nz, force, 9f); SwingCombatWeb.ClearTarget(o); }
            else if (rv != null) { rv.cd = 0f; rv.TakeHit(nx, nz, force, 9f); SwingCombatWeb.ClearTarget(rv); }
        }

        static void Hurl(SwingOpponent o, SwingRival rv, float nx, float nz, float v, float up)
        {
            if (o != null)
            {
                // The hit is credited to a throw, then the previous cause is restored.
                string cause = SwingArmy.Cause;
                SwingArmy.Cause = "throw";
                o.cd = 0f;   // the throw ignores the hit cooldown
                SwingOpponentDamage.Hit(o, nx, nz, v, up, null,
                    SwingArmyRules.ThrowDamage > 0f ? (float?)SwingArmyRules.ThrowDamage : null);
                SwingArmy.Cause = cause;
                SwingCombatWeb.ClearTarget(o);
                Follow(o, v, up);
            }
            else if (rv != null)
            {
                rv.cd = 0f;
                rv.TakeHit(nx, nz, v, up);
                SwingCombatWeb.ClearTarget(rv);
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ForgetThrown() { _thrown.Clear(); KickFromFeet = null; StoryAnchor = null; StoryAnchorDeg = 0f; }

        // Thrown men being followed, so one flying through a standing man takes
        // him down too.
        static readonly System.Collections.Generic.List<Thrown> _thrown = new System.Collections.Generic.List<Thrown>(4);

        sealed class Thrown
        {
            public SwingOpponent o;
            public Vector3 from;       // where the launch started
            public Vector3 last;       // where the chest was last step
            public Vector3 mark;       // where it was at the last progress check
            public float at, markAt;   // launch time and that timestamp
            public float v, up;        // the hurl's horizontal speed and lift
            public int felled;         // men this one has put down
            public readonly System.Collections.Generic.List<SwingOpponent> hit =
                new System.Collections.Generic.List<SwingOpponent>(4);
        }

        static void Follow(SwingOpponent o, float v, float up)
        {
            if (o == null || o.N == null) return;
            // One Thrown per man: a fresh toss replaces the old course.
            for (int i = _thrown.Count - 1; i >= 0; i--)
                if (_thrown[i].o == o) _thrown.RemoveAt(i);
            // Bounded: past the cap the oldest one stops being tracked.
            if (_thrown.Count >= 8) _thrown.RemoveAt(0);
            Vector3 c = o.N[1].pos;
            _thrown.Add(new Thrown { o = o, from = c, last = c, mark = c, at = Time.time, markAt = Time.time, v = v, up = up });
        }

        void TickThrown()
        {
            if (_thrown.Count == 0) return;
            if (_director == null) _director = FindAnyObjectByType<SwingOpponentDirector>();
            var opps = _director ? _director.Opponents : null;
            float radius = SwingArmyRules.ThrowLandRadiusSu > 0f ? SwingArmyRules.ThrowLandRadiusSu : 13.5f;
            for (int t = _thrown.Count - 1; t >= 0; t--)
            {
                Thrown th = _thrown[t];
                float age = Time.time - th.at;
                bool done = th.o == null || th.o.N == null || th.o.populationDisabled || th.o.corpseRemoved
                    || age > 3f || opps == null;
                if (!done)
                {
                    Vector3 pos = th.o.N[1].pos;
                    Vector3 seg = pos - th.last;
                    // Direction reads off the launch, not the (short) last step.
                    Vector3 away = pos - th.from; away.y = 0f;
                    if (away.magnitude >= 20f)
                    {
                        Vector3 dir = away.normalized;
                        float v = SwingArmyRules.ThrowDamage > 0f ? SwingArmyRules.ThrowDamage : SwingOpponentDamage.HitDamage(th.v, th.up, null);
                        float segSq = seg.sqrMagnitude;
                        for (int i = 0; i < opps.Count; i++)
                        {
                            SwingOpponent o = opps[i];
                            if (o == null || o == th.o || o.populationDisabled || o.vanPassenger || o.Dead) continue;
                            if (o.state != "stand" && o.state != "recover") continue;
                            if (th.hit.Contains(o)) continue;
                            Vector3 p = o.N[1].pos;
                            float tt = segSq > 1e-6f ? Mathf.Clamp01(Vector3.Dot(p - th.last, seg) / segSq) : 1f;
                            if ((p - (th.last + seg * tt)).sqrMagnitude > radius * radius) continue;
                            th.hit.Add(o);
                            o.cd = 0f;   // a thrown body ignores the hit cooldown
                            string cause = SwingArmy.Cause;
                            SwingArmy.Cause = "throw";
                            SwingOpponentDamage.Hit(o, dir.x, dir.z, 120f, 20f, null, v, o.faction == "cop");
                            SwingArmy.Cause = cause;
                            if (o.Dead || o.state != "stand") th.felled++;
                        }
                    }
                    th.last = pos;
                    // Progress test, with a grace window right after the launch.
                    if (Time.time - th.markAt >= 0.1f)
                    {
                        if (age > 0.3f && (pos - th.mark).magnitude / (Time.time - th.markAt) < 6f)
                            done = true;
                        th.mark = pos;
                        th.markAt = Time.time;
                    }
                }
                if (done)
                {
                    if (th.felled > 0 && SwingArmy.Active)
                        Debug.Log("[SWING] way out · a thrown man took " + th.felled + " down");
                    _thrown.RemoveAt(t);
                }
            }
        }

        void FixedUpdate()
        {
            // Webs off: any line is let go and the climb state is cleared.
            if (!SwingAbilityWheel.WebsEnabled)
            {
                if (HasAnyWeb) ReleaseAll();
                ClimbSpeed = 0f;
                ClimbFor = 0f;
                return;
            }
            float dt = Time.fixedDeltaTime;

            Vector3 pumpV = _rb.linearVelocity;
            float pumpSpeed = pumpV.magnitude;
            AdvanceFlight(leftHand, dt);
            AdvanceFlight(rightHand, dt);

            if (input && input.ReelHeld)
            {
                ReelBoth(reelSpeed * dt);
            }

            // Holding jump on a world line in the air reels it in: the climb.
            bool poseTeaches = tricks != null && tricks.PoseConsumesJump;
            float heaveAt = 0f;
            bool felt5 = SwingProceduralRig.Feel5;
            bool holdRope = ClimbOn && input && input.JumpHeld && !poseTeaches
                && motor && !motor.Grounded && RopeOnWorld;
            float wasL = leftHand.ropeLength, wasR = rightHand.ropeLength;
            bool climbing = holdRope && LineHasRoom();
            if (holdRope)
                heaveAt = felt5 && SwingProceduralRig.FeelHeaves && rig ? ReelBoth(jumpReelSpeed * rig.ClimbReelPulse * dt) : ReelBoth(jumpReelSpeed * dt);
            ClimbSpeed = dt > 0f ? heaveAt / dt : 0f;
            ClimbPace = climbing ? jumpReelSpeed : ClimbSpeed;
            ClimbFor = (felt5 && SwingProceduralRig.FeelHeaves ? ClimbPace : ClimbSpeed) > 0.5f ? ClimbFor + dt : 0f;
            _holdTook = holdRope ? _holdTook + heaveAt : 0f;
            if (!holdRope && _pumpHold > 1.005f)
            {
                Debug.Log("[SWING] climb · the climb pumped the swing x" + _pumpHold.ToString("0.00"));
                _pumpHold = 1f;
            }

            if (felt5 && SwingProceduralRig.FeelTopOut && holdRope) TopOut();
            if (_overOn) TopOutOver();

            // One yank per caught line on a jump press in the air.
            if (input && input.JumpPressed && !poseTeaches && motor && !motor.Grounded
                && RopeOnWorld && _yankedOn != _caught)
            {
                Vector3 cur = _rb.linearVelocity;
                if (cur.sqrMagnitude > 1f)
                {
                    _rb.linearVelocity = cur + cur.normalized * jumpYank;
                    _yankedOn = _caught;
                }
            }

            ApplyPlayerPump(dt);

            SlackOnBody(leftHand);
            SlackOnBody(rightHand);

            // Where the body was before the ropes pulled it in, for the climb's pump.
            Vector3 holdAt = felt5 ? _rb.position : default;

            if (leftHand.attached) ApplyRope(leftHand);
            if (rightHand.attached) ApplyRope(rightHand);

            if (felt5 && SwingProceduralRig.FeelPump && heaveAt > 0f)
                ClimbPump(holdAt, wasL, wasR);

            Vector3 after = _rb.linearVelocity;
            float speedMag = after.magnitude;
            float ceiling = SwingPlayerMotor.ContinuousPhysics ? Mathf.Max(swingMax, pumpSpeed * Mathf.Exp(-0.6f * dt)) : swingMax;
            if (speedMag > ceiling && !_rb.isKinematic)
                _rb.linearVelocity = after * (ceiling / speedMag);
        }

        // The line is on a grabbed body rather than the world.
        bool OnBody(HandState hand)
        {
            if (!hand.attached) return false;
            SwingCombatWeb.Grab g = hand.left ? SwingCombatWeb.GrabL : SwingCombatWeb.GrabR;
            return g != null && g.Valid;
        }

        // Does either hand have an attached line that is not on a grabbed body?
        bool RopeOnWorld => (leftHand.attached && !OnBody(leftHand))
                         || (rightHand.attached && !OnBody(rightHand));

        void SlackOnBody(HandState hand)
        {
            if (!OnBody(hand))
            {
                if (hand.onBody && hand.attached && hand.carAttach == null
                    && hand.anchorBody == null)
                    ClearHand(hand); // the far body is gone - its line goes with it
                hand.onBody = false;
                return;
            }
            hand.onBody = true;
            SwingCombatWeb.Grab g = hand.left ? SwingCombatWeb.GrabL : SwingCombatWeb.GrabR;
            hand.anchor = SwingCombatWeb.GrabPoint(g) / 6.76f;
            hand.ropeLength = Mathf.Max(hand.ropeLength,
                Vector3.Distance(_rb.position, hand.anchor) + 0.05f);
        }

        // Reels every attached line in by the same amount. Returns the most any
        // world line was shortened.
        float ReelBoth(float amount)
            {
                float actualReeled = 0f;
                if (leftHand.attached)
                {
                    float was = leftHand.ropeLength;
                    leftHand.ropeLength = Mathf.Max(minRopeLength, was - amount);
                    if (!OnBody(leftHand)) actualReeled = Mathf.Max(actualReeled, was - leftHand.ropeLength);
                    leftHand.takenIn += was - leftHand.ropeLength;
                }
                if (rightHand.attached)
                {
                    float was = rightHand.ropeLength;
                    rightHand.ropeLength = Mathf.Max(minRopeLength, was - amount);
                    if (!OnBody(rightHand)) actualReeled = Mathf.Max(actualReeled, was - rightHand.ropeLength);
                    rightHand.takenIn += was - rightHand.ropeLength;
                }
                return actualReeled;
            }

        bool LineHasRoom()
            {
                return (leftHand.attached && !OnBody(leftHand) && leftHand.ropeLength > minRopeLength)
                    || (rightHand.attached && !OnBody(rightHand) && rightHand.ropeLength > minRopeLength);
            }

        HandState[] Hands
        {
            get
            {
                if (_hands == null) _hands = new[] { leftHand, rightHand };
                return _hands;
            }
        }

        // The climb reeled a world line fully in near its anchor: launch the body
        // up and over onto the top, or up the face when no top is found.
        void TopOut()
        {
            if (_holdTook < TopOutTook || !motor || motor.Climbing) return;

            HandState top = null;
            foreach (HandState h in Hands)
            {
                if (!h.attached || OnBody(h) || h.carAttach != null || h.anchorBody != null) continue;
                if (h.ropeLength > minRopeLength + 0.0001f) continue;
                if (top == null || h.anchor.y > top.anchor.y) top = h;
            }
            if (top == null) return;

            Vector3 from = _rb.position;
            Vector3 anchor = top.anchor;
            Vector3 toAnchor = anchor - from;
            if (toAnchor.magnitude > minRopeLength + TopOutLandIn || Vector3.Angle(toAnchor, Vector3.up) > TopOutCone) return;

            Vector3 normal = top.anchorNormal;
            if (normal.y < -0.5f) return;
            Vector3 inward = new Vector3(-normal.x, 0f, -normal.z);
            if (inward.sqrMagnitude < 0.04f) inward = new Vector3(toAnchor.x, 0f, toAnchor.z);
            if (inward.sqrMagnitude < 0.0004f) inward = new Vector3(transform.forward.x, 0f, transform.forward.z);
            if (inward.sqrMagnitude < 1e-6f) return;
            inward.Normalize();

            int mask = motor.environmentMask;
            bool over = FindTop(anchor, inward, mask, out Vector3 land);
            if (!over && !SwingProceduralRig.FeelTopOutFace) return;

            float topY = Mathf.Max(anchor.y, over ? land.y : anchor.y) + (over ? TopOutClear : TopOutFaceClear);
            float rise = Mathf.Max(0.5f, topY - from.y);
            if (Physics.Raycast(from, Vector3.up, rise + 0.3f, mask, QueryTriggerInteraction.Ignore)) return;

            float gravity = motor.gravity * SwingSpace.GravityScale;
            if (gravity < 0.5f) return;
            float upSpeed = Mathf.Sqrt(2f * gravity * rise);

            Vector3 v = _rb.linearVelocity;
            Vector3 across = new Vector3(v.x, 0f, v.z);
            float into = Vector3.Dot(across, inward);
            if (into > 0f) across -= inward * into;

            Vector3 carry;
            if (over)
            {
                carry = across * (1f - TopOutAim);
                _overTo = land + inward * TopOutLandIn;
                _overUntil = Time.time + 2f;
                _overOn = true;
            }
            else
            {
                carry = across * 0.5f - inward * TopOutFaceOut;
            }

            string line = (top.left ? "left" : "right") + " line " + top.ropeLength.ToString("0.0") + " m, "
                + Vector3.Angle(toAnchor, Vector3.up).ToString("0") + " deg off upright";

            foreach (HandState h in Hands)
            {
                if (h.attached && !OnBody(h) && h.carAttach == null && h.anchorBody == null)
                {
                    Release(h);
                    h.fireLock = true;
                }
            }

            _rb.linearVelocity = carry + Vector3.up * upSpeed;
            _holdTook = 0f;
            if (tricks) tricks.StartPoseClip(SwingAirPoseKind.Knees, TopOutTuck);
            TopOutTime = Time.unscaledTime;
            if (SwingProceduralRig.FeelSound) SwingSfx.ClimbTopOut(from + Vector3.up * TopOutFaceOut);
            if (SwingProceduralRig.FeelRumble) SwingRumble.ClimbTopOut();
            Debug.Log("[SWING] climb · top-out " + (over ? "over onto the top" : "up the face") + " (" + line + "): "
                + rise.ToString("0.0") + " m up at " + upSpeed.ToString("0.0") + " m/s, "
                + carry.magnitude.ToString("0.0") + " m/s across");
        }

        // Once the top-out launch is in the air, set the horizontal speed that lands
        // the feet on the chosen spot.
        void TopOutOver()
        {
            if (!motor || motor.Grounded || motor.Climbing || HasAnyWeb || Time.time > _overUntil)
            {
                _overOn = false;
                return;
            }
            if (_capsule == null) _capsule = GetComponent<CapsuleCollider>();

            Vector3 pos = _rb.position;
            float above = pos.y + (_capsule != null ? _capsule.center.y - _capsule.height * 0.5f : 0f) - _overTo.y;
            if (above < TopOutFeetClear) return;

            float gravity = motor.gravity * SwingSpace.GravityScale;
            float fallGravity = gravity * motor.fallMultiplier;
            if (gravity < 0.5f) { _overOn = false; return; }

            Vector3 v = _rb.linearVelocity;
            float time;
            if (v.y > 0f)
                time = v.y / gravity + Mathf.Sqrt(2f * (above + v.y * v.y / (2f * gravity)) / fallGravity);
            else
                time = (v.y + Mathf.Sqrt(v.y * v.y + 2f * fallGravity * above)) / fallGravity;

            Vector3 flat = _overTo - pos;
            flat.y = 0f;
            Vector3 across = flat / Mathf.Max(0.25f, time);
            if (across.magnitude > TopOutFlatMax) across = across.normalized * TopOutFlatMax;
            _rb.linearVelocity = new Vector3(across.x, v.y, across.z);
            _overOn = false;
        }

        // Is there open, standable ground past the lip above the anchor?
        static bool FindTop(Vector3 anchor, Vector3 inward, int mask, out Vector3 land)
        {
            land = anchor;
            Vector3 above = anchor + Vector3.up * TopOutClear;
            if (Physics.Raycast(above - inward * TopOutLandIn, inward, 2.2f, mask, QueryTriggerInteraction.Ignore)) return false;
            if (!Physics.Raycast(above + inward * TopOutInset, Vector3.down, out RaycastHit hit, 5.5f, mask, QueryTriggerInteraction.Ignore)) return false;
            if (hit.normal.y < 0.7f || hit.point.y < anchor.y - TopOutFaceClear) return false;
            land = hit.point;
            return true;
        }

        void TeachClimb()
        {
            if (!ClimbOn) { _climbTipUntil = -1f; return; }
            if (ClimbFor >= ClimbCounts && !_climbCounted)
            {
                _climbCounted = true;
                int times = PlayerPrefs.GetInt(ClimbsKey, 0) + 1;
                PlayerPrefs.SetInt(ClimbsKey, times);
                _climbTipUntil = -1f;
                if (times <= ClimbsKnown) Debug.Log("[SWING] climb · his own, " + times + " of " + ClimbsKnown + " before the tip stops");
            }
            else if (ClimbFor <= 0f) _climbCounted = false;

            // The tip is shown only while the climb is possible: in the air, on a
            // world line, and not already climbing.
            bool can = motor && !motor.Grounded && !motor.Climbing && RopeOnWorld && ClimbSpeed <= 0.5f;
            float now = Time.unscaledTime;
            if (_climbTipUntil > now)
            {
                if (!can) { _climbTipUntil = -1f; return; }
                SwingHud.Prompt(ClimbAsk, SwingHud.Pri.Teach);
            }
            else if (can && SwingHud.Tips && SwingHud.Play && _rb.linearVelocity.y <= -1f)
            {
                // Only when falling low over the ground.
                float gy = SwingCentralPark.SurfaceTop > 0f ? SwingCentralPark.SurfaceTop / 6.76f : 0.12f;
                if (_rb.position.y - gy > ClimbTipLow || SwingDam.Holds(_rb.position)) return;
                // A known feature is not announced again.
                if (PlayerPrefs.GetInt(ClimbsKey, 0) >= ClimbsKnown) return;
                int tips = PlayerPrefs.GetInt(ClimbTipsKey, 0);
                if (tips >= ClimbTipTimes) return;
                PlayerPrefs.SetInt(ClimbTipsKey, tips + 1);
                _climbTipUntil = now + ClimbTipFor;
                SwingHud.Prompt(ClimbAsk, SwingHud.Pri.Teach);
                Debug.Log("[SWING] climb · tip " + (tips + 1) + " of " + ClimbTipTimes
                    + " (" + (SwingPrompt.Pad ? "pad" : "keys") + ")");
            }
        }

        void HandleHeldInput(HandState hand, bool held)
        {
            if (held)
            {
                if (!hand.attached && !hand.flying && !hand.fireLock && FireAtCrosshair(hand))
                    hand.fireLock = true;
            }
            else if (hand.attached || hand.flying)
            {
                Release(hand);
            }
        }

        // Fires a line at the crosshair: onto a grabbable body, a car, or the world.
        bool FireAtCrosshair(HandState hand)
        {
            if (!SwingAbilityWheel.WebsEnabled) return false;
            if (!aimCamera) return false;
            if (_director == null) _director = FindAnyObjectByType<SwingOpponentDirector>();
            if (_lock == null) _lock = FindAnyObjectByType<SwingLockOn>();
            if (_rival == null) _rival = FindAnyObjectByType<SwingRival>();

            Vector3 viewport = _lock ? _lock.AimViewportPoint(aimViewportY) : new Vector3(0.5f, aimViewportY, 0f);
            float pickReach = SwingSwim.WebReach(aimCamera != null ? aimCamera.transform.position : transform.position, aimTargetRange);
            var opps = _director ? _director.Opponents : null;
            SwingOpponent marked = _lock ? _lock.Target : null;
            if (marked == null) marked = SwingCombatWeb.MarkedFor(aimCamera.ViewportPointToRay(viewport));
            SwingCombatWeb.Grab grab = SwingCombatWeb.PickAtCrosshair(aimCamera, viewport, pickReach, grappleMask, opps, marked, _rival,
                _lock ? _lock.RivalTarget : null,
                SwingBystanders.Instance ? SwingBystanders.Instance.Civs : null);

            if (grab != null && SwingCombatWeb.SetGrab(hand.left, grab))
            {
                hand.anchor = SwingCombatWeb.GrabPoint(grab) / 6.76f;
                hand.flying = false;
                hand.attached = true;
                SwingRumble.WebCatch(hand.left);
                SwingSfx.WebCatch(transform.position + Vector3.up * WristHeight);
                hand.ropeLength = Vector3.Distance(_rb.position, hand.anchor);
                if (hand.line) hand.line.enabled = true;
                PlayThwip(hand.left);
                SwingWebShot shot = SwingWebShot.Instance;
                if (shot != null)
                {
                    Vector3 wrist = rig ? rig.GetWristWorld(hand.left) : transform.position + Vector3.up * WristHeight;
                    shot.Spawn(wrist, hand.anchor, Vector3.forward, false, false);
                }
                return true;
            }

            Ray ray = aimCamera.ViewportPointToRay(viewport);
            float range = grappleRange * 1.6f;
            range = SwingSwim.WebReach(ray.origin, range);

            if (StoryAnchor != null)
            {
                try
                {
                    Vector3? story = StoryAnchor();
                    if (story.HasValue)
                    {
                        Vector3 toStory = story.Value - ray.origin;
                        float storyDist = toStory.magnitude;
                        if (storyDist > 0.01f && storyDist <= range && Vector3.Angle(ray.direction, toStory) <= StoryAnchorDeg)
                            ray = new Ray(ray.origin, toStory / storyDist);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            bool hitWorld = Physics.Raycast(ray, out RaycastHit hit, range, grappleMask, QueryTriggerInteraction.Ignore);
            float carRange = hitWorld ? hit.distance : range;
            hand.carAttach = null;

            if (SwingVehicleGrab.Pick(ray, carRange, out SwingVehicleGrab.Ref carRef, out Vector3 carPoint, true))
            {
                hand.anchor = carPoint;
                hand.anchorNormal = (ray.origin - carPoint).normalized;
                hand.carAttach = carRef;
                hand.carOff = SwingVehicleGrab.ToLocal(carRef, carPoint);
                hand.flying = true;
                hand.attached = false;
                float carDist = Vector3.Distance(_rb.position, hand.anchor);
                hand.flightTime = -(PlayThwip(hand.left) * 0.32f);
                hand.flightTotal = Mathf.Clamp(carDist / Mathf.Max(0.01f, webShotSpeed), 0.04f, webTravelTimeCap);
                if (hand.line) hand.line.enabled = true;
                return true;
            }

            if (!hitWorld) return false;

            hand.anchor = hit.point;
            hand.anchorNormal = hit.normal;
            hand.anchorBody = hit.rigidbody != null && hit.rigidbody.isKinematic ? hit.rigidbody.transform : null;
            if (hand.anchorBody != null) hand.anchorLocal = hand.anchorBody.InverseTransformPoint(hit.point);
            hand.flying = true;
            hand.attached = false;
            float worldDist = Vector3.Distance(_rb.position, hand.anchor);
            hand.flightTime = -(PlayThwip(hand.left) * 0.32f);
            hand.flightTotal = Mathf.Clamp(worldDist / Mathf.Max(0.01f, webShotSpeed), 0.04f, webTravelTimeCap);
            if (hand.line) hand.line.enabled = true;
            return true;
        }

        // A line in flight lands once its travel time is up, and the catch pulls
        // the body toward it.
        void AdvanceFlight(HandState hand, float dt)
        {
            if (!hand.flying) return;
            hand.flightTime += dt;
            if (hand.flightTime < hand.flightTotal) return;

            hand.flying = false;
            hand.attached = true;
            _caught++;
            hand.takenIn = 0f;
            hand.ropeLength = Vector3.Distance(_rb.position, hand.anchor);
            Debug.Log("[SWING] web · " + (hand.left ? "left" : "right") + " line caught at " + hand.anchor + ", " + hand.ropeLength.ToString("0.0") + " m of line");
            SwingRumble.WebCatch(hand.left);
            SwingSfx.WebCatch(transform.position + Vector3.up * WristHeight);

            SwingWebBurst burst = SwingWebBurst.Instance;
            if (burst) burst.Spawn(hand.anchor, hand.anchorNormal, 8f);
            SwingWebMark mark = SwingWebMark.Instance;
            if (mark) mark.Spawn(hand.anchor, hand.anchorNormal, 8f);

            float kick = 0f;
            if (motor && motor.Grounded)
            {
                if (KickFromFeet != null)
                {
                    try
                    {
                        kick = KickFromFeet(hand.anchor);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                        kick = 0f;
                    }
                }
                if (!(kick > 0f))
                {
                    SwingImpactFlash.Fire(1f);
                    return;
                }
                motor.LeaveGroundForImpulse();
            }

            Vector3 pull = hand.anchor - _rb.position;
            if (pull.sqrMagnitude < 0.0001f) return;
            pull.Normalize();
            pull.y = Mathf.Max(pull.y, 0f) + pullUpBias;
            if (!(kick > 0f))
            {
                Vector3 side = aimCamera ? aimCamera.transform.right : transform.right;
                side.y = 0f;
                if (side.sqrMagnitude > 0.001f) side.Normalize();
                pull += side * (hand.left ? -pullSideBias : pullSideBias);
            }
            pull.Normalize();
            _rb.linearVelocity += pull * (kick > 0f ? pullPunch * kick : pullPunch);
            SwingImpactFlash.Fire(1f);
        }

        // Keeps the body within the rope's length and removes the outward speed.
        void ApplyRope(HandState hand)
        {
            Vector3 offset = _rb.position - hand.anchor;
            float dist = offset.magnitude;
            float length = Mathf.Max(minRopeLength * 0.25f, hand.ropeLength);
            if (dist <= length || dist < 0.0001f) return;

            Vector3 dir = offset / dist;
            _rb.position = hand.anchor + dir * length;

            Vector3 v = _rb.linearVelocity;
            float outward = Vector3.Dot(v, dir);
            if (outward > 0f)
            {
                float before = v.magnitude;
                v -= dir * (outward * ropeStiffness);
                float kept = v.magnitude;
                if (kept > 0.001f)
                    v *= Mathf.Min(before / kept, 1.35f) * 0.9995f;
                _rb.linearVelocity = v;
            }
        }

        public void ReleaseAll()
        {
            Release(leftHand);
            Release(rightHand);
            leftHand.fireLock = rightHand.fireLock = true;
        }

        public void Release(HandState hand)
        {
            if (!hand.attached && !hand.flying) return;
            bool wasAttached = hand.attached;

            // A line still in flight flies on as a free shot.
            if (!wasAttached && hand.flying)
            {
                SwingFreeWebShot free = SwingFreeWebShot.Instance;
                if (free != null)
                {
                    Vector3 wrist = rig ? rig.GetWristWorld(hand.left) : transform.position + Vector3.up * WristHeight;
                    float progress = Mathf.Clamp01(hand.flightTime / Mathf.Max(0.001f, hand.flightTotal));
                    Vector3 tip = Vector3.Lerp(wrist, hand.anchor, 1f - Mathf.Pow(1f - progress, 2f));
                    free.shotSpeed = webShotSpeed;
                    free.lineWidth = lineWidth;
                    free.Spawn(tip, hand.anchor, Vector3.Distance(wrist, tip), hand.anchorNormal);
                    PlayThwip(hand.left);
                }
            }

            hand.attached = false;
            hand.flying = false;
            hand.takenIn = hand.tailLen = 0f;
            if (hand.line) hand.line.enabled = false;

            if (wasAttached && !leftHand.attached && !rightHand.attached && motor && !motor.Grounded)
                _rb.linearVelocity *= releaseBoost;
        }

        public void ReleaseBoth(bool applyReleaseBoost = true)
        {
            if (applyReleaseBoost)
            {
                Release(leftHand);
                Release(rightHand);
                return;
            }
            ClearHand(leftHand);
            ClearHand(rightHand);
        }

        void UpdateLineVisual(HandState hand)
        {
            if (!hand.line) return;

            if (!hand.attached && !hand.flying && motor && motor.SlamTimer > 0f)
            {
                hand.line.enabled = true;
                hand.line.positionCount = 2;
                Vector3 from = rig ? rig.GetWristWorld(hand.left) : _rb.position;
                hand.line.SetPosition(0, from);
                hand.line.SetPosition(1, hand.left ? motor.SlamRight : motor.SlamLeft);
                return;
            }

            if (!hand.attached && !hand.flying)
            {
                hand.line.enabled = false;
                return;
            }

            hand.line.enabled = true;
            Vector3 wrist = rig ? rig.StrandWrist(hand.left) : transform.position + Vector3.up * WristHeight;

            if (hand.attached)
            {
                SwingCombatWeb.Grab grab = hand.left ? SwingCombatWeb.GrabL : SwingCombatWeb.GrabR;
                if (grab != null && grab.Valid)
                {
                    hand.anchor = SwingCombatWeb.GrabPoint(grab) / 6.76f;
                    float pulse = 0.5f + 0.5f * Mathf.Sin(SwingOpponentAI.WebPullPhase * Mathf.PI * 2f);
                    hand.line.widthMultiplier = lineWidth * (TetherBase + pulse * TetherPulse);
                }
                else
                {
                    hand.line.widthMultiplier = lineWidth;
                }
                if (SwingProceduralRig.Feel5 && (grab == null || !grab.Valid) && DrawClimbStrand(hand, wrist))
                    return;
                if (hand.line.positionCount != 2) hand.line.positionCount = 2;
                hand.line.SetPosition(0, wrist);
                hand.line.SetPosition(1, hand.anchor);
                return;
            }

            hand.line.widthMultiplier = lineWidth;
            if (hand.line.positionCount != 2) hand.line.positionCount = 2;
            float progress = Mathf.Clamp01(hand.flightTime / Mathf.Max(0.001f, hand.flightTotal));
            float eased = 1f - Mathf.Pow(1f - progress, 2f);
            hand.line.SetPosition(0, wrist);
            hand.line.SetPosition(1, Vector3.Lerp(wrist, hand.anchor, eased));
        }

        // The climbing line: a hanging tail of reeled-in rope below the wrist, and
        // a thrum wave that runs up the line on each climb beat. False when neither
        // is showing.
        bool DrawClimbStrand(HandState hand, Vector3 wrist)
        {
            float dt = Mathf.Clamp(Time.deltaTime, 0f, 0.05f);
            float climbPose = rig ? rig.ClimbPoseWeight : 0f;
            float wantTail = SwingProceduralRig.TailOn && climbPose > 0.05f && !OnBody(hand) ? Mathf.Min(TailMax, hand.takenIn) : 0f;
            hand.tailLen = Mathf.MoveTowards(hand.tailLen, wantTail, dt * (wantTail > hand.tailLen ? TailOut : TailIn));

            if (rig && rig.ClimbBeats != hand.thrumBeat)
            {
                bool first = hand.thrumBeat < 0;
                hand.thrumBeat = rig.ClimbBeats;
                if (!first)
                {
                    hand.thrumT = 0f;
                    hand.thrumK = rig.ClimbBeatStrength;
                }
            }
            else
            {
                hand.thrumT += dt;
            }

            bool thrum = SwingProceduralRig.FeelThrum && hand.thrumT < ThrumFade * 6f;
            bool showTail = hand.tailLen > 0.05f;
            if (!showTail) hand.tailLive = false;
            if (!thrum && !showTail) return false;

            LineRenderer lr = hand.line;

            if (showTail)
            {
                if (hand.tail == null)
                {
                    hand.tail = new Vector3[TailLinks];
                    hand.tailWas = new Vector3[TailLinks];
                }
                float link = hand.tailLen / (TailLinks - 1);
                if (!hand.tailLive || (hand.tail[0] - wrist).sqrMagnitude > 25f)
                {
                    for (int i = 0; i < TailLinks; i++)
                        hand.tail[i] = hand.tailWas[i] = wrist + Vector3.down * (link * i);
                    hand.tailLive = true;
                }
                if (dt > 0f)
                {
                    Vector3 fall = Vector3.down * ((motor ? motor.gravity : 9.81f) * dt * dt);
                    float keep = Mathf.Exp(-TailDrag * dt);
                    hand.tail[0] = hand.tailWas[0] = wrist;
                    for (int i = 1; i < TailLinks; i++)
                    {
                        Vector3 was = hand.tail[i];
                        hand.tail[i] = was + (was - hand.tailWas[i]) * keep + fall;
                        hand.tailWas[i] = was;
                    }
                    for (int pass = 0; pass < 6; pass++)
                    {
                        for (int i = 1; i < TailLinks; i++)
                        {
                            Vector3 gap = hand.tail[i] - hand.tail[i - 1];
                            float gapLen = gap.magnitude;
                            if (gapLen < 1e-5f) continue;
                            Vector3 fix = gap * ((gapLen - link) / gapLen);
                            if (i == 1)
                            {
                                hand.tail[i] -= fix;
                            }
                            else
                            {
                                hand.tail[i] -= fix * 0.5f;
                                hand.tail[i - 1] += fix * 0.5f;
                            }
                        }
                    }
                    for (int i = 1; i < TailLinks; i++)
                    {
                        float cap = wrist.y - 0.03f * i;
                        if (hand.tail[i].y > cap) hand.tail[i].y = cap;
                    }
                }
            }

            int count = (showTail ? TailLinks - 1 : 0) + ThrumPoints + 1;
            int at = 0;
            if (lr.positionCount != count) lr.positionCount = count;
            if (showTail)
            {
                for (int i = TailLinks - 1; i >= 1; i--)
                    lr.SetPosition(at++, hand.tail[i]);
            }

            Vector3 span = hand.anchor - wrist;
            float spanLen = span.magnitude;
            Vector3 along = spanLen > 0.0001f ? span / spanLen : Vector3.up;
            Vector3 view = aimCamera ? aimCamera.transform.forward : transform.forward;
            Vector3 across = Vector3.Cross(along, view);
            if (across.sqrMagnitude < 0.0001f) across = Vector3.Cross(along, Vector3.right);
            across.Normalize();

            float amp = thrum ? ThrumAmp * hand.thrumK * Mathf.Exp(-hand.thrumT / ThrumFade) : 0f;
            float front = hand.thrumT / Mathf.Clamp(spanLen / ThrumSpeed, 0.12f, 0.35f);
            for (int i = 0; i <= ThrumPoints; i++)
            {
                float s = i / (float)ThrumPoints;
                Vector3 point = wrist + span * s;
                if (amp > 0.0001f)
                {
                    float x = (s - front) / ThrumWidth;
                    point += across * (amp * Mathf.Exp(-x * x) * Mathf.Sin(Mathf.PI * s) * Mathf.Sin(x * ThrumWaves * Mathf.PI));
                }
                lr.SetPosition(at++, point);
            }

            lr.widthMultiplier = lineWidth * (1f - ThrumTaut * (rig ? rig.ClimbEffort : 0f));
            return true;
        }
    }
}
#endif
