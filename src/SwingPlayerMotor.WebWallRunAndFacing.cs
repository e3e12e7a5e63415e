/*
 * Runs the motor's web wall-run mode and sets the body's facing each update. TryEnterWebWallRun
 * probes for a near-vertical wall in the travel direction, and BeginWebWallRun stores that wall's
 * flattened normal and a starting run angle. Each tick, TickWebWallRun refreshes WebRunNormal from
 * contact and keeps a grace timer running. It then tries a roof mantle or a jump kick-off, and
 * otherwise rewrites the rigidbody velocity inside the wall plane. ExitClimb and ExitWebWallRun
 * clear mode state so that climbing and the web run do not overlap. UpdateFacing walks a priority
 * chain of states where the first match writes `_facingYaw` and facingRoot's rotation and offset,
 * and later steps can still override the yaw.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    public sealed partial class SwingPlayerMotor : MonoBehaviour
    {
        /// <summary>
        /// surfaceNormal points out of the wall. The ray starts 2 above the body root and reaches
        /// 2.6 down, so any roof found lies between 2 above and 0.6 below the root. It must also
        /// lie no lower than CourseExtraReach below it.
        /// </summary>
        private bool TryMantleRoofFrom(Vector3 surfaceNormal)
        {
            // The probe starts past the wall face (radius plus 0.25 behind the contact plane)
            // and raised, so the downward ray lands on the roof top rather than the wall itself.
            Vector3 probe = _rb.position - surfaceNormal * (_capsule.radius + 0.25f) + Vector3.up * 2f;
            if (!Physics.Raycast(probe, Vector3.down, out RaycastHit roof, 2.6f, environmentMask,
                                 QueryTriggerInteraction.Ignore))
                return false;
            // Rejects a hit steeper than maxGroundSlope, so the mantle only lands on walkable
            // tops.
            if (Vector3.Angle(roof.normal, Vector3.up) > maxGroundSlope)
                return false;
            if (roof.point.y < _rb.position.y - CourseExtraReach)
                return false;

            SnapFeetRootToSurface(roof.point.y);
            // Vertical speed is dropped and a push into the roof is added, capped at 3.5. For
            // example, with a runSpeed of 6 the push is 3.5, and with 2 it is 2.
            Vector3 vel = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
            vel += -surfaceNormal * Mathf.Min(runSpeed, 3.5f);
            _rb.linearVelocity = vel;
            // The motor ends up grounded with its wall chain and climb state cleared, so the
            // caller only has to end its own mode.
            Grounded = true;
            ResetWallChain();
            ExitClimb();
            return true;
        }

        /// <summary>
        /// Clears every climb field together, including the wall-gather accumulators, so a later
        /// climb starts from zero. BeginWebWallRun and the mantle both call it.
        /// </summary>
        private void ExitClimb()
        {
            Climbing = false;
            _climbBoxSet = false;
            _climbMove = Vector3.zero;
            ClimbIntent = Vector3.zero;
            _climbGrace = 0f;
            _wallGather = 0f;
            _wallGatherTotal = 0f;
        }

        private float WebRunIntent()
        {
            // With no input component the intent is 0, so TryEnterWebWallRun always fails and the
            // run's grace check sees no push.
            if (!input) return 0f;
            // Stick length is clamped to 1, so a diagonal stick past the unit circle counts as
            // full push.
            return Mathf.Clamp01(input.Move.magnitude);
        }

        /// <summary>
        /// A piecewise curve that reaches exactly webWallWalkSpeed at the zone edge from both
        /// sides. For example, with zone 0.5, walk 3 and run 9: a push of 0.25 gives 0.5^1.35×3 ≈
        /// 1.18, and a push of 0.75 gives 3 + 0.5^1.7×6 ≈ 4.85.
        /// </summary>
        private float WebWallSpeedFor(float push)
        {
            float p = Mathf.Clamp01(push);
            // Clamping the zone keeps both divisors at 0.05 or more.
            float zone = Mathf.Clamp(webWallWalkZone, 0.05f, 0.95f);
            if (p <= zone)
                return Mathf.Pow(p / zone, 1.35f) * webWallWalkSpeed;
            float runT = (p - zone) / (1f - zone);
            return webWallWalkSpeed + Mathf.Pow(runT, 1.7f) * Mathf.Max(0f, webWallRunSpeed - webWallWalkSpeed);
        }

        private float WebWallSpeedBoosted(float push)
        {
            return WebWallSpeedFor(push) * SpeedBoost;
        }

        /// <summary>
        /// Entry needs an attached web, being airborne, no hop or detach lock, and stick push above
        /// 0.1; the wall is probed from chest height in the travel direction.
        /// </summary>
        private bool TryEnterWebWallRun()
        {
            if (!webs || !webs.HasAttachedWeb)
                return false;
            if (Grounded)
                return false;
            if (WallHopping || _wallDetachLock > 0f)
                return false;
            if (WebRunIntent() <= 0.1f)
                return false;

            Vector3 chest = _rb.position + Vector3.up * (_capsule.height * 0.52f);
            Vector3 flatVel = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
            // Horizontal speed above 0.5 (squared 0.25) picks the probe direction from velocity;
            // otherwise the wish direction is used.
            Vector3 dir = flatVel.sqrMagnitude > 0.25f ? flatVel.normalized : WishDirection;
            if (dir.sqrMagnitude < 0.01f)
                return false;
            if (!Physics.SphereCast(chest, _capsule.radius * 0.72f, dir, out RaycastHit hit, wallProbeDistance,
                                    environmentMask, QueryTriggerInteraction.Ignore))
                return false;
            // An |y| limit of 0.38 accepts walls within about 22° of vertical. The tick later
            // allows 0.42, so contact is a little easier to keep than to gain.
            if (Mathf.Abs(hit.normal.y) > 0.38f)
                return false;
            // A zero-length result from normalizing fails the sqrMagnitude test below, which
            // rejects degenerate hits.
            Vector3 normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
            if (normal.sqrMagnitude < 0.5f)
                return false;

            BeginWebWallRun(normal);
            return true;
        }

        private void BeginWebWallRun(Vector3 normal)
        {
            WebWallRunning = true;
            WebRunNormal = normal;
            _webRunGrace = webRunGraceTime;
            Grounded = false;

            // Angle 0 means straight up the wall, and sideways stick turns it by webWallRunSteer.
            // Below a 0.06 deadzone the previous `_webRunAngle` is kept.
            Vector2 stick = input ? input.Move : Vector2.zero;
            float stickMag = stick.magnitude;
            if (stickMag > 0.06f)
                _webRunAngle = Mathf.Atan2(-(stick.x / stickMag) * webWallRunSteer, stick.y / stickMag);

            if (!SwingAbilityWheel.WebsEnabled)
            {
                // Without webs the run goes along the wall, the way he was already travelling.
                Vector3 flatVel = Vector3.ProjectOnPlane(_rb.linearVelocity, Vector3.up);
                // along is horizontal and lies in the wall. The sign of the current velocity along
                // it picks ±90°, and a tie of exactly zero picks +1.
                Vector3 along = Vector3.Cross(Vector3.up, normal);
                float side = Vector3.Dot(flatVel, along) >= 0f ? 1f : -1f;
                _webRunAngle = side * Mathf.PI * 0.5f;
            }
            // ExitClimb runs last, after the run state is set, so no climb fields carry into the
            // run.
            ExitClimb();
        }

        private void TickWebWallRun(float dt)
        {
            Vector3 chest = _rb.position + Vector3.up * (_capsule.height * 0.52f);
            // Casts back into the wall from chest height. It reaches 0.3 further than the entry
            // probe, so small gaps do not drop contact.
            bool wallContact = Physics.SphereCast(chest, _capsule.radius * CourseArcCarry, -WebRunNormal,
                                                  out RaycastHit contact, wallProbeDistance + 0.3f, environmentMask,
                                                  QueryTriggerInteraction.Ignore) &&
                               Mathf.Abs(contact.normal.y) <= 0.42f;
            if (wallContact)
            {
                Vector3 contactNormal = new Vector3(contact.normal.x, 0f, contact.normal.z).normalized;
                // A contact turned more than about 23° from the current normal (dot ≤ 0.92) counts
                // as no contact. Otherwise the normal eases toward it at 16/s, and at dt ≥ 1/16 it
                // snaps fully.
                if (contactNormal.sqrMagnitude < 0.5f || Vector3.Dot(contactNormal, WebRunNormal) <= 0.92f)
                    wallContact = false;
                else
                    WebRunNormal = Vector3.Slerp(WebRunNormal, contactNormal,
                                                 Mathf.Clamp01(dt * 16f)).normalized;
            }

            float intent = WebRunIntent();
            float planeSpeed = WebRunPlaneSpeed;
            bool boosted = SpeedBoost > 1f;
            bool liveMechanic = boosted ||
                                webs && webs.HasAttachedWeb;
            // When boosted, only contact and in-plane speed above
            // webWallStickySpeed×speedWallHoldSpeed refresh the grace. When not boosted, the run
            // also needs an attached web, plus either stick push over 0.04 or a speed under 1.6×
            // the sticky speed.
            if (boosted
                    ? wallContact && planeSpeed > webWallStickySpeed * speedWallHoldSpeed
                    : wallContact && liveMechanic &&
                      (intent > 0.04f || planeSpeed < webWallStickySpeed * 1.6f))
            {
                _webRunGrace = webRunGraceTime;
            }
            else
            {
                // Failing those conditions only drains the grace, so the run survives brief losses
                // up to webRunGraceTime.
                _webRunGrace = Mathf.Max(0f, _webRunGrace - dt);
                if (_webRunGrace <= 0f)
                {
                    ExitWebWallRun();
                    return;
                }
            }

            // The mantle is tried before the jump, so a reachable roof wins over a kick-off in the
            // same tick.
            if (TryMantleRoofFrom(WebRunNormal))
            {
                ExitWebWallRun();
                return;
            }

            // A kick-off returns before the velocity code, so this step's wall velocity is not
            // applied over the jump.
            if (_jumpBuffer > 0f)
            {
                WebWallKickOff();
                return;
            }

            // Despite its name, wallUp is horizontal and lies along the wall. Forward stick maps
            // to world up, and sideways stick maps along the wall scaled by webWallRunSteer.
            Vector3 wallUp = Vector3.Cross(WebRunNormal, Vector3.up).normalized;
            Vector2 stick = input ? input.Move : Vector2.zero;
            Vector3 steer = Vector3.up * stick.y + wallUp * (stick.x * webWallRunSteer);
            // Dividing by the clamped length makes steer unit length when its raw length is at
            // most 1. steerMag then acts as the throttle on the target speed.
            float steerMag = Mathf.Clamp01(steer.magnitude);
            if (steerMag > 0.001f)
                steer /= steerMag;

            Vector3 planeVel = _rb.linearVelocity;
            // These are the in-plane velocity components in source units: r0 along the wall and
            // rUp vertical. The component along the normal is left out of rSpeed.
            float r0 = Vector3.Dot(planeVel, wallUp) * SourceUnitsPerMetre;
            float rUp = planeVel.y * SourceUnitsPerMetre;
            float rSpeed = Mathf.Sqrt(r0 * r0 + rUp * rUp);
            float rStickySU = webWallStickySpeed * SourceUnitsPerMetre;
            // `_stickyK` is 1 at or below the sticky speed and falls linearly to 0 at twice that
            // speed. For example, an rSpeed of 1.5× rStickySU gives 0.5.
            _stickyK = Mathf.Clamp01(1f - (rSpeed - rStickySU) / Mathf.Max(1f, rStickySU));
            float rSlideSU = webWallSlideSpeed * SourceUnitsPerMetre;
            // Ramps from 0 at the slide speed to 1 at the slide speed plus max(8, 0.45×slide)
            // source units. `_wallSlideAmt` then eases toward it at 6/s.
            float targetSlide = Mathf.Clamp01((rSpeed - rSlideSU) / Mathf.Max(8f, rSlideSU * 0.45f));
            _wallSlideAmt += (targetSlide - _wallSlideAmt) * Mathf.Min(1f, dt * 6f);

            float targetAngle = 0f;
            // The angle only moves with stick push or with in-plane speed above 14 source units.
            // Above 18 it tracks the velocity direction; at or below, it tracks the stick, and
            // with no steer the stick target is straight up.
            if (intent > 0.06f || rSpeed > 14f)
            {
                float sx = steerMag > 0.0001f ? stick.x / Mathf.Max(0.0001f, stick.magnitude) : 0f;
                float sz = steerMag > 0.0001f ? stick.y / Mathf.Max(0.0001f, stick.magnitude) : 1f;
                float targetAbs = rSpeed > 18f ? Mathf.Atan2(-r0, rUp) : Mathf.Atan2(-sx * webWallRunSteer, sz);
                // DeltaAngle gives the shortest signed turn. targetAngle ends up holding this
                // step's change rather than an absolute angle, and it drives the bank below.
                targetAngle = Mathf.DeltaAngle(_webRunAngle * Mathf.Rad2Deg, targetAbs * Mathf.Rad2Deg)
                              * Mathf.Deg2Rad * Mathf.Min(1f, dt * webWallRunResponse);
                _webRunAngle += targetAngle;
            }

            Vector3 accelSource = -Acceleration * SourceUnitsPerMetre;
            float yawRad = _facingYaw * Mathf.Deg2Rad;
            // Projects the negated acceleration onto the body's local sideways axis using the
            // facing yaw, scaled by webWallInertia.
            float localX = (accelSource.x * Mathf.Cos(yawRad) - accelSource.z * Mathf.Sin(yawRad)) * 0.00024f * webWallInertia;
            // The bank is the turn rate (change ÷ dt × 0.09) damped by stickiness, plus the
            // inertia term, limited to ±0.58 rad (about 33°), then eased at 6/s.
            float targetBank = Mathf.Clamp(targetAngle / Mathf.Max(dt, 0.0001f) * 0.09f * (1f - _stickyK) + localX,
                                           -0.58f, 0.58f);
            _webRunBank += (targetBank - _webRunBank) * Mathf.Min(1f, dt * 6f);

            // The throttle rises at 1.8/s and falls at 9/s. At dt 0.02 it closes 3.6% of the gap
            // when speeding up and 18% when easing off.
            float tau = intent < _throttle ? 9f : 1.8f;
            _throttle += (intent - _throttle) * Mathf.Min(1f, dt * tau);
            float speed = WebWallSpeedBoosted(_throttle);

            Vector3 vel = _rb.linearVelocity;
            float into = Vector3.Dot(vel, -WebRunNormal);
            // Velocity into the wall is cancelled and part of it is redirected along the wall. For
            // example, into = 4 with an impact keep of 0.5 adds 2 in the current along-wall
            // direction. With no along-wall motion nothing is redirected.
            if (into > 0f)
            {
                vel += WebRunNormal * into;
                Vector3 along = Vector3.ProjectOnPlane(vel, WebRunNormal);
                if (along.sqrMagnitude > 0.0001f)
                    vel += along.normalized * (into * (boosted ? speedWallImpactKeep : webWallImpactKeep));
            }

            // Below the sticky speed the lighter webWallGravity applies; above it, the fast
            // gravity applies, with a separate value when boosted.
            float localGravity = planeSpeed < webWallStickySpeed ? webWallGravity
                : boosted ? speedWallGravityFast : webWallGravityFast;
            // In ground-like mode the gravity pulls into the wall instead of down, and upward
            // in-plane speed is removed below.
            if (WallRunGroundLike)
                vel -= WebRunNormal * (gravity * localGravity * dt);
            else
                vel.y -= gravity * localGravity * dt;

            Vector3 planeVelocity = Vector3.ProjectOnPlane(vel, WebRunNormal);
            if (WallRunGroundLike && planeVelocity.y > 0f)
            {
                vel -= Vector3.up * planeVelocity.y;
                planeVelocity.y = 0f;
            }

            if (steerMag > 0.04f)
            {
                Vector3 target = steer * (speed * steerMag);
                float wallGate = webWallRunSpeed * SpeedBoost;
                // Above the run-speed gate the velocity is only turned, by at most webWallCarve×dt
                // radians with its length unchanged, and then bled. Below the gate it approaches
                // the steer target exponentially.
                if (planeVelocity.magnitude > wallGate && target.sqrMagnitude > 0.0001f)
                {
                    planeVelocity = Vector3.RotateTowards(planeVelocity, target,
                                                          webWallCarve * dt, 0f);
                    planeVelocity *= Mathf.Max(0f, 1f - (boosted ? speedWallCarveBleed : webWallCarveBleed) * dt);
                }
                else
                {
                    Vector3 next = Vector3.Lerp(planeVelocity, target, 1f - Mathf.Exp(-webWallRunResponse * dt));
                    if (boosted)
                    {
                        // When boosted, steering keeps the larger of the old and new speeds, so
                        // turning never slows a boosted run.
                        float keep = Mathf.Max(planeVelocity.magnitude, next.magnitude);
                        planeVelocity = next.sqrMagnitude > 1e-8f ? next.normalized * keep : planeVelocity;
                    }
                    else
                    {
                        planeVelocity = next;
                    }
                }
            }
            else
            {
                // With no steer, in-plane velocity decays toward zero at the webWallRunRelease
                // rate.
                planeVelocity = Vector3.Lerp(planeVelocity, Vector3.zero,
                                             1f - Mathf.Exp(-webWallRunRelease * dt));
            }

            // The normal component of vel is put back unchanged, and the stick force presses into
            // the wall as an acceleration.
            _rb.linearVelocity = planeVelocity + WebRunNormal * Vector3.Dot(vel, WebRunNormal);
            _rb.AddForce(-WebRunNormal * wallStickAcceleration, ForceMode.Acceleration);
            Grounded = false;
            Climbing = false;
        }

        private void WebWallKickOff()
        {
            Vector3 normal = WebRunNormal;
            // A degenerate normal ends the run without a jump.
            if (normal.sqrMagnitude < 0.5f)
            {
                ExitWebWallRun();
                return;
            }
            normal.Normalize();

            if (webs)
                webs.ReleaseBoth(applyReleaseBoost: false);

            // Speed away from the wall is raised to this value but never lowered. For example,
            // climbJump 8, push 0.6 and distance 1 give 4.8, so a current 1 gains 3.8.
            float normalSpeed = climbJump * wallHoldDetachPush * webWallJumpDistance;
            Vector3 vel = _rb.linearVelocity;
            float towardWall = vel.x * normal.x + vel.z * normal.z;
            if (towardWall < normalSpeed)
            {
                float add = normalSpeed - towardWall;
                vel.x += normal.x * add;
                vel.z += normal.z * add;
            }
            // Vertical speed gets a floor that grows with jump distance. With climbJump 8 and a
            // distance of 1 the floor is 5.28.
            vel.y = Mathf.Max(vel.y, climbJump * (0.66f + 0.08f * (webWallJumpDistance - 1f)));
            _rb.linearVelocity = vel;
            Grounded = false;
            // Clearing the buffer stops a repeat kick-off. The 0.72 detach lock blocks
            // TryEnterWebWallRun from grabbing the same wall again at once.
            _jumpBuffer = 0f;
            _wallDetachLock = 0.72f;
            ResetWallChain();
            ExitWebWallRun();
        }

        private void ExitWebWallRun()
        {
            // WebRunNormal and `_webRunAngle` are left as they are; only the flag and the grace
            // are cleared.
            WebWallRunning = false;
            _webRunGrace = 0f;
        }

        private void UpdateFacing(float dt)
        {
            if (!facingRoot) return;
            // Each branch returns, so the first matching state decides the pose alone. Lying snaps
            // straight to stored seat values, while sitting eases the yaw at 10/s.
            if (Seated && Lying)
            {
                _facingYaw = _seatYaw;
                facingRoot.rotation = _lieRot;
                facingRoot.localPosition = _lieOffset;
                return;
            }
            if (Seated)
            {
                _facingYaw = Mathf.LerpAngle(_facingYaw, _seatYaw, Mathf.Min(1f, dt * 10f));
                facingRoot.rotation = Quaternion.Euler(0f, _facingYaw, 0f);
                return;
            }
            if (Vaulting && !_vaultWindow)
            {
                // Face his travel.
                Vector3 travel = _vaultLand - _vaultStart;
                travel.y = 0f;
                // If start and landing nearly coincide, the previous yaw is kept. Only the Vault
                // arc kind gets a hip-pivot offset.
                if (travel.sqrMagnitude > 1e-4f)
                    _facingYaw = Mathf.Atan2(travel.x, travel.z) * Mathf.Rad2Deg;
                Quaternion rotation = Quaternion.Euler(0f, _facingYaw, 0f) *
                                      Quaternion.Euler(ArcPitchDegrees, 0f, ArcRollDegrees);
                Vector3 offset = _arcKind == ArcKind.Vault
                    ? HipPivotOffset(rotation, ArcCoM) : Vector3.zero;
                facingRoot.rotation = rotation;
                facingRoot.localPosition = offset;
                LeaveTilt(rotation, offset, 0.22f);
                return;
            }
            if (Rolling)
            {
                _facingYaw = Mathf.Atan2(_rollDir.x, _rollDir.z) * Mathf.Rad2Deg;
                // Pitch makes a full 360° turn over RollTime. The pivot height dips by
                // sin(pπ)×CourseExtraReach, which is deepest halfway through the roll.
                float p = Mathf.Clamp01(_rollT / RollTime);
                Quaternion rotation = Quaternion.Euler(0f, _facingYaw, 0f) *
                                      Quaternion.Euler(S01(p) * 360f, 0f, 0f);
                Vector3 offset = HipPivotOffset(rotation, ArcCoM - Mathf.Sin(p * Mathf.PI) * CourseExtraReach);
                facingRoot.rotation = rotation;
                facingRoot.localPosition = offset;
                LeaveTilt(rotation, offset, 0.22f);
                return;
            }
            if (BarHanging)
            {
                // Tip with the pendulum, his face toward the swing.
                _facingYaw = Mathf.Atan2(_barSwingDir.x, _barSwingDir.z) * Mathf.Rad2Deg;
                // The body's up vector is tilted by `_barTheta` away from the swing direction, so
                // the head leans opposite the swing.
                Vector3 up = Vector3.up * Mathf.Cos(_barTheta) - _barSwingDir * Mathf.Sin(_barTheta);
                Quaternion here = Quaternion.Euler(0f, _facingYaw, 0f);
                Quaternion rot = Quaternion.FromToRotation(Vector3.up, up) * here;
                // The pendulum tilt eases in over 0.2 s after grabbing the bar.
                rot = Quaternion.Slerp(here, rot, S01(_barTime / 0.2f));
                facingRoot.rotation = rot;
                facingRoot.localPosition = Vector3.zero;
                LeaveTilt(rot, Vector3.zero, 0.22f);
                return;
            }
            if (FreeWallRunning)
            {
                _facingYaw = Mathf.Atan2(_fwrAlong.x, _fwrAlong.z) * Mathf.Rad2Deg;
                // The lean is a roll about the along-wall axis: side × freeWallRunLeanDegrees,
                // ramped in over `_fwrTime` / 0.2.
                Quaternion rot = Quaternion.AngleAxis(_fwrSide * freeWallRunLeanDegrees *
                                                      S01(_fwrTime / 0.2f), _fwrAlong) *
                                 Quaternion.Euler(0f, _facingYaw, 0f);
                Vector3 offset = HipPivotOffset(rot, ArcCoM);
                facingRoot.rotation = rot;
                facingRoot.localPosition = offset;
                LeaveTilt(rot, offset, 0.22f);
                return;
            }
            if (WallRunOwnsVelocity)
            {
                // Face travel; a clinging slide with no travel faces along the wall.
                Vector3 v = _rb.linearVelocity;
                v.y = 0f;
                // Flat speed above 0.5 (squared 0.25) sets the facing from travel.
                if (v.sqrMagnitude > 0.25f)
                    _facingYaw = Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
                else if (_slide != null && _slide.WallAxis.sqrMagnitude > 1e-4f)
                {
                    // A stationary cling has no tangential velocity, so follow the wall's axis instead.
                    Vector3 along = _slide.WallAxis;
                    along.y = 0f;
                    if (along.sqrMagnitude > 1e-4f)
                        _facingYaw = Mathf.Atan2(along.x, along.z) * Mathf.Rad2Deg;
                }
                facingRoot.rotation = Quaternion.Euler(0f, _facingYaw, 0f);
                return;
            }
            if (_flightPoseBlend > 0.001f)
            {
                // While not Flying but the blend is still above 0.001, the current yaw is held.
                // While Flying, the yaw leans toward the flat path once horizontal speed exceeds
                // 2.
                if (Flying)
                {
                    float baseYaw = _flightYawDeg;
                    Vector3 flightVel = _rb != null ? _rb.linearVelocity : Vector3.zero;
                    Vector3 path = new Vector3(flightVel.x, 0f, flightVel.z);
                    if (flightFacingFollowsPath > 0.001f && path.sqrMagnitude > 4f)
                    {
                        float pathYaw = Mathf.Atan2(path.x, path.z) * Mathf.Rad2Deg;
                        baseYaw = Mathf.LerpAngle(baseYaw, pathYaw, flightFacingFollowsPath);
                    }

                    _facingYaw = baseYaw;
                }
                facingRoot.rotation = Quaternion.Euler(0f, _facingYaw, 0f);
                return;
            }
            // A face-off from cover squares his legs too.
            if (SwingCover.FacingOverride(out float squareYaw))
            {
                _facingYaw = squareYaw;
                facingRoot.rotation = Quaternion.Euler(0f, _facingYaw, 0f);
                facingRoot.localPosition = Vector3.zero;
                return;
            }
            Vector3 face = Vector3.zero;
            bool gunnerTurns = false;
            // The SwingGunner lookup is cached, so GetComponent only runs again while the result
            // stays null.
            if (_gunner == null)
                _gunner = GetComponent<SwingGunner>();
            // While on a wall the facing follows the wall, not the wish.
            if (WebWallRunning)
                face = -WebRunNormal;
            else if (Climbing || WallHopping)
                face = -ClimbNormal;
            else if (_gunner != null && _gunner.AimBlend > 0.05f && SwingAbilityWheel.GunnerEnabled)
            {
                Vector3 cf = movementCamera ? movementCamera.transform.forward : facingRoot.forward;
                cf.y = 0f;
                if (cf.sqrMagnitude > 1e-4f)
                {
                    float target = Mathf.Atan2(cf.x, cf.z) * Mathf.Rad2Deg;
                    // Turns toward the camera at rate 30.8. At dt 0.016 that closes about 39% of
                    // the gap per frame, and gunnerTurns skips the generic facing step below.
                    _facingYaw = Mathf.LerpAngle(_facingYaw, target, 1f - Mathf.Exp(-30.8f * dt));
                    gunnerTurns = true;
                }
            }
            else if (_combat != null && _combat.FightStance > 0.05f && Grounded)
            {
                // Face the crosshair while his fists are up, and square his stance to the line
                // he's drawn — southpaw mirrors it.
                Vector3 cf = movementCamera ? movementCamera.transform.forward : facingRoot.forward;
                cf.y = 0f;
                if (cf.sqrMagnitude > 1e-4f)
                {
                    bool jabbing = _combat.Active && _combat.ComboKind == SwingCombat.Kind.Jab;
                    // Offsets the facing from the crosshair by about 30° (or about 9° while
                    // jabbing), scaled by stance strength and mirrored for southpaw.
                    float squareOff = jabbing ? -0.156f : -0.52f;
                    float target = Mathf.Atan2(cf.x, cf.z) * Mathf.Rad2Deg
                                   + squareOff * Mathf.Rad2Deg * _combat.FightStance
                                   * (_combat.Southpaw ? 1f : -1f);
                    _facingYaw = Mathf.LerpAngle(_facingYaw, target, 1f - Mathf.Exp(-30.8f * dt));
                    gunnerTurns = true;
                }
            }
            else if (WishDirection.sqrMagnitude > 0.06f) face = WishDirection;
            else
            {
                Vector3 v = new Vector3(_rb.linearVelocity.x, 0f, _rb.linearVelocity.z);
                if (v.sqrMagnitude > 1f) face = v.normalized;
            }
            if (!gunnerTurns && face.sqrMagnitude > .01f)
            {
                float targetYaw = Mathf.Atan2(face.x, face.z) * Mathf.Rad2Deg;
                // Clinging snaps straight to the wall's direction.
                bool clinging = Climbing || WallHopping || WebWallRunning;
                // Clinging snaps, while other cases close the gap at rate 22.
                _facingYaw = clinging
                    ? targetYaw
                    : Mathf.LerpAngle(_facingYaw, targetYaw, 1f - Mathf.Exp(-22f * dt));
            }
            if (_combat == null)
                _combat = GetComponent<SwingCombat>();
            // The combat override runs after every choice above, so it always wins over them.
            if (_combat != null && _combat.FacingOverride)
                _facingYaw = _combat.FacingOverrideYaw;

            // First person: the neck takes only so much yaw; past that the body turns to take up the rest.
            if (firstPersonNeckLimit && _gunnerForNeck == null)
                _gunnerForNeck = GetComponent<SwingGunner>();
            bool modalFace = Climbing || WallHopping || WebWallRunning;
            if (firstPersonNeckLimit && _gunnerForNeck != null &&
                (_gunnerForNeck.FirstPersonActive || SwingCameraRig.PlainFirstPerson) &&
                !Flying && !modalFace &&
                (_combat == null || !_combat.FacingOverride) &&
                _gunnerForNeck.aimCamera != null)
            {
                float viewYaw = _gunnerForNeck.aimCamera.transform.eulerAngles.y;
                float neckDelta = Mathf.DeltaAngle(_facingYaw, viewYaw);
                // Only yaw beyond the smaller of the neck limit and FirstPersonShoulderLock turns
                // the body. For example, with a 60° limit and the view 90° off, the body is pulled
                // 30° toward the view.
                float excess = Mathf.Abs(neckDelta) - Mathf.Min(neckYawLimitDegrees, FirstPersonShoulderLock);
                if (excess > 0f)
                {
                    float sign = Mathf.Sign(neckDelta);
                    float target = _facingYaw + sign * excess;
                    _facingYaw = Mathf.LerpAngle(_facingYaw, target,
                                                 1f - Mathf.Exp(-Mathf.Max(neckFollowRate, 6f) * dt));
                }
            }

            // The roll is in radians. For example, side 1, amount 1 and no upward run give -0.35
            // rad, about -20°.
            float roll = -_wallRunSide * _wallRunAmt * 0.35f
                         * (1f - _wallRunUpAmt);
            // Bank with the wall run, fading as he runs upward.
            Quaternion bodyRot = Quaternion.Euler(0f, _facingYaw, roll * Mathf.Rad2Deg);
            Vector3 off = Vector3.zero;
            if (_tiltCarryBlend > 0f)
            {
                // The carried tilt and its pivot offset fade together as the blend drops to 0 over
                // `_tiltCarryTime`.
                _tiltCarryBlend = Mathf.Max(0f, _tiltCarryBlend - dt / _tiltCarryTime);
                float b = S01(_tiltCarryBlend);
                bodyRot = Quaternion.Slerp(bodyRot, _tiltCarry * bodyRot, b);
                // The carried pivot offset fades with the tilt.
                off = _pivotCarry * b;
            }
            facingRoot.rotation = bodyRot;
            facingRoot.localPosition = off;
        }
    }
}
