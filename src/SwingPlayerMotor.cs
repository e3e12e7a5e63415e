namespace Swing.UnityPort {
using UnityEngine;
using UnityEngine.InputSystem;

public sealed partial class SwingPlayerMotor : MonoBehaviour {

    private void FixedUpdate() {
        // Vehicles, the parachute, the shark and swimming own the body while they hold him.
        if (SwingDriver.Active || SwingBoats.AtHelm || SwingAircraft.Piloting || SwingParachute.Holding || SwingShark.Holding || SwingSwim.Holding) {
            // Parachute, aircraft and swimming leave the ground; the other holders keep whatever
            // grounded state he had.
            bool dropping = SwingParachute.Holding || SwingAircraft.Piloting || SwingSwim.Holding;
            _safeHad = false;
            StandDownAir(!dropping);
            if (dropping) Grounded = false;
            ClearFall();
            if (SwingParachute.FreeFalling) {
                Grounded = false;
                Acceleration = SwingParachute.Acceleration;
            }
            return;
        }

        RideRoof();
        TickIndoor(Time.fixedDeltaTime);
        GuardAgainstWalls();
        // Going too FAST into something breaks it.
        SmashAhead(Time.fixedDeltaTime);
        // Sweeps stop him going INTO a wall; this stops a wall going into him.
        PenetrationsThisStep = 0;
        ResolveWorldPenetration();
        if (_combat == null) _combat = GetComponent<SwingCombat>();
        float dt = Time.fixedDeltaTime;
        if (!movementCamera) movementCamera = Camera.main;

        // While control is locked he does not move at all.
        SwingPlayerCombatState touch = GetComponent<SwingPlayerCombatState>();
        // The jump buffer is cleared as well, so a jump pressed during the lock does not fire the
        // moment control returns.
        if (touch != null && touch.ControlLocked) {
            _jumpBuffer = 0f;
            if (_rb != null) _rb.linearVelocity = Vector3.zero;
            return;
        }
        _comboWindow = Mathf.Max(0f, _comboWindow - dt);
        _wallComboWindow = Mathf.Max(0f, _wallComboWindow - dt);
        _wallDetachLock = Mathf.Max(0f, _wallDetachLock - dt);
        _takeoffTimer = Mathf.Max(0f, _takeoffTimer - dt);
        _landingTimer = Mathf.Max(0f, _landingTimer - dt);
        if (!Grounded) {                                    // track the worst of the descent for fall damage
            _fallSpeed = Mathf.Max(_fallSpeed, -_rb.linearVelocity.y);
            _descentPrev = _descentNow;
            _descentNow = -_rb.linearVelocity.y;
        }
        _wasGrounded = Grounded;
        ProbeGround();
        // On the very first probe there is no earlier ground state, so the previous state is made
        // equal to the new one; otherwise the first step could be read as a landing.
        if (!_groundStateInitialized) { _wasGrounded = Grounded; _groundStateInitialized = true; }
        BuildWishDirection();
        TickSkidDrift(dt);
        TickBoost(dt);
        TickFlight(dt);

        if (Grounded) _coyote = CourseAssist ? Mathf.Max(coyoteTime, CourseCoyote) : coyoteTime;
        else _coyote = Mathf.Max(0f, _coyote - dt);
        // A pose in progress consumes the jump, so it is not buffered then.
        bool buffersJumps = !tricks || !tricks.PoseConsumesJump;
        if (input && input.JumpPressed && buffersJumps)
            _jumpBuffer = CourseAssist ? Mathf.Max(jumpBufferTime, CourseJumpBuffer) : jumpBufferTime;
        // A jump pressed during a vault outside its window is queued for after it.
        if (input && input.JumpPressed && Vaulting && !_vaultWindow && FreeRunning) _arcJumpQueued = true;
        // With no buffered jump, the commit flag and hold timer are reset so they cannot carry
        // into the next press.
        if (_jumpBuffer <= 0f) { _aCommitted = false; _aHold = 0f; }
        else _jumpBuffer = Mathf.Max(0f, _jumpBuffer - dt);
        UpdateWallDetachHold(dt);
        SuppressRivalWallSystems();

        bool freeRunHeld = input != null && input.FreeRunHeld;
        bool freeRunAble = SwingAbilityWheel.FreeRunEnabled;
        if (logFreeRun && (freeRunHeld != _freeRunHeldPrev || freeRunAble != _freeRunAblePrev)) {
            _freeRunHeldPrev = freeRunHeld; _freeRunAblePrev = freeRunAble;
            Debug.Log("[SWING] free run · RT held=" + freeRunHeld + " · set '" + SwingAbilityWheel.Current.name + "' allows=" + freeRunAble + " · ACTIVE=" + (freeRunHeld && freeRunAble));
        }
        // A wall chain ends the moment the ground does.
        if (Grounded && WallHopping) ResetWallChain();
        if (Seated) TickSeat(dt);
        // The cover body gets first refusal of any frame it has custody of. Returning
        // false falls through to the ordinary body.
        else if (SwingCover.TickBody(this, dt)) { }
        else if (Flying) { TickFlyMovement(dt); KeepOffWater(); }
        else if (Vaulting) TickVault(dt);
        else if (Rolling) TickRoll(dt);
        else if (BarHanging || TryEnterBarHang() || TryEnterRope() || TryEnterZip()) TickHang(dt);
        else if (FreeWallRunning || TryEnterFreeWallRun()) TickFreeWallRun(dt);
        else if (WallHopping) TickWallHop(dt);
        else if (WebWallRunning || TryEnterWebWallRun()) TickWebWallRun(dt);
        else if (Climbing) TickClimb(dt);
        else {
            TryEnterSeat();
            if (Seated) TickSeat(dt);
            else {
                TryEnterWindowClimb();
                if (!Vaulting) TryEnterVault();
                if (!Vaulting) TryEnterMantle();
                if (!Vaulting) TryTicTac();
                if (!Vaulting) TryEnterLedgeCatch();
                if (!Vaulting) TryAutoLeap();
                if (!Vaulting) { TryEnterClimb(); if (!Climbing) TickFreeMovement(dt); }
            }
        }

        if (Seated) { UpdateFacing(dt); return; }
        TickAutoWallRun(dt);

        // Web-brace owns the lift while he holds one; otherwise it eases back out.
        if (WebWallRunning) _wallRunUpAmt = SwingAbilityWheel.WebsEnabled ? 1f : Mathf.MoveTowards(_wallRunUpAmt, 0.1f, dt * 6f);
        else {
            _wallRunUpAmt += (0f - _wallRunUpAmt) * Mathf.Min(1f, dt * FlightAimSnap);
            _webRunBank += (0f - _webRunBank) * Mathf.Min(1f, dt * 8f);
            _wallSlideAmt += (0f - _wallSlideAmt) * Mathf.Min(1f, dt * 8f);
        }
        Vector3 v = Velocity;
        // The divisor is floored at 1/90 s so a very short step cannot turn a small velocity
        // change into a huge acceleration spike. The first step after priming reports zero instead
        // of a jump from an unset previous velocity.
        if (_accelerationPrimed) Acceleration = (v - _previousStepVelocity) / Mathf.Max(dt, 1f / 90f);
        else { Acceleration = Vector3.zero; _accelerationPrimed = true; }
        _previousStepVelocity = v;
        TickAirWebSlam(dt);
        TickFlightSmash(dt);
        TickElectricSlamDive(dt);
        TickGroundSlam(dt);
        UpdateFacing(dt);
    }

    // ----------------------------------------------------------------- input

    public Vector3 WishDirectionFor(Vector2 move) {
        if (_cameraRig == null && movementCamera) _cameraRig = movementCamera.GetComponent<SwingCameraRig>();
        float yaw = _cameraRig != null ? _cameraRig.CameraYawDegrees * Mathf.Deg2Rad : (movementCamera ? movementCamera.transform.eulerAngles.y * Mathf.Deg2Rad : 0f);
        Vector3 f = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
        Vector3 r = Vector3.Cross(Vector3.up, f);
        Vector3 d = f * move.y + r * move.x;
        // A near-zero stick gives a zero direction instead of normalizing noise into a full-length
        // vector.
        return d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.zero;
    }

    private void BuildWishDirection() {
        Vector2 move = input ? input.Move : Vector2.zero;
        // The pad's trigger carries its own throttle amount. Keyboards never produce it.
        float gamepad = input != null && !SwingAbilityWheel.SuperSpeedActive ? input.PadThrottle : 0f;
        InputMagnitude = Mathf.Max(Mathf.Clamp01(move.magnitude), gamepad);
        WishDirection = WishDirectionFor(move);
    }

    // --------------------------------------------------------------- ground

    private void ProbeGround() {
        // Climbing and vaulting set their own heights, so the floor probe must not snap him down
        // onto a surface.
        if (Climbing || Vaulting) { Grounded = false; return; }   // climbing on foot, vaulting over the top — neither reads the floor
        if (Seated && SeatedOn != null && SeatedOn.Rides) { Grounded = true; return; }   // he is on a roof's surface, not hovering over it
        float radius = Mathf.Max(0.05f, _capsule.radius * 0.88f);
        bool hit = Physics.SphereCast(_rb.position + Vector3.up * (_capsule.radius + 0.06f),
                                      radius, Vector3.down, out RaycastHit h,
                                      groundProbeDistance + 0.08f, environmentMask, QueryTriggerInteraction.Ignore);
        float slope = hit ? Vector3.Angle(h.normal, Vector3.up) : MarkClimbTop;
        // An upward speed above 2.5 m/s counts as airborne even over ground, so a jump is not
        // cancelled by the probe on its first steps.
        Grounded = hit && slope <= maxGroundSlope && _rb.linearVelocity.y <= 2.5f;
        if (Grounded) {
            SnapFeetRootToSurface(h.point.y);
            UpdateAntennaPerch(Time.fixedDeltaTime);
            // Only a downward velocity is zeroed on contact, so an upward takeoff speed under the
            // limit survives the snap.
            if (_rb.linearVelocity.y < 0f) { Vector3 v = _rb.linearVelocity; v.y = 0f; _rb.linearVelocity = v; }
        }
    }

    /// <summary>How far the world pushed him back out of an overlap in the last push-out.</summary>
    public float LastPenetrationPush { get; private set; }
    public int PenetrationsThisStep { get; private set; }

    public void ForgetSafePosition() { _safeHad = false; }

    private void GuardAgainstWalls() {
        // Not while seated or kinematic — there is no free movement to guard.
        if (_rb == null || _capsule == null || Seated || _rb.isKinematic) { _safeHad = false; return; }
        Vector3 here = _rb.position;
        if (_safeHad) {
            Vector3 delta = here - _safePos;
            float travel = delta.magnitude;
            // Moves under 2 cm are noise and moves of 8 m or more are treated as deliberate
            // teleports, so neither is swept.
            if (travel > 0.02f && travel < 8f) {
                Vector3 centre = _safePos + _capsule.center;
                Vector3 dir = delta / travel;
                int n = Physics.RaycastNonAlloc(new Ray(centre, dir), _wallGuardHits, travel,
                                                environmentMask, QueryTriggerInteraction.Ignore);
                float nearest = float.MaxValue;
                RaycastHit wall = default;
                for (int i = 0; i < n; i++) {
                    RaycastHit hit = _wallGuardHits[i];
                    Collider c = hit.collider;
                    if (c == null || c == _capsule) continue;
                    if (c.transform.IsChildOf(transform) || c.attachedRigidbody != null) continue;
                    if (Vaulting && VaultIgnores(c)) continue;    // over it, not into it
                    // Hits whose normal does not face against the move are surfaces he slides
                    // along, not walls he enters, so they are skipped.
                    if (Vector3.Dot(hit.normal, dir) > -0.05f) continue;   // a surface, not one skimmed across
                    if (hit.distance < nearest) { nearest = hit.distance; wall = hit; }
                }
                if (nearest < float.MaxValue) {
                    // He is placed short of the wall by his radius plus a 2 cm margin, measured
                    // from the last safe position along the move; a hit closer than that leaves
                    // him at the safe position.
                    _rb.position = _safePos + dir * Mathf.Max(0f, nearest - _capsule.radius - 0.02f);
                    Vector3 v = _rb.linearVelocity;
                    Smash(wall, v);
                    float into = -Vector3.Dot(v, wall.normal);
                    if (into > 0f) _rb.linearVelocity = v + wall.normal * into;
                    // Rate-limited, because a wall he is walking into is held back many
                    // times a second and every hold is the same diagnosis.
                    if (Time.unscaledTime - _wallGuardSaidAt > 2f) {
                        _wallGuardSaidAt = Time.unscaledTime;
                        Debug.Log("[SWING] wall guard: kept him out of '" + wall.collider.name + "' ("
                            + (wall.collider.transform.parent ? wall.collider.transform.parent.name : "")
                            + "), a move of " + travel.ToString("0.00") + " m would have gone into it"
                            + (Vaulting ? " · vaulting" : Climbing ? " · climbing" : "")
                            + " · speed " + v.magnitude.ToString("0.0") + " m/s"
                            + (PenetrationsThisStep > 0 ? " · pushed out of an overlap by " + LastPenetrationPush.ToString("0.00") + " m this step" : "")
                            + (Grounded ? "" : " · airborne"));
                    }
                }
            }
        }
        // The safe position is recorded after any correction, so the next step sweeps from a point
        // known to be outside walls.
        _safePos = _rb.position;
        _safeHad = true;
    }

    /// <summary>The speed it takes to break something: on foot it is never below
    /// <see cref="OnFootBreakSpeed"/>.</summary>
    public float BodyBreakSpeed(float airborne) {
        // In the air the given speed is used as is; on foot it is raised to the on-foot minimum.
        if (!Grounded) return airborne;
        return Mathf.Max(airborne, OnFootBreakSpeed);
    }

    // -------------------------------------------------------- smashing things

    /// The cast out in front of his direction of travel.
    private void SmashAhead(float dt) {
        if (_rb == null || _rb.isKinematic || Climbing || WebWallRunning || FreeWallRunning || WallRunOwnsVelocity) return;
        Vector3 v = _rb.linearVelocity;
        float speed = v.magnitude;
        if (speed < BodyBreakSpeed(SmashSpeed)) return;
        Vector3 dir = v / speed;
        Vector3 from = _rb.position + (_capsule != null ? _capsule.center : Vector3.up);
        // Two frames' worth of travel plus the body's own reach.
        float reach = speed * dt * 2f + (_capsule != null ? _capsule.radius : CourseExtraReach) + 0.1f;
        if (Physics.Raycast(from, dir, out RaycastHit hit, reach,
                            environmentMask, QueryTriggerInteraction.Ignore))
            Smash(hit, v);
    }

    /// Breaks a window he hits fast enough, face-on.
    private void Smash(RaycastHit hit, Vector3 v) {
        if (hit.collider == null || hit.collider.attachedRigidbody != null || hit.collider.transform.IsChildOf(transform)) return;
        // A normal with more than 0.42 vertical component is floor or ceiling, which is never
        // broken this way.
        if (Mathf.Abs(hit.normal.y) > 0.42f) return;                 // not a face, then
        if (-Vector3.Dot(v, hit.normal) < BodyBreakSpeed(SmashSpeed)) return;
        if (!SwingWindowBreak.TryBreak(hit, v.normalized) || SwingWindowBreak.LastWasOpen) return;
        SwingSfx.WindowShatter(hit.point);
        SwingRumble.Pulse(0.35f, 0.6f, 0.25f);
    }

    /// <summary>Walking into a wall is a contact, not something swept for.</summary>
    private void OnCollisionEnter(Collision collision) {
        if (_rb == null || _rb.isKinematic) return;
        Vector3 rv = collision.relativeVelocity;
        float fast = BodyBreakSpeed(SmashSpeed);
        // Comparing squared magnitudes avoids a square root for the common case of slow contacts.
        if (rv.sqrMagnitude < fast * fast) return;
        for (int i = 0; i < collision.contactCount; i++) {
            ContactPoint cp = collision.GetContact(i);
            if (Mathf.Abs(cp.normal.y) > 0.42f) continue;
            if (Vector3.Dot(rv, cp.normal) < fast) continue;
            // The ray starts half a metre out along the contact normal and looks back, to find the
            // actual surface the contact came from.
            if (Physics.Raycast(cp.point + cp.normal * 0.5f, -cp.normal, out RaycastHit hit, 1f,
                                environmentMask, QueryTriggerInteraction.Ignore)) {
                // The relative velocity is the other body's motion relative to this one, so it is
                // negated to give his own velocity into the surface.
                Smash(hit, -rv);
                return;
            }
        }
    }

    /// <summary>Pushes him back out of any wall that still overlaps the capsule, and returns
    /// whether he was moved.</summary>
    public bool ResolveWorldPenetration() {
        if (Seated) return false;
        if (_rb == null || _capsule == null) return false;
        float halfLine = Mathf.Max(0f, _capsule.height * 0.5f - _capsule.radius);
        Vector3 c = _rb.position + _capsule.center;
        int n = Physics.OverlapCapsuleNonAlloc(c + Vector3.up * halfLine, c - Vector3.up * halfLine,
                                               _capsule.radius, _penetrationHits, environmentMask, QueryTriggerInteraction.Ignore);
        if (n <= 0) return false;
        Vector3 push = Vector3.zero;
        for (int i = 0; i < n; i++) {
            Collider other = _penetrationHits[i];
            if (other == null || other == _capsule) continue;
            if (other.transform.IsChildOf(transform)) continue;
            if (Vaulting && VaultIgnores(other)) continue;   // the thing under him is not pushed AROUND him
            if (Physics.ComputePenetration(_capsule, _rb.position, _rb.rotation,
                                           other, other.transform.position, other.transform.rotation,
                                           out Vector3 dir, out float dist)) push += dir * dist;
        }
        float mag = push.magnitude;
        if (mag < 0.02f) return false;
        // The same 2 cm is held back here as in the wall guard, so a capsule resting against a
        // wall is not pushed on every step.
        LastPenetrationPush = mag - 0.02f;
        PenetrationsThisStep++;
        _rb.position += push.normalized * (mag - 0.02f);
        Vector3 along = push.normalized;
        float into = Vector3.Dot(_rb.linearVelocity, along);
        // Only the part of the velocity pointing into the push is removed; motion along or away
        // from the wall is kept.
        if (into < 0f && !_rb.isKinematic) _rb.linearVelocity -= along * into;   // cancel velocity into the wall
        return true;
    }

    private void SnapFeetRootToSurface(float surfaceY) {
        // The capsule's bottom (centre.y - height/2) should sit on the surface.
        float feetOffset = _capsule.center.y - _capsule.height * 0.5f;
        Vector3 p = _rb.position; p.y = surfaceY - feetOffset; _rb.position = p;
    }

    /// <summary>Whether a point is inside one of the indoor spaces.</summary>
    public static bool IndoorsAt(Vector3 p) {
        return SwingApartment.IsInsideTower(p.x * SourceUnitsPerMetre,
                                            p.y * SourceUnitsPerMetre,
                                            p.z * SourceUnitsPerMetre)
            || SwingGunRange.Holds(p)
            || SwingJewelryStore.Holds(p)
            || SwingDam.Holds(p);
    }

    /// <summary>Eases the indoor blend in and out, checking the tower ten times a second.</summary>
    private void TickIndoor(float dt) {
        _indoorCheckT -= dt;
        if (_indoorCheckT <= 0f) {
            _indoorCheckT = 0.1f;
            Vector3 p = _rb != null ? _rb.position : Vector3.zero;
            _indoorNow = _rb != null && SwingApartment.IsInsideTower(
                            p.x * SourceUnitsPerMetre, p.y * SourceUnitsPerMetre, p.z * SourceUnitsPerMetre);
        }
        // The blend moves at most dt/0.5 per step, so a full switch between outdoor and indoor
        // pace takes half a second whatever the check interval.
        _indoorK = Mathf.MoveTowards(_indoorK, _indoorNow ? 1f : 0f, dt / 0.5f);
    }

    /// <summary>The target speed for a throttle, limited indoors to the indoor pace.</summary>
    private float SpeedForThrottle(float push) {
        float s = SpeedForThrottleOutdoors(push);
        // A zero or negative indoor pace turns the indoor limit off.
        return IndoorPace <= 0f ? s : Mathf.Lerp(s, Mathf.Min(s, IndoorPace), _indoorK);
    }

    private float SpeedForThrottleOutdoors(float push) {
        push = Mathf.Clamp01(push);
        if (push <= 0f) return 0f;
        if (SwingAbilityWheel.SuperSpeedActive) {
            float v = SwingAbilityWheel.SuperSpeedForThrottleSource(push, walkZone) / SourceUnitsPerMetre;
            float super = StanceCap;
            return super > 0f ? Mathf.Min(v, ActiveWalkSpeed * super) : v;
        }
        // Below the walk zone the push eases in along a curve up to the walk speed;
        // above it the rest of the push widens that to the run.
        float walk = walkSpeed;
        if (push <= walkZone) {
            // With walkZone 0.5, a push of 0.25 gives (0.5)^2.4 ≈ 0.19 of walk speed, so small
            // pushes stay slow.
            float low = Mathf.Pow(push / Mathf.Max(0.01f, walkZone), 2.4f) * walk;
            float ceiling = StanceCap;
            return ceiling > 0f ? Mathf.Min(low, walk * ceiling) : low;
        }
        float t = (push - walkZone) / Mathf.Max(0.01f, 1f - walkZone);
        // With the course assist and free running enabled, the sprint needs the free-run button held.
        float sprint = CourseAssist && SwingAbilityWheel.FreeRunEnabled && (input == null || !input.FreeRunHeld) ? 1f : sprintMultiplier;
        float run = runSpeed * sprint * FlowSpeedBonus;
        // Above the walk zone the speed rises with the square of t: halfway through the remaining
        // push gives a quarter of the walk-to-run difference.
        float speed = walk + t * t * (run - walk);
        float top = StanceCap;
        return top > 0f ? Mathf.Min(speed, walk * top) : speed;
    }

    /// <summary>One step of ground movement on the horizontal plane: a push toward the wish
    /// direction, friction scaled by grip, and a cap at the asked-for speed while the stick
    /// is pushed.</summary>
    /// <param name="inputMagnitude">the stick's push, 0..1</param>
    /// <param name="wishDirection">camera-relative, unit, flat</param>
    /// <param name="targetSpeed">what this push asks for</param>
    /// <param name="friction">s^-1</param>
    /// <param name="gripMultiplier">scales the friction</param>
    /// <param name="dt">one fixed physics step</param>
    /// <returns>the new velocity on the ground plane.</returns>
    public static Vector2 StepGroundPlane(Vector2 planeVelocity, Vector2 wishDirection,
                                          float inputMagnitude, float targetSpeed, float friction,
                                          float gripMultiplier, float dt) {
        if (inputMagnitude > 0.01f && targetSpeed > 0f)   // an idle push asks for nothing
            planeVelocity += wishDirection * (targetSpeed * friction * 1.1f * dt);
        float planeSpeed = planeVelocity.magnitude;
        if (planeSpeed > 0f) {                                  // a speed at rest has no direction to give
            float drop = planeSpeed * friction * gripMultiplier * dt;
            // Friction scales the speed down without changing its direction, and it never reverses
            // it: the factor is floored at zero.
            planeVelocity *= Mathf.Max(0f, planeSpeed - drop) / planeSpeed;
        }
        // The cap applies only while the stick is pushed, so an idle player keeps excess speed and
        // slows under friction alone.
        if (inputMagnitude > 0.01f && planeVelocity.magnitude > targetSpeed)
            planeVelocity = planeVelocity.normalized * targetSpeed;
        return planeVelocity;
    }

    /// <summary>A perch pole holds him at its top once his feet reach it.</summary>
    private void UpdateAntennaPerch(float dt) {
        Vector3 p = _rb.position;
        AntennaPerch = false;
        if (!SwingCityBoxes.RoofBoxAt(p.x * SourceUnitsPerMetre, p.z * SourceUnitsPerMetre,
                                      p.y * SourceUnitsPerMetre, out var b)) return;
        if (!SwingCityBoxes.IsPerchPole(b)) return;   // a tiered roof is a platform, not a perch
        // Pulling down lets him climb down; that holds until he is below the top.
        if (input != null && input.Move.y < -0.5f) _antennaDescending = true;
        else if (p.y * SourceUnitsPerMetre < b.top - FlightLeavesGround) _antennaDescending = false;
        if (_antennaDescending) return;
        AntennaPerch = true;
        PerchCenterSource = new Vector3(b.x, b.top, b.z);
        // 1 - exp(-14·dt) is a frame-rate independent ease; at 50 Hz it is about 0.24 of the way
        // to the pole centre each step.
        float k = 1f - Mathf.Exp(-dt * 14f);
        Vector3 c = p;
        c.x = Mathf.Lerp(c.x, b.x / SourceUnitsPerMetre, k);
        c.z = Mathf.Lerp(c.z, b.z / SourceUnitsPerMetre, k);
        _rb.position = c;
        Vector3 v = _rb.linearVelocity;
        float retain = Mathf.Exp(-dt * 9f);
        v.x *= retain; v.z *= retain;
        _rb.linearVelocity = v;
    }

    private void TickFreeMovement(float dt) {
        Vector3 v = _rb.linearVelocity;
        Vector3 hv = new Vector3(v.x, 0f, v.z);

        if (!Grounded && SwingAbilityWheel.SuperSpeedActive && input != null) {
            // A trick in the air only counts if he is actually offering one.
            if (input.Trick.sqrMagnitude > 0.25f) _flipAir = true;
        }
        if (Grounded && _wasGrounded || !SwingAbilityWheel.SuperSpeedActive) _flipAir = false;

        // Energized ride-through decays slowly.
        _energized = Mathf.MoveTowards(_energized, 0f, dt / 1.4f);

        float pushed = InputMagnitude;
        // Letting go eases the throttle down at 9 per second, faster than pushing eases it up, so
        // stops are crisp and starts gradual.
        float easePerSec = pushed < _throttle ? 9f : (CourseAssist ? 3.2f : 1.8f);
        if (_flipAir && !Grounded && pushed < _throttle) easePerSec = 0f;   // a flip holds its speed
        _throttle += (pushed - _throttle) * Mathf.Min(1f, dt * easePerSec);
        float targetSpeed = SpeedForThrottle(_throttle) * (1f + _energizedSurge * _energized);
        targetSpeed *= Mathf.Lerp(1f, boostSpeedMultiplier, _boostBlend);
        if (WallRunOwnsVelocity || SpeedSurfaceOwnsVelocity) return;   // the wall or surface owns his velocity

        if (Grounded) {
            if (!_wasGrounded) {
                ResetWallChain();
                // The worst fall speed must be read before it is zeroed, because every landing
                // branch below depends on it.
                float landingSpeed = _fallSpeed;   // read before it is zeroed
                _fallSpeed = 0f;
                float descent = Mathf.Max(0f, Mathf.Max(_descentPrev, _descentNow));
                _descentNow = _descentPrev = 0f;
                bool flipLanding = _flipAir && SwingAbilityWheel.SuperSpeedActive;
                _flipAir = false;
                bool heldIt = false;   // he caught himself on landing
                if (landingSpeed >= rollMinImpact && SwingAbilityWheel.FreeRunEnabled && !flipLanding) {
                    if (FreeRunning && hv.magnitude >= 2f) {
                        heldIt = true;
                        if (FreeRunMoveAhead(hv, landingSpeed, out string fell)) {
                            FlowBeat("run-out");
                            FreeRunTrace("LANDED RUNNING · " + fell + " — no roll, " + hv.magnitude.ToString("0.0") + " m/s kept", false);
                        } else {
                            BeginRoll(hv, landingSpeed);
                            Landed?.Invoke(this, descent, true);
                            return;
                        }
                    } else if (CourseAssist && FreeRunning) {
                        heldIt = true;
                        FreeRunTrace("SOFT LANDING · " + landingSpeed.ToString("0.0") + " m/s down at a walk, knees bent", false);
                    } else {
                        hv *= 0.45f;
                        _landingTimer = 0.42f;
                        if (logFreeRun) Debug.Log("[SWING] free run · HARD LANDING · " + landingSpeed.ToString("0.0") + " m/s down with no RT — half the run lost. Hold RT to roll.");
                    }
                }
                Landed?.Invoke(this, descent, heldIt);
                float landingCap = ActiveRunSpeed * 1.5f;
                // Landing speed is held to 1.5 times the run speed unless continuous physics is
                // on.
                if (!ContinuousPhysics && hv.magnitude > landingCap) hv = hv.normalized * landingCap;
                if (InputMagnitude < 0.2f) _landGrip = 0.2f;
                _landingTimer = Mathf.Max(_landingTimer, 0.24f);
                _comboWindow = 0.45f;
                if (flipLanding) {
                    _landGrip = 0f;
                    _throttle = Mathf.Max(_throttle, 1f);
                    float fast = hv.magnitude;
                    if (fast > 4f) {
                        // He comes out of a flip at least as fast as he lands, with a small lift.
                        hv *= Mathf.Max(1.08f, (fast + 1.5f) / fast);
                        _energized = 1f;
                        _energizedSurge = 0.08f;
                        SwingSfx.Energize(_rb.position);
                    }
                }
            }
            _landGrip = Mathf.Max(0f, _landGrip - dt);

            if (_jumpBuffer > 0f && _coyote > 0f && !HoldJumpForMove(hv, dt)) PerformJump(ref v, hv);

            float gripMul = _landGrip > 0f && InputMagnitude < 0.2f ? 4f : 1f;
            // The fight steals his feet — committing to a swing takes most of the grip away.
            float fightGrip = (_combat != null && _combat.Active) ? 0.25f : 1f;
            if (_driftCapable && !_driftTurning) {
                // A committed drift only brakes.
                Vector2 plane = new Vector2(hv.x, hv.z);
                float planeSpeed = plane.magnitude;
                if (planeSpeed > 0f) plane *= Mathf.Max(0f, planeSpeed - driftBrakeDeceleration * dt) / planeSpeed;
                hv = new Vector3(plane.x, 0f, plane.y);
            } else {
                float drive = groundFriction;
                if (_driftCapable) { drive *= driftSteerFriction; gripMul = driftSlideGrip; }
                Vector2 stepped = StepGroundPlane(new Vector2(hv.x, hv.z), new Vector2(WishDirection.x, WishDirection.z),
                    InputMagnitude, targetSpeed, drive, gripMul * fightGrip, dt);
                hv = new Vector3(stepped.x, 0f, stepped.y);
            }
            if (CourseAssist && v.y <= 0.01f) hv = EdgeHold(hv, dt);
            // A brook is waded: fast running through it is slowed to a wade.
            if (hv.sqrMagnitude > 3.2f * 3.2f && SwingAlleyCourse.InBrook(_rb.position))
                hv = hv.normalized * 3.2f;
        } else {
            float g = gravity * (v.y < 0f ? fallMultiplier : 1f) * SwingSpace.GravityScale;
            float startVy = v.y;
            v.y = FallStep(v.y, g, dt);
            v.y = SwingSpace.CeilingVy(_rb.position, v.y, startVy, dt);
            // Loose damping while he is in the vacuum outside the ship.
            if (SwingSpace.InSpace && !SwingSpaceShip.InZone(_rb.position)) { float retain = Mathf.Exp(-0.35f * dt); hv *= retain; v.y *= retain; }
            // Near-weightless: the camera's pitch and a held jump steer him up and down,
            // and his speed bleeds off on every axis.
            if (SwingSpace.GravityScale < 0.05f) {
                Camera cam = Camera.main;
                if (cam != null) {
                    Vector3 look = cam.transform.forward;
                    Vector3 flatLook = new Vector3(look.x, 0f, look.z);
                    float along = flatLook.sqrMagnitude > 0.0001f ? Vector3.Dot(WishDirection, flatLook.normalized) : 0f;
                    v.y += look.y / Mathf.Max(0.25f, flatLook.magnitude) * along * FlightAimSnap * dt;
                }
                if (input != null && input.JumpHeld) v.y += FlightLeavesGround * dt;
                v.y *= Mathf.Exp(-0.5f * dt);
                hv *= Mathf.Exp(-0.5f * dt);
            }
            float planeSpeed = new Vector2(hv.x, hv.z).magnitude;
            float planeSpeedMax = ActiveRunSpeed * 1.4f;
            // Aimed flight leaves the stick only a small share of air control.
            hv += WishDirection * ActiveAirAcceleration * dt * (Time.time < _aimedFlightUntil ? 0.08f : 1f);
            float airSpeed = hv.magnitude;
            // Air control cannot push him past 1.4 times run speed, but speed already above that
            // is kept rather than cut back.
            if (airSpeed > planeSpeedMax && airSpeed > planeSpeed)
                hv *= Mathf.Max(planeSpeedMax, planeSpeed) / Mathf.Max(0.0001f, airSpeed);
            hv *= Mathf.Max(0f, 1f - airDrag * dt);
            if (_jumpBuffer > 0f && _coyote > 0f) PerformJump(ref v, hv);
        }

        hv += _comboLaunch;
        _comboLaunch = Vector3.zero;
        v.x = hv.x; v.z = hv.z;
        if (!_rb.isKinematic) _rb.linearVelocity = v;
    }
}

}
