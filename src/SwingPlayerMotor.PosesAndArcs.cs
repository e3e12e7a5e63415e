/*
 * Exposes pose and blend values for the character animation, such as roll, bar hang, free wall
 * run, tic-tac, vault and climb arcs and flow, all read from the motor's private timers and state.
 * It also runs sitting and lying: LieOn, SitDown or TryEnterSeat set Seated and make the rigidbody
 * kinematic, TickSeat eases the body toward the seat until jump or a held push calls GetUp, and
 * GetUp restores physics and, after lying, hands the leftover tilt to LeaveTilt. ProbeObstacle
 * measures an obstacle's face, top and depth, and BeginArc turns these into arc state with hand
 * and foot targets.
 */
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingPlayerMotor : MonoBehaviour
    {
        public bool Rolling { get; private set; }
        /// <summary>
        /// Sine hump over the roll's normalized progress. It is 0 at the start and end and 1 at
        /// half of RollTime, so with RollTime 0.5 and _rollT 0.25 it gives sin(0.5π) = 1. Past
        /// RollTime the clamp holds progress at 1, and sin(π) brings it back to 0.
        /// </summary>
        public float RollBlend => Rolling ? Mathf.Sin(Mathf.Clamp01(_rollT / RollTime) * Mathf.PI) : 0f;

        /// <summary>
        /// The event is static, so one subscription hears landings from every motor instance.
        /// </summary>
        public static event System.Action<SwingPlayerMotor, float, bool> Landed;

        public void ClearFall()
        {
            _fallSpeed = 0f;
            // Both descent samples are zeroed together, so no stale difference between them
            // survives the reset.
            _descentPrev = _descentNow = 0f;
        }

        public bool BarHanging { get; private set; }
        public bool FreeWallRunning { get; private set; }
        public Vector3 FreeWallRunNormal => _fwrNormal;
        public float FreeWallRunSpeedNow => _fwrAlongNow;
        /// <summary>
        /// The lean eases in by smoothstep over the first 0.15 s of the run. At 0.075 s, S01(0.5) =
        /// 0.5 gives half of freeWallRunLeanDegrees.
        /// </summary>
        public float FreeWallRunLeanRadians => FreeWallRunning
            ? freeWallRunLeanDegrees * S01(_fwrTime / 0.15f) * Mathf.Deg2Rad
            : 0f;
        public float FreeWallRunPivotHeight => 0.85f;
        public float FreeWallRunSide => _fwrSide;
        public float BarSwingAngle => _barTheta;
        /// <summary>
        /// The hands sit 0.22 m either side of the hang point along _barRight, with the left hand
        /// on the negative side.
        /// </summary>
        public Vector3 BarHandWorld(bool left) { return _barHang + _barRight * (left ? -0.22f : 0.22f); }
        float BarSwingLength => barLength * (2f / 3f);
        /// <summary>
        /// Fades linearly from 1 to 0 over 0.3 s after _ticTacAt, so 0.15 s after it gives 0.5. A
        /// negative _ticTacAt reads as no tic-tac and gives 0.
        /// </summary>
        public float TicTacBlend => _ticTacAt < 0f ? 0f : Mathf.Clamp01(1f - (Time.time - _ticTacAt) / 0.3f);
        public Vector3 TicTacNormal { get; private set; }
        public float TicTacSide { get; private set; }
        public int TicTacChain { get; private set; }
        public float ArcHandBlend
        {
            get
            {
                // Window climbs never plant hands, and vaults use their stored _arcHand value.
                if (!Vaulting || _vaultWindow) return 0f;
                if (_arcKind == ArcKind.Vault) return _arcHand;
                float t = Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration));
                // Other arcs fade the hands in between t 0.02 and 0.17 and out between t 0.85 and
                // 1.0, so at t = 0.5 the blend is 1.
                return S01((t - 0.02f) / 0.15f) * (1f - S01((t - 0.85f) / 0.15f));
            }
        }
        // World-space hand targets: where each hand puts down on the obstacle, left and right.
        public Vector3 ArcHandWorld(bool left) { return left ? _arcHandL : _arcHandR; }
        public float ArcHandBlendFor(bool left)
        {
            // Hurdle is leg-only.
            if (_arcKind == ArcKind.Vault && _vaultStyle == VaultStyle.Hurdle) return 0f;
            // HandOver: only the hand on the take-off side plants.
            if (_arcKind == ArcKind.Vault && (_vaultStyle == VaultStyle.HandOver ))
            {
                // A positive _arcHandSide drops the left hand and a negative one drops the right
                // hand. A side of exactly 0 keeps both hands.
                if (left ? _arcHandSide > 0f : _arcHandSide < 0f) return 0f;
            }
            return ArcHandBlend;
        }
        /// <summary>
        /// During a hurdle the lead value is the side sign itself; it is 0 in every other case.
        /// </summary>
        public float ArcHurdleLead => Vaulting && !_vaultWindow && _arcKind == ArcKind.Vault && _vaultStyle == VaultStyle.Hurdle
            ? _arcHandSide
            : 0f;
        /// <summary>
        /// Non-vault arcs pitch as a sine hump that peaks at 28° halfway through _vaultDuration.
        /// </summary>
        public float ArcPitchDegrees => Vaulting && !_vaultWindow
            ? (_arcKind == ArcKind.Vault ? _arcPitch
                : Mathf.Sin(Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration)) * Mathf.PI) * 28f)
            : 0f;
        /// <summary>The side roll of the body through a vault arc, in degrees.</summary>
        public float ArcRollDegrees => Vaulting && !_vaultWindow && _arcKind == ArcKind.Vault ? _arcRoll : 0f;
        public float ArcLegLift
        {
            get
            {
                if (!Vaulting || _vaultWindow || _arcKind == ArcKind.Vault) return 0f;
                float t = Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration));
                // The legs rise between t 0.2 and 0.35 and come down between t 0.8 and 1.0. At t =
                // 0.9 this gives 1 × (1 − S01(0.5)) = 0.5.
                return S01((t - 0.2f) / 0.15f) * (1f - S01((t - 0.8f) / 0.2f));
            }
        }
        /// <summary>
        /// The legs swing to the side opposite the planted hand.
        /// </summary>
        public float ArcLegSwingSide => Vaulting && !_vaultWindow && _arcKind == ArcKind.Vault && _vaultStyle == VaultStyle.HandOver
            ? -_arcHandSide
            : 0f;
        /// <summary>
        /// Only mantles and ledge climbs count; a window climb is excluded even though it also sets
        /// Vaulting.
        /// </summary>
        bool ClimbingArc => Vaulting && !_vaultWindow && (_arcKind == ArcKind.Mantle || _arcKind == ArcKind.Ledge);
        public float ArcClimbT => ClimbingArc ? Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration)) : 0f;
        public float ArcStepLead => ClimbingArc ? _arcStepLead : 0f;
        /// <summary>
        /// The arms settle over the last 20% of the climb.
        /// </summary>
        public float ArcArmSettle => ClimbingArc ? S01((ArcClimbT - 0.8f) / 0.2f) : 0f;
        // The arc's foot targets: lead foot on top of the obstacle, trail foot against its face.
        public Vector3 ArcFootWorld(bool lead) => lead ? _arcFootLead : _arcFootTrail;
        /// <summary>
        /// Stores the final pose with the facing yaw divided out, so the carried tilt is relative
        /// to the heading rather than to the world. The blend starts at 1, and the duration is
        /// floored at 0.05 s.
        /// </summary>
        void LeaveTilt(Quaternion final, Vector3 pivotOffset, float seconds = 0.22f)
        {
            _tiltCarry = final * Quaternion.Inverse(Quaternion.Euler(0f, _facingYaw, 0f));
            _pivotCarry = pivotOffset;
            _tiltCarryBlend = 1f;
            _tiltCarryTime = Mathf.Max(0.05f, seconds);
        }
        // Every tilt keeps the hips over a fixed point: the body rolls about its pelvis rather than its ribcage.
        static Vector3 HipPivotOffset(Quaternion rot, float hipHeight)
            => Vector3.up * hipHeight - rot * (Vector3.up * 0.85f);
        /// <summary>
        /// Needs the ability-wheel flag and an input source. While the course mission runs, it
        /// counts as if free run were held.
        /// </summary>
        public bool FreeRunning => SwingAbilityWheel.FreeRunEnabled && input != null
                                   && (input.FreeRunHeld || CourseAssist);
        static bool CourseAssist => SwingCourseMission.Running;
        float RollTime => CourseAssist ? CourseRollTime : rollDuration;     // the mission shortens the corkscrew; every other use keeps its tuned time
        void FreeRunTrace(string what, bool throttle = true)
            {
                // Always record the last move for the wheel readout; the console
                // log is gated on logFreeRun and throttled to twice a second.
                if (FreeRunning)
                {
                    LastFreeRunTrace = what;
                    LastFreeRunTraceAt = Time.time;
                }
                if (!logFreeRun || !FreeRunning) return;
                if (throttle)
                {
                    // Uses unscaled time, so pausing or time scaling does not change the rate.
                    // Unthrottled calls neither wait for nor push back _freeRunLogAt.
                    if (Time.unscaledTime < _freeRunLogAt) return;
                    _freeRunLogAt = Time.unscaledTime + 0.5f;
                }
                Debug.Log("[SWING] free run · " + what);
            }

        /// <summary>
        /// Poses the body lying across the bounds b, facing the room side given by facing. It
        /// returns false only when there is no rigidbody. A near-vertical facing falls back to
        /// world forward.
        /// </summary>
        public bool LieOn(Bounds b, Vector3 facing, out Vector3 hips, out Vector3 roomward)
        {
            hips = Vector3.zero; roomward = Vector3.forward;
            if (_rb == null) return false;
            var f = facing;
            f.y = 0f;
            f = f.sqrMagnitude > 1e-4f ? f.normalized : Vector3.forward;
            // r is f turned 90° clockwise about up. For example, f = (0,0,1) gives r = (1,0,0).
            var r = new Vector3(f.z, 0f, -f.x);                                              // the couch's long axis
            // back is the half-depth of the bounds along the facing. With extents (1, 0.4, 0.5)
            // and f = (0,0,1), it is 0.5.
            float yawDeg = Mathf.Atan2(r.x, r.z) * Mathf.Rad2Deg,
                  back = Mathf.Abs(Vector3.Dot(b.extents, new Vector3(Mathf.Abs(f.x), 0f, Mathf.Abs(f.z))));
            var cushion = b.center;
            // One probe straight down in front of the couch finds the floor beside it.
            var reach = cushion + f * (back + CourseExtraReach);
            float floorY = b.min.y;
            // The probe starts 0.3 m above the bounds top and reaches 3 m. On a miss the floor
            // stays at b.min.y.
            if (Physics.Raycast(new Vector3(reach.x, b.max.y + 0.3f, reach.z), Vector3.down, out var lf, 3f, environmentMask, QueryTriggerInteraction.Ignore))
                floorY = lf.point.y;
            // The hips sit at least 0.3 m above the floor, whatever the measured seat height.
            float hipsOver = Mathf.Max(0.3f, b.max.y - floorY + LieHipsOverSeat);
            // A small nudge along the long axis and toward the room moves the hips off the exact
            // centre.
            hips = new Vector3(cushion.x, floorY + hipsOver, cushion.z) + r * 0.08f + f * 0.04f;
            roomward = f;
            // Lie flat across the seat, rolled 22° onto one side toward the room,
            // plus the hips-over-pivot offset that keeps the pelvis put through the whole pose.
            float rolled = Mathf.Atan2(r.x, r.z) * Mathf.Rad2Deg;       // couch's long axis
            // A yaw onto the long axis, then an 80° pitch forward, lays the body flat.
            var prone    = Quaternion.Euler(0f, rolled, 0f) * Quaternion.Euler(-80f, 0f, 0f); // lie FLAT across seat
            var rollU    = Quaternion.AngleAxis(LieRollDeg, r);
            // The roll direction is chosen so the rolled body's up leans toward the room side f.
            if (Vector3.Dot(rollU * Vector3.up, f) < 0f) rollU = Quaternion.AngleAxis(-LieRollDeg, r);
            _lieRot = rollU * prone;
            // With this offset, the rotated stack keeps the pelvis hipsOver above the root while
            // the root stays on the floor.
            _lieOffset = HipPivotOffset(_lieRot, hipsOver);
            var floorSpot = new Vector3(hips.x, floorY, hips.z);
            // Get-up target: on the floor in front of the couch.
            var standXZ = new Vector3(cushion.x, floorY, cushion.z) + f * (back + 0.45f);
            _lieStandPos = standXZ;
            _lieStandYaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            if (!_rb.isKinematic) { _rb.linearVelocity = Vector3.zero; }
            _rb.isKinematic = true;
            // The root goes to the floor under the hips, set on both the rigidbody and the
            // transform so the same frame sees the new position.
            _rb.position = floorSpot;
            transform.position = floorSpot;
            _seatPos = floorSpot;
            _seatYaw = yawDeg; _facingYaw = yawDeg;
            SeatDropMetres = 0f;
            Seated = true; Lying = true;
            _seatTime = 0f; _seatPushTime = 0f;
            SeatedOn = null; _seatStep = floorSpot;
            ForgetSafePosition();                            // the re-anchor must not drag the body back onto the sofa
            ResetWallChain();
            if (facingRoot) { facingRoot.rotation = _lieRot; facingRoot.localPosition = _lieOffset; } // pose the stack directly on the engage frame
            return true;
        }

        /// <summary>
        /// Public entry that seats the body on a given seat. It is refused for a null seat or
        /// rigidbody, or while already seated, airborne, climbing, vaulting, wall hopping, web wall
        /// running or flying. It also clears Lying.
        /// </summary>
        public bool SitDown(SwingSeat seat)
        {
            if (seat == null || _rb == null) return false;
            if (Seated || !Grounded || Climbing || Vaulting || WallHopping || WebWallRunning || Flying) return false;
            // Resolve is called before SeatTopY, SitPoint and FacingYaw are read.
            seat.Resolve();
            float floorY = _rb.position.y;
            if (Physics.Raycast(_rb.position + Vector3.up * 0.2f, Vector3.down, out var floor, 3f, environmentMask, QueryTriggerInteraction.Ignore))
                floorY = floor.point.y;
            // The drop is clamped to 0.15–0.8 m. A seat top 1.2 m above the floor gives 0.8, and
            // one 0.05 m above gives 0.15.
            SeatDropMetres = Mathf.Clamp(seat.SeatTopY - floorY, 0.15f, 0.8f);
            // Only XZ moves to the sit point; the height stays at the current body height.
            _seatPos = new Vector3(seat.SitPoint.x, _rb.position.y, seat.SitPoint.z);
            _seatYaw = seat.FacingYaw;
            Seated = true; Lying = false;
            _seatTime = 0f; _seatPushTime = 0f;
            SeatedOn = seat;
            _seatStep = _rb.position;
            // The height above the sit point is kept so SeatCarried can hold the same offset when
            // the seat moves.
            _seatRise = _rb.position.y - seat.SitPoint.y;
            _rb.linearVelocity = Vector3.zero;
            _rb.isKinematic = true;
            ResetWallChain();
            return true;
        }

        void TryEnterSeat()
        {
            if (Seated || !Grounded || Climbing || Vaulting || WallHopping || WebWallRunning || Flying) return;
            // Only an interact press starts this path, and only when no SwingOwnsY holder claims
            // the input.
            if (input == null || !input.InteractPressed || SwingOwnsY.Any) return;
            if (SwingLiftButton.AnyInReach(_rb.position)) return;
            float yaw = _facingYaw * Mathf.Deg2Rad;
            var fwd = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
            // Screens, light switches and lamps in reach or aim take the press first, so the seat
            // search runs only when none of them match.
            if (SwingScreen.AnyInAim(_rb.position, fwd)) return;
            if (SwingLightSwitch.AnyInReach(_rb.position, fwd)) return;
            if (SwingLamp.AnyInReach(_rb.position)) return;
            if (!SwingSeat.TryFind(_rb.position, fwd, 1.7f, out var seat)) return;
            float floorY = _rb.position.y;
            if (Physics.Raycast(_rb.position + Vector3.up * 0.2f, Vector3.down, out var floor, 3f, environmentMask, QueryTriggerInteraction.Ignore))
                floorY = floor.point.y;
            SeatDropMetres = Mathf.Clamp(seat.SeatTopY - floorY, 0.15f, 0.8f);
            _seatPos = new Vector3(seat.SitPoint.x, _rb.position.y, seat.SitPoint.z);
            _seatYaw = seat.FacingYaw;
            Seated = true;
            _seatTime = 0f; _seatPushTime = 0f;
            SeatedOn = seat;
            _seatStep = _rb.position;
            _seatRise = _rb.position.y - seat.SitPoint.y;
            _rb.linearVelocity = Vector3.zero;
            _rb.isKinematic = true;
            ResetWallChain();
        }

        void TickSeat(float dt)
        {
            _seatTime += dt;
            Grounded = true;
            // Each step covers min(1, 9·dt) of the remaining gap. At dt 0.02 that is 18%, so the
            // approach eases out.
            var step = Vector3.Lerp(_rb.position, _seatPos, Mathf.Min(1f, dt * 9f));
            _rb.MovePosition(step);
            _seatStep = step;
            // A push must exceed 0.6 without a break; any frame below 0.6 resets the timer.
            bool pushing = InputMagnitude > 0.6f;
            _seatPushTime = pushing ? _seatPushTime + dt : 0f;
            bool jump = input != null && input.JumpPressed;
            // Leaves on jump, or after a push held over 0.25 s once the body has been seated over
            // 0.4 s.
            if (!jump && !(_seatPushTime > 0.25f && _seatTime > 0.4f)) return;
            GetUp(0.75f);
        }

        public void StandUp()
        {
            if (!Seated || _rb == null) return;
            // An external stand-up uses a short 0.05 s tilt handoff when lying.
            GetUp(0.05f);
        }

        /// <summary>
        /// Follows a moving seat. It applies only when seated upright on a riding seat with a
        /// kinematic body. _seatStep takes the seat's jump and move directly, and _seatPos is
        /// retargeted with the stored rise, so TickSeat keeps easing from there.
        /// </summary>
        public void SeatCarried(SwingSeat on, Vector3 jump, Vector3 move, Vector3 sitNow)
        {
            if (!Seated || Lying || _rb == null || !_rb.isKinematic || on == null || !on.Rides) return;
            SeatedOn = on;
            _seatStep += jump + move;
            _seatPos = new Vector3(sitNow.x, sitNow.y + _seatRise, sitNow.z);
            _rb.MovePosition(_seatStep);
        }

        void GetUp(float lieEase)
        {
            Seated = false;
            SeatedOn = null;
            _rb.isKinematic = false;
            _rb.linearVelocity = Vector3.zero;
            // Clearing the jump buffer keeps a buffered press from carrying over after leaving the
            // seat.
            _jumpBuffer = 0f;
            if (Lying)
            {
                Lying = false;
                var was = _rb.position;
                _rb.position = _lieStandPos;
                transform.position = _lieStandPos;
                _facingYaw = _seatYaw = _lieStandYaw;
                // The pivot offset adds the jump from the lying spot to the stand spot. The
                // carried tilt therefore starts drawn where the body lay and blends over lieEase
                // seconds.
                LeaveTilt(_lieRot, was - _lieStandPos + _lieOffset, lieEase);
                return;
            }
            float yaw = _seatYaw * Mathf.Deg2Rad;
            // An upright exit steps 0.45 m forward along the seat's yaw. For example, a yaw of 90°
            // moves +X.
            _rb.position = _rb.position + new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw)) * 0.45f;
        }

        void TryEnterWindowClimb()
        {
            if (!Grounded || Climbing || Vaulting || WallHopping || WebWallRunning || Flying) return;
            float yaw = _facingYaw * Mathf.Deg2Rad;
            var fwd = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
            if (input == null || !(input.JumpPressed || input.InteractPressed)) return;
            // Needs a jump or interact press and an opening found within 1.5 m ahead.
            if (!SwingApartmentGlass.TryFindOpening(_rb.position, fwd, 1.5f, out var opening, out var outward, out var sillY)) return;
            _jumpBuffer = 0f;
            _arcKind = ArcKind.Window;
            _arcJumpQueued = false;
            Vaulting = true;
            _vaultWindow = true;
            _vaultOutward = outward;
            _vaultT = 0f;
            _vaultStart = _rb.position;
            _vaultCarryVel = Vector3.zero;
            // The window arc lands 0.9 m outward past the opening, 0.05 m above the sill, over a
            // fixed 0.8 s.
            _vaultLand = new Vector3(opening.x, sillY + 0.05f, opening.z) + outward * 0.9f;
            _vaultDuration = 0.8f;
            IgnoreWindowFrame(opening, outward, sillY);
            _rb.linearVelocity = Vector3.zero;
            ResetWallChain();
            var tricks = GetComponent<SwingAirTricks>();
            if (tricks != null) tricks.StartPoseClip(SwingAirPoseKind.Knees, 0.75f);
        }

        /// <summary>
        /// The hand sits on the wall: from the body toward the wall by the standoff plus 0.02 m,
        /// 1.25 m up, and ahead along the run by CourseExtraReach.
        /// </summary>
        public Vector3 WallHandWorld => _rb.position - _fwrNormal * (FreeWallRunStandoff + 0.02f) + Vector3.up * 1.25f + _fwrAlong * CourseExtraReach;

        public int FlowCount => FlowLive ? _flowCount : 0;
        public bool FlowLive => _flowCount > 0 && Time.time - _flowAt <= flowWindow;
        public float FlowLastAt => _flowAt;
        public float FlowKick => _flowAt < 0f ? 0f : Mathf.Clamp01(1f - (Time.time - _flowAt) / 0.45f);
        /// <summary>
        /// The bonus grows per beat up to flowSpeedBeats. With a per-beat value of 0.05, a cap of 4
        /// and six beats, it is 1.2.
        /// </summary>
        public float FlowSpeedBonus => FlowLive ? 1f + flowSpeedPerBeat * Mathf.Min(_flowCount, flowSpeedBeats) : 1f;
        void FlowBeat(string move)
        {
            // A gap longer than flowWindow restarts the chain, so the first beat after a lapse
            // counts as 1.
            if (Time.time - _flowAt > flowWindow) _flowCount = 0;
            _flowCount++;
            FlowLast = move;
            SwingSfx.Move(move, transform.position);
            _flowAt = Time.time;
        }

        public int VaultCombo { get; private set; }

        public VaultStyle CurrentVaultStyle => _vaultStyle;
        /// <summary>
        /// The standoff is 0.05 m past the capsule radius, or 0.49 m with no capsule.
        /// </summary>
        public float FreeWallRunStandoff => _capsule ? _capsule.radius + 0.05f : 0.49f;

        public string ArcPhase => Vaulting ? _arcPhase : "";
        /// <summary>
        /// Vaults measure distance covered, _arcSpeed × _vaultT over _arcTotal, while other arcs
        /// use the time fraction. Speed 4, 0.25 s and a total of 2 give 0.5.
        /// </summary>
        public float ArcProgress => Vaulting ? (_arcKind == ArcKind.Vault && _arcTotal > 0f
            ? Mathf.Min(1f, _arcSpeed * _vaultT / _arcTotal) : Mathf.Clamp01(_vaultT / Mathf.Max(0.01f, _vaultDuration))) : 0f;
        public float ArcElapsed => Vaulting ? _vaultT : 0f;
        public float ArcPlannedDuration => Vaulting ? _vaultDuration : 0f;
        public float ArcSpeed => _arcSpeed;
        public string ArcObstacle => _arcObstacle;
        public float ArcObstacleHeight => _arcObstacleH;
        public Vector3 ArcTravel => _arcDir;
        public float ArcEntrySpeed => _arcEntrySpeed;
        /// <summary>
        /// A smoothstep on a clamped input: S01(0.25) = 0.15625 and S01(0.5) = 0.5.
        /// </summary>
        static float S01(float t) { t = Mathf.Clamp01(t); return t * t * (3f - 2f * t); }

        // One obstacle probe: a capsule sweep finds the face, the top comes from the collider's bounds or,
        // below the ceiling, from a sphere dropped past the face under any lid; the depth walks the top in steps.
        bool ProbeObstacle(Vector3 root, Vector3 dir, float reach, float lowY, float highY, float ceiling,
            out RaycastHit hit, out float topY, out float depth)
        {
            // If the first depth step already finds no top, depth stays at 0.06.
            topY = 0f; depth = 0.06f;
            var low = root + Vector3.up * (lowY + 0.25f);
            var high = root + Vector3.up * (highY - 0.25f);
            // A 0.25 m capsule spans the band from lowY to highY above the root, with its ends
            // pulled in by the radius.
            if (!Physics.CapsuleCast(low, high, 0.25f, dir, out hit, reach, environmentMask, QueryTriggerInteraction.Ignore)) return false;
            // A zero point marks a sweep that began overlapping. A normal steeper than 0.6 in y is
            // a floor or ceiling, not a face.
            if (hit.point == Vector3.zero || Mathf.Abs(hit.normal.y) > 0.6f) return false;
            // A collider reaching the ceiling or higher takes its bounds top as the top.
            if (hit.collider.bounds.max.y >= ceiling) topY = hit.collider.bounds.max.y;
            else
            {
                float cap = ceiling;
                if (Physics.Raycast(hit.point - dir * 0.06f + Vector3.up * 0.05f, Vector3.up, out var lid,
                        Mathf.Max(0.1f, ceiling - hit.point.y), environmentMask, QueryTriggerInteraction.Ignore))
                    cap = Mathf.Min(cap, lid.point.y - 0.12f);
                var drop = new Vector3(hit.point.x, cap, hit.point.z) + dir * 0.04f;
                // A sphere drops just past the face down to 0.05 m above the root. On a miss, the
                // bounds top capped by cap is used.
                topY = Physics.SphereCast(drop, 0.1f, Vector3.down, out var top, Mathf.Max(0.05f, cap - (root.y + 0.05f)),
                        environmentMask, QueryTriggerInteraction.Ignore)
                    ? top.point.y
                    : Mathf.Min(hit.collider.bounds.max.y, cap);
            }
            // The probe walks inward in 0.15 m steps up to 1.8 m, casting 0.45 m down from 0.2 m
            // above the top, and stops at the first gap. A top ending near 0.5 m past the face
            // gives a depth of 0.45.
            for (float step = 0.15f; step <= 1.8f; step += 0.15f)
            {
                var p = hit.point + dir * step;
                if (!Physics.Raycast(new Vector3(p.x, topY + 0.2f, p.z), Vector3.down, 0.45f, environmentMask, QueryTriggerInteraction.Ignore))
                    break;
                depth = step;
            }
            return true;
        }

        void BeginArc(ArcKind kind, Vector3 from, Vector3 to, Vector3 carry, float hump, float duration,
            Vector3 face, Vector3 dir, float topY, float depth, bool tuck = true)
        {
            _arcKind = kind;
            _arcDir = dir;
            _arcJumpQueued = false;
            _aCommitted = false;
            _aHold = 0f;
            if (kind != ArcKind.Vault)
            {
                // Non-vault arcs record how far along dir the face lies and the horizontal span of
                // the move; vaults skip this step.
                _arcFaceX = Vector3.Dot(face - from, dir);
                _arcTotal = Vector3.Distance(new Vector3(from.x, 0f, from.z), new Vector3(to.x, 0f, to.z));
            }
            var side = Vector3.Cross(Vector3.up, dir);
            // A vault grips half the depth in, at most 0.15 m, so a depth of 0.2 gives 0.1. Other
            // arcs grip 0.12 m past the face.
            var grip = face + dir * (kind == ArcKind.Vault ? Mathf.Min(depth * 0.5f, 0.15f) : 0.12f);
            grip.y = topY + 0.02f;
            // The hands are set 0.24 m to either side of the grip point.
            _arcHandL = grip - side * 0.24f;
            _arcHandR = grip + side * 0.24f;
            if (kind == ArcKind.Mantle || kind == ArcKind.Ledge)
            {
                // The lead side flips on every climb, so successive climbs alternate feet.
                _arcStepLead = -_arcStepLead;
                _arcFootLead = face + dir * 0.22f + side * (_arcStepLead * 0.16f);
                _arcFootLead.y = topY + 0.02f;
                _arcFootTrail = face - dir * 0.1f - side * (_arcStepLead * 0.16f);
                // The trail foot stays at least 0.25 m above the start height and no lower than
                // 0.65 m under the top.
                _arcFootTrail.y = Mathf.Max(from.y + 0.25f, topY - 0.65f);
            }
            Vaulting = true;
            _vaultWindow = false;
            _vaultT = 0f;
            _vaultStart = from;
            _vaultLand = to;
            _vaultCarryVel = carry;
            _vaultHump = hump;
            _vaultDuration = duration;
            // The arc drives the position from here on, so velocity, the jump buffer and coyote
            // time are cleared and none of them carries into it.
            _rb.linearVelocity = Vector3.zero;
            _jumpBuffer = 0f;
            _coyote = 0f;
            ResetWallChain();
            if (tuck)
            {
                var tricks = GetComponent<SwingAirTricks>();
                // The knee tuck lasts 95% of the arc's duration.
                if (tricks != null) tricks.StartPoseClip(SwingAirPoseKind.Knees, duration * 0.95f);
            }
        }

        /// <summary>
        /// The contact bell and exit reach apply only to true vault arcs; all other arcs read 0.
        /// </summary>
        public float ArcContactBell => Vaulting && !_vaultWindow && _arcKind == ArcKind.Vault ? _arcBell : 0f;
        public float ArcExitReach => Vaulting && !_vaultWindow && _arcKind == ArcKind.Vault ? _arcReach : 0f;
    }
}
