/*
 * Lets the player throw or yank whatever their combat webs hold, and hurl cars carried on webs.
 * FixedUpdate reads the jump and fight input. A jump first tries TryThrowHeldVehicles. Otherwise,
 * with fight held and a web target held, the jump opens a short throw-intent window in which
 * stick-down calls PullToPunchPoint and a stick direction calls TryThrow. TryThrow snapshots each
 * hand's target from SwingCombatWeb into per-kind lists and starts a timer. StepThrow, run from
 * Update, fires the hit once at LaunchAt, frees the hands and resets the snapshot at Dur.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
/// <summary>
/// Unity runs this component's callbacks before scripts with a higher order value, including the
/// default of 0.
/// </summary>
[DefaultExecutionOrder(-90)]
public sealed class SwingWebThrow : MonoBehaviour
{
    /// <summary>
    /// Player positions are multiplied by U before they are compared with target positions, and
    /// velocities are divided by U before they go onto the Rigidbody.
    /// </summary>
    private const float U = 6.76f;
    public static float WebForce => SwingRagConfig.WebForce;
    /// <summary>
    /// The throw takes Dur seconds. The hit fires once _t reaches LaunchAt (0.17 s), and a new
    /// throw cannot start for the remaining 0.49 s.
    /// </summary>
    public const float RagUp = 32f, Dur = .66f, LaunchAt = .17f, ReleaseAt = .36f;
    public SwingLockOn lockOn; public SwingInput input; public SwingPlayerMotor motor;
    public SwingPlayerCombatState combat; public Camera view;
    /// <summary>
    /// _throwIntent holds the seconds left in the jump-then-stick buffer window.
    /// </summary>
    private bool _active, _launched; private float _throwIntent;
    /// <summary>
    /// This value is clamped to 0.04–0.30 s where it is used.
    /// </summary>
    [Header("LB + A throw chord")] public float throwChordBuffer = .16f;
    /// <summary>
    /// This value is clamped to 0.05–0.35 of stick length where it is used.
    /// </summary>
    public float throwDirectionDeadzone = .14f;
    /// <summary>
    /// For example, _t = 0.33 gives a Progress of 0.5.
    /// </summary>
    public bool Active => _active; public float Progress => _active ? Mathf.Clamp01(_t / Dur) : 0f;
    /// <summary>
    /// Wind eases from 0 to 1 over the windup and drops to 0 after launch. For example, _t = 0.085
    /// gives v = 0.5, and Smooth01 of 0.5 is 0.5.
    /// </summary>
    public float Wind => _active && !_launched ? Smooth01(_t / Mathf.Max(.001f, LaunchAt)) : 0f;
    /// <summary>
    /// Smooth01 is the smoothstep curve 3v² − 2v³. For example, v = 0.25 gives 0.15625.
    /// </summary>
    private static float Smooth01(float v) { v = Mathf.Clamp01(v); return v * v * (3 - 2 * v); }
    private float _t, _dirX, _dirZ; private int _mask; private SwingOpponent _targetL, _targetR;
    /// <summary>
    /// These lists are reused for each throw and hold each held target once per kind.
    /// </summary>
    private SwingRival _rivalL, _rivalR; private readonly List<SwingOpponent> _targets = new(2); private readonly List<SwingRival> _rivalTargets = new(2);
    private SwingBystanders.Civ _civL, _civR; private readonly List<SwingBystanders.Civ> _civTargets = new(2);
    private SwingActor _actorL, _actorR; private readonly List<SwingActor> _actorTargets = new(2);
    private Rigidbody _rb;
    private SwingCombat _combat;

    /// <summary>
    /// Missing references are filled from the same GameObject, and view falls back to the main
    /// camera.
    /// </summary>
    private void Awake()
    {
        if (!input) input = GetComponent<SwingInput>();
        if (!motor) motor = GetComponent<SwingPlayerMotor>();
        if (!combat) combat = GetComponent<SwingPlayerCombatState>();
        if (!lockOn) lockOn = GetComponent<SwingLockOn>();
        _rb = GetComponent<Rigidbody>(); if (!view) view = Camera.main;
    }

    /// <summary>Throw is gated off while webs are disabled.</summary>
    private bool WebsOff => !SwingAbilityWheel.WebsEnabled;

    /// <summary>
    /// The throw timer runs on frame time, while input is read in FixedUpdate.
    /// </summary>
    private void Update()
    {
        if (WebsOff) return;
        StepThrow(Time.deltaTime);
    }
    private void FixedUpdate()
    {
        if (!input || WebsOff) return;
        if (_active)
        {
            // While a throw runs, the jump-plus-fight chord is swallowed so that it neither jumps
            // nor queues another throw.
            if (input.JumpPressed && input.FightHeld) { input.ConsumeJumpPressed(); if (motor) motor.ClearJumpBuffer(); }
            return;
        }
        // The buffer decays by the fixed step. For example, 0.16 s at a 0.02 s step lasts eight
        // steps.
        _throwIntent = Mathf.Max(0f, _throwIntent - Time.fixedDeltaTime);
        if (!input.JumpPressed && _throwIntent <= 0f) return;
        // A vehicle throw takes priority and does not need fight held.
        if (input.JumpPressed && TryThrowHeldVehicles())
        {
            input.ConsumeJumpPressed();
            if (motor) motor.ClearJumpBuffer();
            return;
        }
        if (input.JumpPressed)
        {
            // Without fight held and a web target, the jump is left unconsumed, so it stays a
            // normal jump.
            if (!input.FightHeld || !SwingCombatWeb.AnyHeld) return;
            input.ConsumeJumpPressed();
            if (motor) motor.ClearJumpBuffer();
            // The press opens the window, so a stick direction can still arrive a few fixed steps
            // after the jump.
            _throwIntent = Mathf.Max(_throwIntent, Mathf.Clamp(throwChordBuffer, .04f, .30f));
        }
        // Releasing fight or losing the web closes the window at once.
        if (_throwIntent <= 0f || !input.FightHeld || !SwingCombatWeb.AnyHeld) { _throwIntent = 0f; return; }
        // Stick pulled back past −0.5 yanks the targets in instead of throwing them.
        if (input.FightHeld && input.Move.y < -.5f && PullToPunchPoint()) { _throwIntent = 0f; return; }
        Vector2 stick = input.Move;
        // Below the deadzone the intent is kept, so a later step inside the window can still
        // throw.
        if (stick.magnitude <= Mathf.Clamp(throwDirectionDeadzone, .05f, .35f)) return;
        // Without a motor this is a zero vector, which TryThrow rejects.
        Vector3 w = motor ? motor.WishDirectionFor(stick) : Vector3.zero;
        if (TryThrow(w.x, w.z)) _throwIntent = 0f;
    }

    /// <summary>Stick down + hold Fight yanks web-held foes INTO your strike arc.</summary>
    public bool PullToPunchPoint()
    {
        var o = SwingCombatWeb.TargetL; var o2 = SwingCombatWeb.TargetR;
        var rv = SwingCombatWeb.RivalL; var rv2 = SwingCombatWeb.RivalR;
        var cv = SwingCombatWeb.CivL; var cv2 = SwingCombatWeb.CivR;
        var ac = SwingCombatWeb.ActorL; var ac2 = SwingCombatWeb.ActorR;
        if (o == null && o2 == null && rv == null && rv2 == null && cv == null && cv2 == null && ac == null && ac2 == null) return false;
        if (!motor) return false;
        // pp is a point 5 units ahead along the facing and 6.5 units up, in U-scaled space.
        float fy = motor.FacingYaw * Mathf.Deg2Rad;
        float fx = Mathf.Sin(fy), fz = Mathf.Cos(fy);
        Vector3 pw = motor.transform.position * U;
        Vector3 pp = new Vector3(pw.x + fx * 5f, pw.y + 6.5f, pw.z + fz * 5f);
        // steps = round(16.8) = 17. sumMul is the sum of 0.992^k for k = 0..16, about 15.9. drop =
        // 90 × (1/60)² × 17 × 16 / 2 = 3.4. inv is about 0.063, so a per-step displacement damped
        // by 0.992 covers the gap to pp in 17 steps. Adding drop to y offsets gravity of 90 at
        // 1/60 s steps.
        int steps = Mathf.RoundToInt(.28f * 60f);
        float g = 90f, dt = 1f / 60f;
        float sumMul = (1f - Mathf.Pow(.992f, steps)) / (1f - .992f);
        float fall = g * dt * dt; float drop = fall * steps * (steps - 1) * .5f;
        float inv = 1f / sumMul;
        bool any = false;
        for (int side = 0; side < 2; side++)
        {
            var t = side == 0 ? o : o2;
            // If the same target is in both hands, the right side is skipped so it is not launched
            // twice.
            if (t == null || (side == 1 && t == o)) continue;
            // The foe is forced into ragdoll with its attack timers reset before the pull is
            // applied.
            t.state = "ragdoll"; t.aiMode = "down"; t.ragT = 0f; t.settleT = 0f; t.attackT = 0f; t.attackHit = false; t.cd = .15f;
            Vector3 st = t.N[1].pos;
            float tx = pp.x - st.x, ty = pp.y - st.y, tz = pp.z - st.z;
            float nvx = tx * inv;
            float nvy = (ty + drop) * inv;
            float nvz = tz * inv;
            // Setting prev behind pos gives each of the 16 nodes the pull displacement. It is
            // scaled by the node's lm, and the vertical part uses lm capped at 1.
            for (int i = 0; i < 16; i++)
            {
                var n = t.N[i]; float L = n.lm;
                n.prev = new Vector3(n.pos.x - nvx * L, n.pos.y - (nvy * Mathf.Min(1f, L)), n.pos.z - nvz * L);
            }
            any = true;
        }
        for (int side = 0; side < 2; side++)
        {
            var rvr = side == 0 ? rv : rv2;
            if (rvr == null || (side == 1 && rvr == rv)) continue;
            float dx = pp.x - rvr.pos.x, dz = pp.z - rvr.pos.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            // A zero horizontal distance uses dl = 1 to avoid dividing by zero.
            if (dl < .0001f) dl = 1f;
            // The rival's velocity scales with the horizontal gap (×4) plus a fixed 14 upward.
            rvr.vel = new Vector3(dx * 4.0f, 14f, dz * 4.0f);
            rvr.grounded = false; rvr.mode = "";
            rvr.GoRagdoll(dx / dl, dz / dl, 118f, 1.8f, 42f, -1);
            any = true;
        }
        for (int side = 0; side < 2; side++)
        {
            var civ = side == 0 ? cv : cv2;
            if (civ == null || (side == 1 && civ == cv)) continue;
            float dx = pp.x - civ.pos.x, dz = pp.z - civ.pos.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            // A zero distance falls back to the player's facing as the pull direction.
            if (dl < .0001f) { dl = 1f; dx = fx; dz = fz; }
            var rag = SwingBystanders.EnsureRagdoll(civ, true);
            civ.state = "ragdoll"; civ.downT = 1.1f; civ.wasHeld = false;
            civ.pullVX = civ.pullVZ = 0f; civ.moveSpeed = 0f; civ.panicT = Mathf.Max(civ.panicT, 4.5f);
            civ.facing = Mathf.Atan2(dx / dl, dz / dl);
            if (rag != null)
                rag.Launch(new Vector3(dx * 3.4f, 0f, dz * 3.4f), dx / dl, dz / dl, Mathf.Min(dl * 3.4f, 210f), SwingRagConfig.Up);
            any = true;
        }
        for (int side = 0; side < 2; side++)
        {
            var ga = side == 0 ? ac : ac2;
            if (ga == null || (side == 1 && ga == ac)) continue;
            Vector3 fw = ga.Feet * U;
            float dx = pp.x - fw.x, dz = pp.z - fw.z;
            float dl = Mathf.Sqrt(dx * dx + dz * dz);
            if (dl < .0001f) { dl = 1f; dx = fx; dz = fz; }
            // An actor counts as yanked only if Struck reports that it took the hit.
            if (ga.Struck(dx / dl, dz / dl, Mathf.Min(dl * 3.4f, 210f), SwingRagConfig.Up, false,
                    ga.Body, "yanked in on a web", 0f, new Vector3(dx * 3.4f, 0f, dz * 3.4f)))
                any = true;
        }
        // Both hands are cleared and the shake is raised only if at least one target was yanked.
        if (!any) return false;
        SwingCombatWeb.ClearHand(true); SwingCombatWeb.ClearHand(false);
        if (_combat == null) _combat = motor.GetComponent<SwingCombat>();
        if (_combat != null) _combat.RaiseShake(0.28f);
        SwingImpactFlash.FireForShake(0.28f);
        return true;
    }

    private SwingWebSystem _webs;
    /// <summary>
    /// Jump while carrying a flying car in either hand: hurl it along the camera / right-stick heading.
    /// </summary>
    public bool TryThrowHeldVehicles()
    {
        // The web system is looked up once from the motor and then cached.
        if (_webs == null) _webs = motor ? motor.GetComponent<SwingWebSystem>() : null;
        if (_webs == null) return false;
        if (!view) view = Camera.main;
        if (!view) return false;
        var hands = new[] { _webs.leftHand, _webs.rightHand };
        int carHands = 0;
        // A hand counts only if it holds a valid car and is attached or still flying.
        for (int i = 0; i < 2; i++)
            if (hands[i].carAttach != null && hands[i].carAttach.Valid
                && (hands[i].attached || hands[i].flying))
                carHands++;
        if (carHands == 0) return false;
        // Sling mode needs both hands on the same car object.
        bool sling = carHands > 1 && hands[0].carAttach != null && hands[1].carAttach != null
                     && ReferenceEquals(hands[0].carAttach.car, hands[1].carAttach.car)
                     && hands[0].carAttach.car != null;
        Vector3 fwd = view.transform.forward;
        float h = Mathf.Sqrt(fwd.x * fwd.x + fwd.z * fwd.z);
        // Looking straight up or down leaves no horizontal forward, so h is set to 1 to avoid
        // dividing by zero.
        if (h < 1e-6f) h = 1f;
        float aheadX = fwd.x / h, aheadZ = fwd.z / h;
        Vector2 rs = input.RightStickRaw;
        float rdx = aheadX, rdz = aheadZ;
        if (rs.sqrMagnitude > 0f)
        {
            // Camera-relative: stick Y → look ahead, stick X → strafe (+X = screen right).
            rdx = aheadZ * rs.x + aheadX * rs.y;
            rdz = (-aheadX) * rs.x + aheadZ * rs.y;
        }
        float rm = Mathf.Sqrt(rdx * rdx + rdz * rdz);
        // This case arises when the flattened camera forward is near zero and the stick adds
        // nothing.
        if (rm < 1e-6f)
        {
            // Dead right stick — fall back to the motor heading.
            float yaw = motor ? motor.FacingYaw * Mathf.Deg2Rad : 0f;
            rdx = Mathf.Sin(yaw); rdz = Mathf.Cos(yaw); rm = 1f;
        }
        rdx /= rm; rdz /= rm;
        // The camera pitch becomes the throw's lift, clamped to −0.18..0.80.
        float ly = Mathf.Clamp(fwd.y, -.18f, .80f);
        // done holds each car Key, so a car held by both hands is hurled once.
        var done = new List<object>(2);
        bool anyThrown = false;
        for (int side = 0; side < 2; side++)
        {
            var ref_ = hands[side].carAttach;
            if (ref_ == null || !ref_.Valid) continue;
            if (!hands[side].attached && !hands[side].flying) continue;
            object key = ref_.Key;
            if (done.Contains(key)) continue;
            done.Add(key);
            float mag; Vector3 v;
            if (!SwingVehicleGrab.HurlOnJump(ref_, rdx, rdz, ly, sling, out mag, out v)) continue;
            // The player recoils against the hurl by v × mag × 0.1, rescaled by U.
            if (_rb) _rb.linearVelocity -= v * (mag * .1f / U);
            anyThrown = true;
        }
        if (!anyThrown) return false;
        var ms = motor ? motor.GetComponent<SwingPlayerCombatState>() : null;
        if (ms != null) ms.Flinch(.22f);
        // Every hand holding a car is cleared and released, including hands whose hurl failed.
        for (int i = 0; i < 2; i++)
        {
            if (hands[i].carAttach != null)
            {
                hands[i].carAttach = null;
                _webs.Release(hands[i]);
            }
        }
        if (_combat == null && motor) _combat = motor.GetComponent<SwingCombat>();
        if (_combat != null) _combat.RaiseShake(0.95f);
        SwingImpactFlash.FireForShake(0.95f);
        return true;
    }

    public bool TryThrow(float dirX, float dirZ)
    {
        float m = Mathf.Sqrt(dirX * dirX + dirZ * dirZ);
        // A throw already running or a direction under the deadzone is rejected before any state
        // changes.
        if (m < Mathf.Clamp(throwDirectionDeadzone, .05f, .35f) || _active) return false;
        _targets.Clear(); _rivalTargets.Clear(); _civTargets.Clear(); _actorTargets.Clear(); _mask = 0;
        _targetL = SwingCombatWeb.TargetL; _targetR = SwingCombatWeb.TargetR;
        _rivalL = SwingCombatWeb.RivalL; _rivalR = SwingCombatWeb.RivalR;
        if (_targetL != null) { _targets.Add(_targetL); _mask |= 1; }
        // A target held in both hands is added only once.
        if (_targetR != null) { if (_targetR != _targetL) _targets.Add(_targetR); _mask |= 2; }
        if (_rivalL != null) { _rivalTargets.Add(_rivalL); _mask |= 1; }
        if (_rivalR != null) { if (_rivalR != _rivalL) _rivalTargets.Add(_rivalR); _mask |= 2; }
        _civL = SwingCombatWeb.CivL; _civR = SwingCombatWeb.CivR;
        if (_civL != null) { _civTargets.Add(_civL); _mask |= 1; }
        if (_civR != null) { if (_civR != _civL) _civTargets.Add(_civR); _mask |= 2; }
        _actorL = SwingCombatWeb.ActorL; _actorR = SwingCombatWeb.ActorR;
        if (_actorL != null) { _actorTargets.Add(_actorL); _mask |= 1; }
        if (_actorR != null) { if (_actorR != _actorL) _actorTargets.Add(_actorR); _mask |= 2; }
        if (_targets.Count == 0 && _rivalTargets.Count == 0 && _civTargets.Count == 0 && _actorTargets.Count == 0) return false;
        float dx = dirX / m, dz = dirZ / m;
        // (ax, az) points opposite the transform's forward.
        float yaw = transform.eulerAngles.y * Mathf.Deg2Rad;
        float ax = -Mathf.Sin(yaw), az = -Mathf.Cos(yaw);
        // A direction within about 50° of straight behind (dot product above 0.64) snaps to
        // exactly behind.
        if (dx * ax + dz * az > .64f) { dx = ax; dz = az; }
        _active = true; _launched = false; _t = 0f; _dirX = dx; _dirZ = dz;
        // Stagger is reset on opponents and rivals as the throw starts.
        for (int i = 0; i < _targets.Count; i++) _targets[i].staggerT = 0f;
        for (int i = 0; i < _rivalTargets.Count; i++) _rivalTargets[i].staggerT = 0f;
        return true;
    }
    private void StepThrow(float dt)
    {
        if (!_active) return;
        _t += dt;
        // This block runs once per throw, on the first step at or past LaunchAt.
        if (!_launched && _t >= LaunchAt)
        {
            _launched = true;
            // The hit uses 1.85 × WebForce with a fixed upward value of 96.
            float force = WebForce * 1.85f, up = 96f;
            for (int i = 0; i < _targets.Count; i++)
            { _targets[i].cd = 0f; SwingOpponentDamage.Hit(_targets[i], _dirX, _dirZ, force, up, null); }
            for (int i = 0; i < _rivalTargets.Count; i++)
            { _rivalTargets[i].cd = 0f; _rivalTargets[i].TakeHit(_dirX, _dirZ, force, up); }
            for (int i = 0; i < _civTargets.Count; i++)
            { _civTargets[i].hitCd = 0f; SwingBystanders.HisBlow(_civTargets[i], _dirX, _dirZ, force, up, true); }
            for (int i = 0; i < _actorTargets.Count; i++)
            {
                var ga = _actorTargets[i];
                if (ga == null) continue;
                ga.Struck(_dirX, _dirZ, force, up, false, ga.Body, "slung on a web");
            }
            // The player is tugged opposite the throw, by 6.5 when grounded and 3.5 in the air.
            float pull = motor && motor.Grounded ? 6.5f : 3.5f;
            if (_rb && !_rb.isKinematic)
            {
                Vector3 v = _rb.linearVelocity; v.x -= _dirX * pull / U; v.z -= _dirZ * pull / U; _rb.linearVelocity = v;
            }
            if (combat) combat.AddShake(0.55f);
            // A hand is cleared only if it still holds the snapshotted target, so a new grab made
            // during the windup is kept.
            if (_targetL != null && SwingCombatWeb.TargetL == _targetL) SwingCombatWeb.ClearHand(true);
            if (_targetR != null && SwingCombatWeb.TargetR == _targetR) SwingCombatWeb.ClearHand(false);
            if (_rivalL != null && SwingCombatWeb.RivalL == _rivalL) SwingCombatWeb.ClearHand(true);
            if (_rivalR != null && SwingCombatWeb.RivalR == _rivalR) SwingCombatWeb.ClearHand(false);
            if (_civL != null && SwingCombatWeb.CivL == _civL) SwingCombatWeb.ClearHand(true);
            if (_civR != null && SwingCombatWeb.CivR == _civR) SwingCombatWeb.ClearHand(false);
            if (_actorL != null && SwingCombatWeb.ActorL == _actorL) SwingCombatWeb.ClearHand(true);
            if (_actorR != null && SwingCombatWeb.ActorR == _actorR) SwingCombatWeb.ClearHand(false);
        }
        // At Dur the snapshot is dropped and a new throw can start.
        if (_t >= Dur) { _active = false; _targets.Clear(); _rivalTargets.Clear(); _civTargets.Clear(); _actorTargets.Clear(); _targetL = _targetR = null; _rivalL = _rivalR = null; _civL = _civR = null; _actorL = _actorR = null; _mask = 0; }
    }
    /// <summary>
    /// During the windup, this counts the hands (0 to 2) whose snapshot holds o while the web no
    /// longer points to it.
    /// </summary>
    public int SlingHeldCountFor(SwingOpponent o)
    {
        if (!_active || _launched) return 0;
        int n = 0;
        if (_targetL == o && SwingCombatWeb.TargetL != o) n++;
        if (_targetR == o && SwingCombatWeb.TargetR != o) n++;
        return n;
    }
    public int SlingHeldCountFor(SwingRival rv)
    {
        // This is the same count for rivals, and it returns 0 for a null rival.
        if (!_active || _launched || rv == null) return 0;
        int n = 0;
        if (_rivalL == rv && SwingCombatWeb.RivalL != rv) n++;
        if (_rivalR == rv && SwingCombatWeb.RivalR != rv) n++;
        return n;
    }
}
}
