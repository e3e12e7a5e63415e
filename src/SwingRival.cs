/*
 * Simulates one rival fighter in its own scaled space, where Unity positions are multiplied by U.
 * It runs a string-keyed mode machine through approach, combo, backoff, ragdoll and getup. Update
 * handles the respawn countdown and enable toggling, then Physics, stagger, Separate and
 * FacePlayer. It then either steps the ragdoll or getup, or trades blows with the player and runs
 * the AI, and Present finishes by posing the rig. Health, Defeated, mode and cd are shared between
 * that loop and the outside entry points (TakeHit, Struck, Ring, CarStruck, RoundWhileDown,
 * Wound), which may change them between frames. Only GoRagdoll enters the ragdoll mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Swing.UnityPort {
  public sealed class SwingRival : MonoBehaviour {
    /// <summary>
    /// U converts Unity units to the internal units of pos and vel: reads multiply by U and writes
    /// divide by U. RigTorsoY is the chest height above pos.y in those units, and GetupDur is the
    /// getup length in seconds.
    /// </summary>
    private const float U = 6.76f; private const float RigTorsoY = 7.75f; private const float GetupDur = 1.05f;
    [Header("src RV")] public const float MaxHealth = 6.0f;
    [Tooltip("The blue rival — the one who fights back properly and respawns.")] public bool rivalEnabled = true;
    /// <summary>
    /// Holds the enabled state last applied, so Update hides the mesh and clears combat state only
    /// when rivalEnabled or the story state actually changes.
    /// </summary>
    private bool _rivalEnabledApplied = true;
    /// <summary>
    /// pos and vel are in scaled units. facing is a yaw in radians measured with Atan2(dx, dz), so
    /// 0 faces +z.
    /// </summary>
    public Vector3 pos; public Vector3 vel; public float facing;
    /// <summary>
    /// punchT counts up from .01 while a punch plays. hitT and comboCool count down to zero.
    /// </summary>
    public float driverHitUntil; public float punchT; public float hitT; public float comboCool;
    public float ragdollT; public float getupT; public float ragdollFall;
    public int punchStage; public bool punchHit;
    public float staggerT; public float staggerX; public float staggerZ;
    /// <summary>
    /// cd is a hit cooldown: TakeHit returns at once while it is above zero.
    /// </summary>
    public float health = MaxHealth; public float cd;
    public bool grounded = true; public string mode = "approach"; public float aiCool = 0.5f; public float staggerDur = 0.38f;
    /// <summary>
    /// Elsewhere, _rag node 0 serves as the body's ground point and node 1 as the chest.
    /// </summary>
    private Transform _root; private SwingProceduralRig _rig; private SwingRigRagdoll _rag = new SwingRigRagdoll(); float _ragdollFacingY;
    private SwingRivalAnim.Memory _animMemory = new SwingRivalAnim.Memory();
    private Transform _playerT; private Rigidbody _playerRb; private SwingPlayerCombatState _playerCombat; private SwingCombat _playerAttack;
    /// <summary>
    /// The player combo stage that has already landed, so each stage damages only once. It resets
    /// to -1 when the player's attack ends.
    /// </summary>
    private float _walkPhase; private int _struckStage = -1;
    public float villainSkill = 0.50f;
    /// <summary>
    /// The most recently enabled instance. Ring strikes only this one.
    /// </summary>
    private static SwingRival _live;
    public bool Defeated { get; private set; }

    public Vector3 ChestPos {
      // Returns ragdoll node 1 while ragdolling, or during getup with a built rig, and otherwise a
      // point RigTorsoY above pos. The result is in scaled units, so callers divide by U.
      get { var c = new Vector3(pos.x, pos.y + RigTorsoY, pos.z); if (_ragLive) return _rag.N[1].pos;
        if (mode == "getup" && _rig != null && _rig.RigBuilt) return _rag.N[1].pos; return c; }
    }
    public bool Down => mode == "ragdoll" || mode == "getup";
    public SwingRigRagdoll Rag => _rag;

    void Start() {
      var p = FindFirstObjectByType<SwingPlayerMotor>();
      if (p) { _playerT = p.transform; _playerRb = p.GetComponent<Rigidbody>(); _playerCombat = p.GetComponent<SwingPlayerCombatState>(); _playerAttack = p.GetComponent<SwingCombat>(); }
      // Spawns 120 scaled units along +x from the arena centre, dropped onto the ground with the
      // probe starting 400 units above.
      pos = new Vector3(SwingOpponentDirector.ArenaX + 120f, 0f, SwingOpponentDirector.ArenaZ);
      pos.y = SwingCityBoxes.GroundHeightAt(pos.x, pos.z, pos.y + 400f);
      Build();
    }

    void Build() {
      // The mesh sits on a child so Devoured can hide it with SetActive while this component keeps
      // running Update and the respawn countdown.
      _root = new GameObject("RivalMesh").transform; _root.SetParent(transform, false);
      _rig = _root.gameObject.AddComponent<SwingProceduralRig>();
      if (!_rig.RigBuilt) _rig.BuildRig();
      // With the rig component disabled, Present is what poses it each frame, through
      // SwingRivalAnim or PoseFromRagdoll.
      _rig.enabled = false;
      var data = SwingCharacterSkin.Default(); data.outfitPreset = 48; data.skinColor = BlueSkin; data.clothingColor = "";
      data.parts.Clear();
      // If skinning throws, the exception is logged and the collected renderers get the two
      // fallback materials built below.
      try { SwingCharacterSkin.Apply(_rig, data); }
      catch (System.Exception ex) { Debug.LogException(ex);
        var body = Mat("RivalBody", 0x0D1A8C, 0.35f, 0.3f, 0x1A00C8, 0.85f);
        var limb = Mat("RivalLimb", 0x14239E, 0.45f, 0.2f, 0x1400A0, 0.6f);
        var head = new List<Renderer>(32); var limbs = new List<Renderer>(32); var accessories = new List<Renderer>(4);
        _rig.CollectSkin(head, limbs, accessories);
        foreach (var r in head) r.sharedMaterial = body; foreach (var r in limbs) r.sharedMaterial = limb; foreach (var r in accessories) r.sharedMaterial = body;
      }
    }

    /// <summary>
    /// Glossiness is taken as 1 minus roughness. Emission is set only when the shader exposes
    /// _EmissionColor.
    /// </summary>
    static Material Mat(string name, int colorHex, float roughness, float metalness, int emissionHex, float emissionIntensity) {
      var shader = Shader.Find("Standard"); var c = Hex(colorHex); var e = Hex(emissionHex) * emissionIntensity;
      var m = new Material(shader) { name = name, color = c };
      m.SetFloat("_Glossiness", 1f - roughness); m.SetFloat("_Metallic", metalness);
      if (m.HasProperty("_EmissionColor")) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", e); }
      return m;
    }
    /// <summary>
    /// Unpacks a 0xRRGGBB integer with opaque alpha; for example 0x336699 becomes (51/255, 102/255,
    /// 153/255, 1).
    /// </summary>
    static Color Hex(int rgb) => new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f);

    public SwingProceduralRig Rig => _rig;
    public bool Devouring => _devouredT > 0;
    private float _devouredT; private float _downFor; private const float Toughness = 2.0f;
    /// <summary>
    /// Removes the rival from play for 20 seconds with the mesh hidden. Update then respawns him at
    /// the spawn point with full health.
    /// </summary>
    public void Devoured() { SwingCombatWeb.ClearTarget(this); _devouredT = 20f; mode = "approach"; vel = Vector3.zero; hitT = 0; punchT = 0; staggerT = 0; if (_root != null) _root.gameObject.SetActive(false); }

    void Update() {
      if (_playerT == null || _root == null) return;
      // If the rival is disabled when the countdown ends, the timer is held at 0.01 so the respawn
      // waits and is checked again next frame.
      if (_devouredT > 0) { _devouredT -= Time.deltaTime; if (_devouredT > 0) return;
        if (!rivalEnabled) { _devouredT = 0.01f; return; }
        health = MaxHealth; Defeated = false; mode = "approach"; ragdollT = 0; getupT = 0; ragdollFall = 0; aiCool = .5f; cd = 0;
        pos = new Vector3(SwingOpponentDirector.ArenaX + 120f, 0, SwingOpponentDirector.ArenaZ); pos.y = SwingCityBoxes.GroundHeightAt(pos.x, pos.z, pos.y + 400f); vel = Vector3.zero;
        SwingFleshDummy.Clear(_root); _root.gameObject.SetActive(true);
      }
      // A defeated body left lying out of view for a long while leaves the world quietly.
      if (Defeated && rivalEnabled) { _downFor += Time.deltaTime;
        // After 40 seconds down, and only once the spot is hidden from view, the body is devoured
        // and the respawn cycle begins.
        if (_downFor > 40f && SwingBystanders.HiddenFromView(pos + Vector3.up * 8f)) { _downFor = 0f; Devoured(); return; }
      } else _downFor = 0f;
      // The rival is inactive either when switched off or while story play runs.
      bool on = rivalEnabled && !SwingSaveGame.InStory;
      if (on != _rivalEnabledApplied) { _rivalEnabledApplied = on;
        if (!on) { SwingCombatWeb.ClearTarget(this); mode = "approach"; hitT = 0; punchT = 0; staggerT = 0; vel = Vector3.zero; }
        if (_root != null) _root.gameObject.SetActive(on);
      }
      if (!on) return;
      // Capping dt at .033 keeps one long frame from moving him far enough to pass through a box.
      // p is the player position in scaled units.
      float dt = Mathf.Min(Time.deltaTime, .033f); var p = _playerT.position * U;
      Physics(dt);
      cd = Mathf.Max(0f, cd - dt);
      if (staggerT > 0) { staggerT = Mathf.Max(0f, staggerT - dt); vel.x += staggerX * 4f * dt; vel.z += staggerZ * 4f * dt; }
      Separate(p);
      FacePlayer(dt, p);
      // Ragdoll and getup skip strike checks and AI entirely.
      if (mode == "ragdoll") { StepRagdoll(dt); Present(dt); return; }
      // During getup ragdollFall drains over 0.4 s. When getupT runs out he returns to approach
      // with a 0.4 s AI delay.
      if (mode == "getup") { ragdollFall = Mathf.Max(0, ragdollFall - dt / 0.4f); getupT = Mathf.Max(0, getupT - dt); if (getupT <= 0) { mode = "approach"; aiCool = .4f; ragdollFall = 0; } Present(dt); return; }
      // When the player stands exactly on him, dist becomes 1 so the dx/dist direction terms below
      // never divide by zero.
      float dx = p.x - pos.x, dz = p.z - pos.z, dist = Mathf.Sqrt(dx*dx + dz*dz); if (dist < .0001f) dist = 1f;
      TakePlayerStrikes(p, dx, dz, dist);
      // A strike that spent his health has put him down for good: the AI's backoff must not stand him up this frame.
      if (Defeated) { Present(dt); return; }
      LandOwnPunch(p, dist);
      StepAI(dt, dx, dz, dist); Present(dt);
    }

    void Physics(float dt) {
      vel.y -= 155 * dt; pos += vel * dt;
      var boxes = SwingCityBoxes.Boxes;
      // Boxes whose top is below pos.y are skipped so he can stand on them. Other boxes act as
      // walls grown by radius 1.4, and he is pushed out along the axis of least penetration. For
      // example, 0.3 inside the left face and 2 from both z faces snaps x to mnX, zeroes vel.x and
      // keeps 85% of vel.z.
      for (int i = 0; i < boxes.Count; i++) { var b = boxes[i]; if (pos.y >= b.top) continue;
        const float r = 1.4f; float mnX=b.MinX-r, mxX=b.MaxX+r, mnZ=b.MinZ-r, mxZ=b.MaxZ+r;
        if (pos.x <= mnX || pos.x >= mxX || pos.z <= mnZ || pos.z >= mxZ) continue;
        float dLX=pos.x-mnX, dRX=mxX-pos.x, dNZ=pos.z-mnZ, dPZ=mxZ-pos.z;
        if (Mathf.Min(dLX,dRX) < Mathf.Min(dNZ,dPZ)) { pos.x = dLX<dRX?mnX:mxX; vel.x = 0; vel.z *= .85f; }
        else { pos.z = dNZ<dPZ?mnZ:mxZ; vel.z = 0; vel.x *= .85f; }
      }
      // The rival yields to parked cars, but not while ragdolling: a body hooked
      // under a car must be able to slide out (or be driven out).
      if (mode != "ragdoll") SwingCarHulls.KeepOut(ref pos, 0.3f * U);
      // The ground probe starts 2.5 units above so small steps are still found.
      float gnd = SwingCityBoxes.GroundHeightAt(pos.x, pos.z, pos.y + 2.5f);
      if (pos.y <= gnd) { pos.y = gnd; vel.y = 0; grounded = true; } else grounded = false;
      // Horizontal speed keeps 12% per second of grounded travel. At dt .033 the factor is about
      // 0.932.
      if (grounded) { float drag = Mathf.Pow(.12f, dt); vel.x *= drag; vel.z *= drag; }
    }

    /// <summary>
    /// Treats both bodies as circles of radius 2.3 that overlap when closer than 4.6 horizontally
    /// and within 9 vertically at chest height. The correction is shared 72% to the rival and 28%
    /// to the player. At d = 3.6, overlap = 1/3.6, so the total push is 1.0 unit: 0.72 for him and
    /// 0.28 for the player.
    /// </summary>
    void Separate(Vector3 p) {
      float dx = pos.x - p.x, dz = pos.z - p.z; float d2 = dx*dx + dz*dz;
      float dy = Mathf.Abs(pos.y + RigTorsoY * .5f - (p.y + 6f)); const float r = 2.3f;
      // Exactly coincident positions give no direction to push along, so they are left alone.
      if (d2 >= (2f * r) * (2f * r) || d2 <= 1e-6f || dy >= 9f) return;
      float d = Mathf.Sqrt(d2); float overlap = (2f * r - d) / d;
      pos.x += dx * overlap * .72f; pos.z += dz * overlap * .72f;
      if (_playerT) { var pp = _playerT.position * U; pp.x -= dx * overlap * .28f; pp.z -= dz * overlap * .28f; _playerT.position = pp / U; }
      float nx = dx / d, nz = dz / d;
      // Only the velocity component driving each body into the other is removed. Sideways motion
      // is kept.
      if (_playerRb) { var pv = _playerRb.linearVelocity * U; float pn = pv.x*nx + pv.z*nz; if (pn > 0) { pv.x -= nx*pn; pv.z -= nz*pn; _playerRb.linearVelocity = pv / U; } }
      float rvn = vel.x*nx + vel.z*nz; if (rvn < 0) { vel.x -= nx*rvn; vel.z -= nz*rvn; }
    }

    void FacePlayer(float dt, Vector3 playerPos) {
      float dx = playerPos.x - pos.x, dz = playerPos.z - pos.z; if (dx*dx+dz*dz <= .04f) return;
      // DeltaAngle gives the shortest signed turn, so facing wraps cleanly across ±π. Each frame
      // closes a dt×6 share of the gap, or dt×1.5 while getting up.
      float desired = Mathf.Atan2(dx, dz); float diff = Mathf.DeltaAngle(facing * Mathf.Rad2Deg, desired * Mathf.Rad2Deg) * Mathf.Deg2Rad;
      facing += diff * Mathf.Min(1f, dt * (mode == "getup" ? 1.5f : 6f));
    }

    void TakePlayerStrikes(Vector3 p, float dx, float dz, float dist) {
      if (_playerAttack == null) return;
      if (!_playerAttack.Active) _struckStage = -1;
      float local = _playerAttack.Progress;
      // A player attack hurts only inside these windows of its progress: 18–82% for punches and
      // 30–74% for kicks.
      bool punchActive = _playerAttack.Active && _playerAttack.ComboKind == SwingCombat.Kind.Punch && local >= .18f && local < .82f;
      bool kickActive = _playerAttack.Active && _playerAttack.ComboKind == SwingCombat.Kind.Kick && local >= .30f && local < .74f;
      int stage = Mathf.Clamp(_playerAttack.Stage, 0, 2);
      float rivalChest = pos.y + RigTorsoY;
      float dy = Mathf.Abs(p.y + 6f - rivalChest); // striker chest vs struck chest.
      // Punch damage is 1, 1.4 and 1.9 for stages 0, 1 and 2, with knockback scaled the same way.
      // Stage 1 from full health leaves 4.6. Stage 2, or a lethal hit, ragdolls him; lighter hits
      // send him to backoff.
      if (punchActive && stage != _struckStage && dist < 8.5f && dy < 5f) {
        _struckStage = stage; var sfxAt = ChestPos / U; SwingSfx.Strike(false, stage >= 2, sfxAt); SwingRumble.Strike(stage >= 2);
        float f = stage == 1 ? 1.4f : stage == 0 ? 1f : 1.9f;
        health -= f; hitT = .6f + stage * .1f; vel.x -= dx / dist * 22f * f; vel.z -= dz / dist * 22f * f; vel.y = 6f * f; grounded = false;
        if (health <= 0f) Defeated = true;
        if (stage >= 2 || Defeated) GoRagdoll(-dx/dist, -dz/dist, 74f + f*22f, 1.4f); else mode = "backoff";
        if (_playerCombat) _playerCombat.AddShake(stage == 1 ? .6f : stage == 0 ? .4f : .95f);
        Debug.Log("[SWING] rival · his punch lands, stage " + stage + ": health " + health.ToString("0.0"));
      } else if (kickActive && stage != _struckStage && dist < 9.5f && dy < 6f) {
        _struckStage = stage; var sfxAt = ChestPos / U; SwingSfx.Strike(true, stage >= 2, sfxAt); SwingRumble.Strike(true);
        health -= 1.2f; hitT = .55f; vel.x -= dx / dist * 18f; vel.z -= dz / dist * 18f; vel.y = 5f; grounded = false;
        if (health <= 0f) Defeated = true;
        GoRagdoll(-dx/dist, -dz/dist, 96f, 1.3f);
        if (_playerCombat) _playerCombat.AddShake(.5f);
        Debug.Log("[SWING] rival · his kick lands: health " + health.ToString("0.0"));
      }
    }

    void LandOwnPunch(Vector3 p, float dist) {
      // His punch lands at most once per swing, and only after 40% of its 0.55 s (0.22 s). The
      // player must be within 8.5 horizontally and 5 vertically at chest height. Stages 1 and 2
      // count as heavy.
      if (punchT <= 0 || punchHit) return;
      float ext = punchT / .55f; if (ext <= .4f) return;
      if (dist >= 8.5f || Mathf.Abs(p.y + 6f - (pos.y + RigTorsoY)) >= 5f) return;
      punchHit = true; float dx = p.x - pos.x, dz = p.z - pos.z; float d = Mathf.Sqrt(dx*dx+dz*dz); if (d < .0001f) d = 1f;
      var sfxAt = new Vector3(p.x, p.y + 6f, p.z) / U; bool heavy = punchStage >= 1; SwingSfx.Strike(false, heavy, sfxAt);
      _playerCombat?.TakeRivalBlow(dx/d, dz/d, heavy);
    }

    void StepAI(float dt, float dx, float dz, float dist) {
      hitT = Mathf.Max(0, hitT - dt); aiCool = Mathf.Max(0, aiCool - dt); comboCool = Mathf.Max(0, comboCool - dt);
      // While a punch plays, nothing else in the AI runs. At 0.55 s it chains to the next stage,
      // up to stage 2, if the player is still within 9. Otherwise it ends the combo with a 0.9–1.5
      // s cooldown and backs off.
      if (punchT > 0) { punchT += dt;
        if (punchT > .55f) {
          if (punchStage < 2 && dist < 9f && comboCool <= 0) { punchStage++; punchT = .01f; punchHit = false; }
          else { punchT = 0; punchStage = 0; comboCool = .9f + UnityEngine.Random.value*.6f; mode = "backoff"; aiCool = .5f; }
        }
        return;
      }
      if (hitT > 0) { mode = "backoff"; return; }
      // Backoff lasts until aiCool runs out, then he returns to approach.
      if (mode == "backoff") { float sf = Mathf.Cos(facing), cf = -Mathf.Sin(facing); vel.x += cf*8f*dt; vel.z += sf*8f*dt; if (aiCool <= 0) mode = "approach"; }
      else if (mode == "approach") {
        // With villainSkill .5 the speed cap is 54 beyond 18 units and 34 nearer. He accelerates
        // at five times the cap per second and is clamped to it. Within 6.5 he stops closing and
        // enters combo once the cooldown has cleared.
        if (dist > 6.5f) { float speed = dist > 18f ? 44f + villainSkill*20f : 28f + villainSkill*12f; vel.x += dx/dist*speed*dt*5f; vel.z += dz/dist*speed*dt*5f;
          float s = Mathf.Sqrt(vel.x*vel.x + vel.z*vel.z); if (s > speed) { vel.x *= speed/s; vel.z *= speed/s; }
        } else if (comboCool <= 0) { mode = "combo"; aiCool = .2f; }
      }
      else if (mode == "combo" && aiCool <= 0 && punchT <= 0) { punchT = .01f; punchStage = 0; punchHit = false; }
    }

    public static SwingRival Live => _live;
    void OnEnable() { _live = this; }
    void OnDisable() { if (_live == this) _live = null; }

    /// <summary>
    /// True only when the rival is enabled, outside story and cutscenes, not devoured, and the mesh
    /// is active. Every outside hit checks this first.
    /// </summary>
    public bool Takes => isActiveAndEnabled && rivalEnabled && !SwingSaveGame.InStory && !SwingCutscene.Playing && _devouredT <= 0 && _root != null && _root.gameObject.activeInHierarchy;

    /// <summary>
    /// While ragdolling, a hit only adds shove and keeps the ragdoll going for at least 0.7 s more,
    /// with a cooldown capped at .18. Upright, force 80 or more ragdolls him and lighter force
    /// sends him to backoff. An explicit damage value is in weapon units; otherwise damage comes
    /// from force.
    /// </summary>
    public void TakeHit(float nx, float nz, float force, float up, float hitCooldown = .25f, float? damage = null) {
      if (cd > 0) return; if (!Takes) return; var hc = (pos + Vector3.up * 9f) / U; SwingSfx.PersonHit(this, hc, false, true);
      float len = Mathf.Sqrt(nx*nx + nz*nz); if (len < .0001f) len = 1f; nx /= len; nz /= len;
      if (mode == "ragdoll") { vel.x += nx*force*.22f; vel.z += nz*force*.22f; vel.y = Mathf.Max(vel.y, up*.2f); ragdollT = Mathf.Max(ragdollT, .7f); cd = Mathf.Min(.18f, hitCooldown); return; }
      grounded = false; hitT = Mathf.Max(hitT, .45f + force * .005f);
      if (force >= 80f) { vel = Vector3.zero; GoRagdoll(nx, nz, force, 1.6f, up); }
      else { vel.x += nx*force*.22f; vel.z += nz*force*.22f; vel.y = Mathf.Max(vel.y, up*.2f); mode = "backoff"; aiCool = hitT; }
      cd = hitCooldown; health = Mathf.Max(0f, health - (damage.HasValue ? BulletDamageOnRivalScale(damage.Value) : ForceDamage(force)));
      // A blow that kills ragdolls him for 3 s with at least force 96, unless he is already
      // ragdolled.
      if (health <= 0f && !Defeated) { Defeated = true; if (mode != "ragdoll") GoRagdoll(nx, nz, Mathf.Max(force, 96f), 3f, up); }
    }

    /// <summary>
    /// Weapon damage 50 costs 50/100 × 6/2 = 1.5 health, so 200 takes him from full to zero.
    /// </summary>
    public static float BulletDamageOnRivalScale(float weaponDamage) => Mathf.Max(0f, weaponDamage) / 100f * MaxHealth / Toughness;
    /// <summary>
    /// Force below 96 does no damage. Force 100 costs 1.2.
    /// </summary>
    static float ForceDamage(float force) => force < 96f ? 0f : force * .012f;

    public void CarStruck(Transform car, Vector3 vel) {
      if (!Takes) return;
      // The last callback gives the current body point in Unity units: ragdoll node 0 while
      // ragdolling, otherwise 6 scaled units above pos.
      SwingCarGore.StruckRival(car, vel, pos / U, Flesh, Cloth, Ruined, () => (mode == "ragdoll" ? _rag.N[0].pos : pos + Vector3.up * 6f) / U);
    }

    SwingEnemyMesh _flesh;
    /// <summary>
    /// Built lazily. While the rig is not built the result is null, so the next access tries again.
    /// </summary>
    public SwingEnemyMesh Flesh => _flesh ??= (_rig != null && _rig.RigBuilt ? SwingEnemyMesh.Wrap(_rig.transform, _rig) : null);

    public bool RoundWhileDown(Vector3 from, Vector3 to, float hole, float force, float damage, bool crossfire, out Vector3 at) {
      // at falls back to the segment end when the round misses or is refused.
      at = to;
      if (!Takes || !Down) return false;
      var f = Flesh;
      if (f == null) return false;
      if (!SwingFleshDummy.RoundIntoDown(f, Cloth, _rag, null, from, to, hole, Ruined, null, () => _downFor = 0f, crossfire, out at)) return false;
      // If the round enters the downed body and he is not yet defeated, it also lands as a flat
      // TakeHit with a .03 cooldown and the round's damage.
      if (!Defeated) {
        var dir = to - from; dir.y = 0; dir = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
        TakeHit(dir.x, dir.z, force, 0, .03f, damage);
      }
      return true;
    }

    public void Wound(Vector3 at, Vector3 dir, float holeScale, bool crossfire = false) {
      if (!SwingBreakable.GoreOn || !Takes) return;
      var f = Flesh; if (f == null) return;
      var d = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward;
      if (crossfire) { SwingFleshDummy.Crossfire(f, at, d, holeScale, Cloth, Ruined); return; }
      SwingFleshDummy.Shot(f, at, d, holeScale, Cloth, Ruined);
    }
    /// <summary>
    /// Called when gore destroys the body. He dies at once and ragdolls opposite his facing.
    /// </summary>
    private void Ruined() {
      SwingCombatWeb.ClearTarget(this);
      if (Defeated) return;
      health = 0f; Defeated = true;
      if (mode != "ragdoll") GoRagdoll(-Mathf.Sin(facing), -Mathf.Cos(facing), 96f, 3f);
    }

    public bool Struck(float nx, float nz, float force, float up, bool lethal, Vector3 at, float wound = 0f) {
      if (!Takes) return false;
      // Lethal damage is given in weapon units, at least 100. Force 200 gives 2.4 / 0.03 = 80,
      // raised to 100, which is 3 health.
      float? dmg = null; if (lethal) dmg = Mathf.Max(100f, ForceDamage(force) / BulletDamageOnRivalScale(1f));
      var wasRagdoll = mode == "ragdoll";
      // Clearing cd first keeps a cooldown from an earlier hit from swallowing this one.
      cd = 0f;
      TakeHit(nx, nz, force, up, .25f, dmg);
      // A body already ragdolling gets its nodes launched again, because GoRagdoll returns early
      // in that mode.
      if (wasRagdoll && _rig != null && _rig.RigBuilt) _rag.Launch(Vector3.zero, nx, nz, force, up);
      if (lethal && wound > 0f && SwingBreakable.GoreOn) {
        float l = Mathf.Sqrt(nx*nx + nz*nz); var dir = l > .0001f ? new Vector3(nx/l, 0f, nz/l) : Vector3.forward;
        SwingBreakable.BloodSpray(at, (dir + Vector3.up * .6f).normalized, 30f);
        Wound(at, dir, wound);
      }
      return true;
    }
    /// <summary>
    /// Positions and radius here are in Unity units. depth is 1 at the centre and 0 at the rim, and
    /// force and lift are blended by it. With radius 10 and distance 4, depth is 0.6. Depth never
    /// exceeds 1, so the default lethalPast of 2 keeps the blast non-lethal. The return value is 1
    /// when the rival was struck and 0 otherwise.
    /// </summary>
    public static int Ring(Vector3 centre, float radius, float forceRim, float forceMid, float upRim, float upMid, float lethalPast = 2f, bool downToo = false) {
      var r = _live; if (r == null || radius <= 0f || !r.Takes || (r.Down && !downToo)) return 0; // live only, unless asked
      var at = (r.Down ? r.ChestPos : r.pos) / U;
      float dx = at.x - centre.x, dz = at.z - centre.z;
      var d = Mathf.Sqrt(dx*dx + dz*dz);
      if (d > radius || Mathf.Abs(at.y - centre.y) > Mathf.Max(radius, 2.5f)) return 0;
      var inv = d > .001f ? 1f / d : 0f; float depth = 1f - d / radius;
      bool lethal = depth > lethalPast;
      return r.Struck(dx * inv, dz * inv, Mathf.Lerp(forceRim, forceMid, depth), Mathf.Lerp(upRim, upMid, depth), lethal, r.ChestPos / U, lethal ? 1f + depth : 0f) ? 1 : 0;
    }
    /// <summary>
    /// Copies the rig's current joints into the ragdoll and launches them. When up is given, the
    /// launch starts with no vertical velocity so up alone sets the lift. Without a built rig it
    /// falls back to pushing vel.
    /// </summary>
    public void GoRagdoll(float nx, float nz, float force, float dur, float? up = null, int hurtJoint = -1) {
      if (mode == "ragdoll") return;
      float len = Mathf.Sqrt(nx*nx + nz*nz); if (len < .0001f) len = 1f; nx /= len; nz /= len;
      mode = "ragdoll"; ragdollT = dur; ragdollFall = 0; punchT = 0; punchStage = 0; punchHit = false; aiCool = 1.8f; cd = .3f;
      _ragdollFacingY = Mathf.Atan2(nx, nz); grounded = false;
      if (_rig != null && _rig.RigBuilt) _rag.Capture(_rig.ReadRagdollJointsSource());
      if (_rig != null && _rig.RigBuilt) {
        var ragdollVel = new Vector3(vel.x, up.HasValue ? 0f : Mathf.Max(vel.y, 4f), vel.z);
        _rag.Launch(ragdollVel, nx, nz, force, up);
        _rag.Think(new Vector3(nx, 0, nz), force, hurtJoint, !Defeated, up.HasValue, ChestPos);
      } else {
        vel.x += nx*force*.22f; vel.z += nz*force*.22f;
        vel.y = Mathf.Max(vel.y, up ?? force*.18f);
      }
    }

    void StepRagdoll(float dt) {
      // While a ragdoll is live, pos follows node 0 on the street surface with velocity zeroed. If
      // the ragdoll reports recovery he goes straight to backoff. Otherwise getup starts once
      // ragdollT is spent and the body has settled, with motion under .3 or age over 4. A defeated
      // rival never gets up.
      ragdollFall = Mathf.Min(1f, ragdollFall + dt / .4f);
      ragdollT = Mathf.Max(0f, ragdollT - dt);
      if (_ragLive) {
        _rag.Advance(dt);
        if (_rag.Brain.Recovered && !Defeated) {
          _rag.Brain.Recovered = false;
          var m = _rag.N[0].pos; pos = new Vector3(m.x, SwingCityBoxes.StreetSurfaceHeightAt(m.x, m.z), m.z);
          var heading = _rag.N[1].pos - m;
          if (Mathf.Sqrt(heading.x*heading.x + heading.z*heading.z) > .15f) facing = Mathf.Atan2(heading.x, heading.z);
          vel = Vector3.zero; grounded = true; ragdollT = 0;
          mode = "backoff"; aiCool = Mathf.Max(aiCool, .45f);
          return;
        }
        var c = _rag.N[0].pos; pos = new Vector3(c.x, SwingCityBoxes.StreetSurfaceHeightAt(c.x, c.z), c.z); vel = Vector3.zero; grounded = true; ragdollFall = 1;
        if (ragdollT <= 0f && !Defeated && (_rag.motion < .3f || _rag.age > 4f)) {
          var chest = _rag.N[1].pos - _rag.N[0].pos;
          if (Mathf.Sqrt(chest.x*chest.x + chest.z*chest.z) > .15f) facing = Mathf.Atan2(chest.x, chest.z);
          getupT = GetupDur; mode = "getup";
        }
        return;
      }
      // Without a built rig, getup waits until he is grounded and moving slower than 3.
      if (ragdollT <= 0f && !Defeated && grounded && vel.magnitude < 3f) { getupT = GetupDur; mode = "getup"; }
    }

    bool _ragLive => _rig != null && _rig.RigBuilt && mode == "ragdoll";

    void Present(float dt) {
      float h = Mathf.Sqrt(vel.x*vel.x + vel.z*vel.z);
      // Cadence shortens with speed. At h = 30, stepCad is .75 and runCad is 0, so cad is .475.
      // The phase advances only while grounded and moving faster than .5.
      float stepCad = Mathf.Clamp01((h-15f)/20f), runCad = Mathf.Clamp01((h-36f)/14f);
      var cad = .61f - stepCad*.18f - runCad*.12f;
      var stride = Mathf.Min(5.8f, _rig.strideBase + h * _rig.strideCoefficient);
      var phaseSpeed = h * cad / (2f * Mathf.Max(.4f, stride));
      float target = grounded ? Mathf.Clamp(phaseSpeed, 1f, 28f) : 0f;
      if (grounded && h > .5f) _walkPhase += target * dt;
      // A ragdoll pose is absolute, so the root sits at pos with no rotation.
      if (mode == "ragdoll") { _root.position = pos / U; _root.rotation = Quaternion.identity;
        _rig.PoseFromRagdoll(_rag); return; }
      SwingRivalAnim.Apply(_rig, new SwingRivalAnim.State {
        PositionSource = pos, VelocitySource = vel, PlayerPositionSource = _playerT ? _playerT.position * U : pos,
        Facing = facing, WalkPhase = _walkPhase, HitTime = hitT, PunchTime = punchT, PunchStage = punchStage,
        Grounded = grounded, Mode = mode
      }, _animMemory, dt);
      if (mode == "getup" && _rig.RigBuilt) {
        // Blend the ragdolled joints back to the rig's own pose over getupT.
        var want = _rig.ReadRagdollJointsSource(); float u = 1f - Mathf.Clamp01(getupT / GetupDur);
        // Smoothstep easing: u = .25 gives .156 and u = .5 gives .5, so the blend starts and ends
        // gently.
        float e = u * u * (3f - 2f * u);
        for (int i = 0; i < 15 && i < want.Length; i++) { var n = _rag.N[i]; n.pos = Vector3.Lerp(n.pos, want[i], e); n.prev = n.pos; }
        _root.position = pos / U; _root.rotation = Quaternion.identity; _rig.PoseFromRagdoll(_rag);
      }
    }
    /// <summary>
    /// The cloth colour passed to the car and gore calls above.
    /// </summary>
    public static readonly Color Cloth = new Color(.07f, .07f, .08f);
    public const string BlueSkin = "#B07A55";
  }
}
