/*
 * Simulates visible enemy and world gunfire as pooled tracer beads that fly at a fixed speed and
 * are tested against the world every frame instead of hitting instantly. Three fire methods seed a
 * tracer from the pool: FireGunnerShot for an opponent's aimed round, FireGhost for a cosmetic
 * replica, and FireFrom for an ownerless shot with its own range. Update then advances each live
 * tracer in sub-steps, running an ordered chain of hit tests where the first test that claims the
 * round ends it. The shared static buffers _lineHits, _path and _pathBroke are reused by every
 * raycast and by each tracer's path in turn. Positions are held in the game's source units and
 * divided by U whenever they are handed to physics or scene code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Swing.UnityPort
{
    /// <summary>
    /// Fast, visible bullets. Gunners use real muzzle fire instead of instant hits.
    /// </summary>
    public sealed class SwingBullets : MonoBehaviour
    {
        /// <summary>
        /// Scale between the source units used for tracer positions and velocities and the scene
        /// space used by physics: dividing by U converts to scene space, multiplying converts back.
        /// </summary>
        private const float U = 6.76f;
        public const float BulletSpeed = 430f;
        public const float BulletRange = 620f;
        /// <summary>
        /// Flight time that covers the full range at constant speed: 620 / 430 ≈ 1.44 s.
        /// </summary>
        public const float BulletLife = BulletRange / BulletSpeed;
        public const float DmgRifle = 9f;
        public const float DmgPistol = 6f;

        /// <summary>
        /// Set in Awake, so the component awakened last is the one reached through Instance.
        /// </summary>
        public static SwingBullets Instance { get; private set; }

        /// <summary>
        /// Tracer pool. Entries are reused once they are no longer alive and are never removed, so
        /// the list only grows to the peak number of rounds in flight at once.
        /// </summary>
        private readonly List<Tracer> _tracers = new List<Tracer>(64);
        private Material _tracerMat;
        private Mesh _boxMesh;
        private SwingOpponentDirector _director;
        private SwingPlayerCombatState _player;
        /// <summary>
        /// Shared hit buffer for every raycast here. RaycastNonAlloc fills at most 12 entries, so
        /// on a crowded line any hits beyond that are not seen.
        /// </summary>
        private static readonly RaycastHit[] _lineHits = new RaycastHit[12];
        /// <summary>
        /// Points, in scene units, along the current tracer's flight this frame. The list is
        /// cleared at the start of each tracer's step in Update and consumed by PassedGlass.
        /// </summary>
        private static readonly List<Vector3> _path = new List<Vector3>(10);
        /// <summary>
        /// Filled by SwingCarGlass.BreakAlongPath and read by PassedGlass per segment of _path.
        /// </summary>
        private static readonly List<bool> _pathBroke = new List<bool>(10);
        /// <summary>
        /// Lazily cached player root for IsPlayer. It is looked up again on each call while it is
        /// still null.
        /// </summary>
        private static Transform _playerRoot;
        private const float VehicleReach = 40f;
        /// <summary>
        /// Last time each car was granted a dent by DentNow. The dictionary is cleared outright
        /// once it grows past 512 entries.
        /// </summary>
        private static readonly Dictionary<SwingTraffic.Car, float> _dents = new Dictionary<SwingTraffic.Car, float>(64);
        private const float DentEvery = 0.1f;
        private const int DentsAFrame = 1;
        /// <summary>
        /// Frame number that _dentsNow counts for. When the frame changes, the count resets.
        /// </summary>
        private static int _dentFrame = -1;
        private static int _dentsNow;

        /// <summary>
        /// One pooled round. p, v, travelled, range and swept are in source units, and life is in
        /// seconds.
        /// </summary>
        private sealed class Tracer
        {
            public bool alive;
            public Transform mesh;
            public Vector3 p;
            public Vector3 v;
            public float life;
            public float travelled;
            /// <summary>
            /// Shooter, or null for FireFrom rounds and for ghosts without a shooter. It decides
            /// the rifle-or-pistol choices and which faction the round passes through.
            /// </summary>
            public SwingOpponent owner;
            /// <summary>
            /// Set once the whiz sound has played near the player, so each round whizzes at most
            /// once.
            /// </summary>
            public bool whizzed;
            /// <summary>
            /// A ghost only draws, makes sounds and breaks glass, walls and lights. Update skips
            /// every damage test for it except RoundStops on a solid hit.
            /// </summary>
            public bool ghost;
            /// <summary>
            /// Position already passed to the light and glass checks, so each frame starts its path
            /// where the last one ended.
            /// </summary>
            public Vector3 swept;
            public float range = BulletRange;
        }

        /// <summary>
        /// Line-of-sight test for a gunner. It first runs a physics ClearLine from the muzzle to
        /// the target, lifted 6 units for the player or 1.5 otherwise. It then checks four evenly
        /// spaced inner points of that line against the city box footprints, at 1/5, 2/5, 3/5 and
        /// 4/5 of the way, and fails if any of them lies inside a box.
        /// </summary>
        public static bool GunnerLOS(SwingOpponent o, Vector3 target, bool targetIsPlayer)
        {
            Vector3 muzzle = o.N[1].pos;
            float tx = target.x, ty = target.y + (targetIsPlayer ? 6f : 1.5f), tz = target.z;
            if (!ClearLine(muzzle, new Vector3(tx, ty, tz))) return false;
            var boxes = SwingCityBoxes.Boxes;
            // Only the four inner samples are tested. With the endpoints left out, a target
            // standing in a box's footprint is not rejected by this loop.
            for (int s = 1; s <= 4; s++)
            {
                float f = s / 5f;
                float px = muzzle.x + (tx - muzzle.x) * f, py = muzzle.y + (ty - muzzle.y) * f, pz = muzzle.z + (tz - muzzle.z) * f;
                for (int i = 0; i < boxes.Count; i++)
                {
                    var b = boxes[i];
                    if (py >= b.top) continue;
                    // A baseY of 0 means the box reaches down to the ground. Otherwise, points at
                    // or below its base pass under it.
                    if (b.baseY != 0f && py <= b.baseY) continue;
                    if (px > b.MinX && px < b.MaxX && pz > b.MinZ && pz < b.MaxZ) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Caches the director and player that Update and Heard depend on. If either is absent, the
        /// damage and proximity tests that need it are skipped.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            _director = FindFirstObjectByType<SwingOpponentDirector>();
            _player = FindFirstObjectByType<SwingPlayerCombatState>();
            _tracerMat = new Material(Shader.Find("Unlit/Color")) { color = Hex(0xFFE9A0) };
            _boxMesh = SwingPrimitives.Cube;
        }

        /// <summary>
        /// Unpacks a 0xRRGGBB integer: bits 16-23 give red, bits 8-15 give green and bits 0-7 give
        /// blue, each divided by 255.
        /// </summary>
        private static Color Hex(int rgb) =>
            new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);

        /// <summary>
        /// Creates a hidden pooled bead under this object. Its long local z axis is later aligned
        /// with the velocity by LookRotation in Update.
        /// </summary>
        private Tracer NewTracer()
        {
            var go = new GameObject("Tracer", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(transform, false);
            go.GetComponent<MeshFilter>().sharedMesh = _boxMesh;
            var mr = go.GetComponent<MeshRenderer>();
            mr.sharedMaterial = _tracerMat;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // Sized in source units and divided by U, so the bead is 5.2 source units long and
            // 0.22 across.
            go.transform.localScale = new Vector3(0.22f, 0.22f, 5.2f) / U;
            go.SetActive(false);
            var t = new Tracer { mesh = go.transform };
            _tracers.Add(t);
            return t;
        }

        /// <summary>Raycasts metres → metres.</summary>
        public static bool ClearLine(Vector3 fromSrc, Vector3 toSrc)
        {
            // Both ends are scaled by 1/U before the ray is cast.
            Vector3 from = fromSrc / U;
            Vector3 dVec = toSrc / U - from;
            float d = dVec.magnitude;
            // A near-zero span counts as a clear line.
            if (d < 0.001f) return true;
            // The mask ~4 leaves out layer 2, and trigger colliders are ignored. Hit order does
            // not matter here, because any blocking hit fails the test.
            int n = Physics.RaycastNonAlloc(new Ray(from, dVec / d), _lineHits, d, ~4, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = _lineHits[i].collider;
                if (c == null) continue;
                // The player, apartment glass and moving (non-kinematic) rigidbodies do not block
                // the line. Any other collider does.
                if (IsPlayer(c)) continue;
                if (c.GetComponent<SwingApartmentGlass>() != null) continue;
                var rb = c.attachedRigidbody;
                if (rb != null && !rb.isKinematic) continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses IsChildOf, which is also true for the root itself, so every collider on the player
        /// hierarchy counts.
        /// </summary>
        private static bool IsPlayer(Collider c)
        {
            if (_playerRoot == null)
            {
                var m = FindFirstObjectByType<SwingPlayerMotor>();
                if (m != null) _playerRoot = m.transform;
            }
            return _playerRoot != null && c.transform.IsChildOf(_playerRoot);
        }

        /// <summary>First street thing along a ray, body shapes out.</summary>
        private static bool FirstSolid(Vector3 fromSrc, Vector3 toSrc, out RaycastHit hit)
        {
            // hit stays default whenever false is returned.
            hit = default;
            Vector3 from = fromSrc / U;
            Vector3 dVec = toSrc / U - from;
            float d = dVec.magnitude;
            if (d < 0.00001f) return false;
            int n = Physics.RaycastNonAlloc(new Ray(from, dVec / d), _lineHits, d, ~4, QueryTriggerInteraction.Ignore);
            // RaycastNonAlloc results come unsorted, so the loop keeps the closest qualifying hit
            // by its distance.
            float best = float.MaxValue;
            bool any = false;
            for (int i = 0; i < n; i++)
            {
                var h = _lineHits[i];
                if (h.collider == null) continue;
                if (IsPlayer(h.collider)) continue;
                if (h.distance >= best) continue;
                // Rounds from the hull end at the cab-bottom sill.
                if (SwingGunner.CarBox(h.collider)) continue;
                best = h.distance;
                hit = h;
                any = true;
            }
            return any;
        }

        /// <summary>Fire from an enemy's own muzzle (aimAt already aimed here).</summary>
        public void FireGunnerShot(SwingOpponent o, Vector3 aimAt, bool atPlayer, Vector3 playerVel)
        {
            // Every crook shot reports the anchor to the cop cars. Only a non-city crook's first
            // shot, while no alarm is set, raises the alarm.
            if (o.faction == "crook") SwingCopCars.Report(o.anchor);
            // Raising the alarm also records the site, alerts bystanders and zeroes every cop's
            // tgtCd.
            if (o.faction == "crook" && !o.cityCrook && !SwingOpponentAI.CrookAlarm)
            {
                SwingOpponentAI.CrookAlarm = true;
                SwingOpponentAI.CrookAlarmSite = o.N != null ? o.N[1].pos : o.anchor;
                SwingBystanders.TriggerAlert(o.anchor.x, o.anchor.z);
                if (_director != null)
                    foreach (var p in _director.Opponents)
                        if (p.faction == "cop") p.tgtCd = 0f;
            }
            // The muzzle starts at body node 9 and moves to the gun prop's muzzle whenever that
            // prop is present and active.
            Vector3 origin = o.N[9].pos;
            if (o.gunProp != null && o.gunProp.root && o.gunProp.root.gameObject.activeSelf)
                origin = o.gunProp.MuzzleWorld;

            // A run flows around a cover block instead of trying to shoot through it.
            if (atPlayer && !SwingNet.TargetIsPeer && SwingCover.PinAim(o, ref aimAt))
                playerVel = Vector3.zero;

            // Player speed scales the shot spread, and the player's velocity adds a lead. Neither
            // applies to non-player targets.
            float spd = atPlayer ? playerVel.magnitude : 0f;
            // Lead time is half the bullet's flight time to the aim point, capped at 0.4 s. At 200
            // units, 200/430*0.5 ≈ 0.23 s. At 400 units the raw 0.47 s is capped to 0.4.
            float lead = atPlayer ? Mathf.Min(0.4f, Vector3.Distance(origin, aimAt) / BulletSpeed * 0.5f) : 0f;
            Vector3 pv = atPlayer ? playerVel : Vector3.zero;
            Vector3 dir = new Vector3(
                aimAt.x + pv.x * lead - origin.x,
                aimAt.y + (atPlayer ? 6f : 1.5f) + pv.y * lead - origin.y,
                aimAt.z + pv.z * lead - origin.z).normalized;
            // Spread grows with target speed: at speed 100, 0.028 + 0.045 = 0.073. The added term
            // is capped at 0.11, which is reached at about speed 244.
            float wob = 0.028f + Mathf.Min(0.11f, spd * 0.00045f);
            dir += new Vector3((UnityEngine.Random.value - 0.5f) * 2 * wob,
                                (UnityEngine.Random.value - 0.5f) * 2 * wob,
                                (UnityEngine.Random.value - 0.5f) * 2 * wob);
            dir.Normalize();

            // Takes the first dead tracer in the pool, or grows the pool if none is free.
            Tracer t = null;
            for (int i = 0; i < _tracers.Count; i++) if (!_tracers[i].alive) { t = _tracers[i]; break; }
            if (t == null) t = NewTracer();
            t.alive = true;
            t.life = BulletLife;
            t.range = BulletRange;
            // Start the bead ahead of the barrel so it does not clip the muzzle collider.
            t.p = origin + dir * 2.6f;
            // Speed is always BulletSpeed, so flight time and range stay in the ratio set by
            // BulletLife.
            t.v = dir * BulletSpeed;
            t.travelled = 0f;
            t.owner = o;
            t.whizzed = false;
            t.ghost = false;
            t.swept = t.p;
            t.mesh.gameObject.SetActive(true);
            // Triggers a short muzzle flash on the gun prop.
            if (o.gunProp != null) o.gunProp.flashT = 0.06f;
            SwingSfx.EnemyShot(origin / U, o.role == "swat" || o.faction == "crook");
            // Sends the shot to the network layer. Replicas arrive through FireGhost, which does
            // not call this again.
            SwingNet.ManFired(o, origin, dir);
        }

        /// <summary>A rifle-track round answered at the host, leaving cosmetics only.</summary>
        public void FireGhost(SwingOpponent o, Vector3 from, Vector3 dir)
        {
            // The rifle track's origin is the torso; sight from the barrel instead.
            if (o != null && o.gunProp != null && o.gunProp.root && o.gunProp.root.gameObject.activeSelf)
                from = o.gunProp.MuzzleWorld;
            // Same pool reuse as FireGunnerShot, but the tracer is marked ghost so Update applies
            // no damage. A null owner is allowed here.
            Tracer t = null;
            for (int i = 0; i < _tracers.Count; i++) if (!_tracers[i].alive) { t = _tracers[i]; break; }
            if (t == null) t = NewTracer();
            t.alive = true;
            t.life = BulletLife;
            t.range = BulletRange;
            t.p = from + dir * 2.6f;
            t.v = dir * BulletSpeed;
            t.travelled = 0f;
            t.owner = o;
            t.whizzed = false;
            t.ghost = true;
            t.swept = t.p;
            t.mesh.gameObject.SetActive(true);
            if (o != null && o.gunProp != null) o.gunProp.flashT = 0.06f;
            // With no shooter, the louder shot sound is used.
            SwingSfx.EnemyShot(from / U, o == null || o.role == "swat" || o.faction == "crook");
        }

        /// <summary>
        /// Fires an ownerless round with a caller-set range. Because the owner is null, the round
        /// uses the 1.1 hole size and the pistol glass crack, and it can hit every faction.
        /// </summary>
        public void FireFrom(Vector3 fromSource, Vector3 dirSource, float rangeSource, float spread = 0.02f)
        {
            // A zero direction cannot be normalised, so no round is fired.
            if (dirSource.sqrMagnitude < 0.000001f) return;
            Vector3 dir = dirSource.normalized;
            dir += new Vector3((UnityEngine.Random.value - 0.5f) * 2 * spread,
                                (UnityEngine.Random.value - 0.5f) * 2 * spread,
                                (UnityEngine.Random.value - 0.5f) * 2 * spread);
            dir.Normalize();
            Tracer t = null;
            for (int i = 0; i < _tracers.Count; i++) if (!_tracers[i].alive) { t = _tracers[i]; break; }
            if (t == null) t = NewTracer();
            t.alive = true;
            t.p = fromSource + dir * 2.6f;
            t.v = dir * BulletSpeed;
            t.travelled = 0f;
            t.owner = null;
            t.ghost = false;
            // Range is at least 1, and life follows from it: a range of 200 gives 200/430 ≈ 0.47
            // s.
            t.range = Mathf.Max(1f, rangeSource);
            t.life = t.range / BulletSpeed;
            t.whizzed = false;
            t.swept = t.p;
            t.mesh.gameObject.SetActive(true);
            SwingSfx.EnemyShot(fromSource / U, true);
        }

        /// <summary>
        /// Steps every live tracer. Each frame a tracer is split into up to 8 slices. In each slice
        /// the hit tests run in a fixed order, and the first test that claims the round ends it.
        /// The glass, path and mesh are then updated once per frame.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            IReadOnlyList<SwingOpponent> opps = _director != null ? _director.Opponents : null;

            // Life is spent before moving, so a round whose life runs out this frame does not move
            // again. It is retired after the glass pass.
            for (int i = 0; i < _tracers.Count; i++)
            {
                Tracer t = _tracers[i];
                if (!t.alive) continue;
                t.life -= dt;
                bool dead = t.life <= 0f;

                // Walk the flight in a few slices: a round crosses ~1.3 m a frame and
                // the 2.2-2.6 m colliders start behind it, so a single ray skips a man.
                float stepLen = t.v.magnitude * dt;
                // Slices of at most 5 units. At 60 fps a round covers 430/60 ≈ 7.2 units, which
                // gives 2 slices. At 30 fps it covers 14.3 units, which gives 3. Frames longer
                // than about 0.093 s hit the cap of 8, so each slice then exceeds 5 units.
                int steps = Mathf.Clamp(Mathf.CeilToInt(stepLen / 5f), 1, 8);
                float subDt = dt / steps;
                // The path starts where the last frame's path ended, so glass sitting between
                // frames is not skipped.
                _path.Clear();
                _path.Add(t.swept / U);
                for (int s = 0; s < steps && !dead; s++)
                {
                Vector3 oldP = t.p;
                t.p += t.v * subDt;

                Vector3 dir = t.v.normalized;
                // The solid collider closest along this slice, if any. Every later ray-based test
                // is clipped to it so nothing behind a wall is hit.
                bool hitBody = FirstSolid(oldP, t.p, out RaycastHit hit);
                Vector3 bodyEnd = t.p;
                if (hitBody)
                {
                    // The vehicle test runs only up to 1 unit past the solid hit. A car behind the
                    // wall is not reached, but a panel just at the wall still is.
                    float bodyD = hit.distance * U + 1.0f;
                    if (bodyD < (t.p - oldP).magnitude) bodyEnd = oldP + dir * (hit.distance * U + 1.0f);
                }
                // Vehicles come first. A car hit ends the round before the aircraft, glass or wall
                // tests run.
                if (!t.ghost && Vehicles(t, oldP, bodyEnd)) { dead = true; break; }
                if (!t.ghost)
                {
                    Vector3 a0 = oldP / U;
                    Vector3 hitP = hitBody ? hit.point : t.p / U;
                    Vector3 sp = dir;
                    float len0 = (hitP - a0).magnitude;
                    // Aircraft lamps and pilots are tested from the slice start up to the solid
                    // hit or the slice end. A shell hit then takes priority over a pilot hit.
                    SwingAircraft.ShootLampsAlong(a0, hitP, null, false);
                    bool pilotHit = SwingAircraft.PilotAlong(a0, hitP, null, false, out var pilot);
                    var shell = SwingAircraft.ShellNear(hitP, len0 + 0.5f, null, null, false);
                    // When a pilot is on the line, the shell test is limited to just past the
                    // pilot, so the hull in front of the pilot is hit first.
                    if (shell != null)
                    {
                        Vector3 hitSkin;
                        if (SwingBulletMark.Instance.TryHitCar(shell, a0 - sp * 0.2f, sp,
                                                               pilotHit ? pilot.dist + 0.2f : len0 + 0.4f,
                                                               out hitSkin, out _))
                        {
                            SwingSfx.EnemyImpact(hitSkin, true);
                            SwingCarDamage.Shot(shell, hitSkin + sp * 0.05f, sp, HoleOf(t), true);
                            SwingBulletMark.Instance.HitCar(shell, hitSkin - sp * 1.2f, sp, 2.5f, HoleOf(t));
                            t.p = hitSkin * U; dead = true; break;
                        }
                    }
                    // The pilot is hit only if no shell surface was found first.
                    if (pilotHit)
                    {
                        SwingAircraft.PilotShot(in pilot, a0, sp, HoleOf(t));
                        SwingSfx.EnemyImpact(pilot.at, false);
                        t.p = pilot.at * U; dead = true; break;
                    }
                }
                // Downed bodies are tested only while KeepsBreaking is set. HitCrowd, by contrast,
                // skips non-standing opponents in that mode, so the two tests split the crowd
                // between them.
                if (!t.ghost && SwingBreakable.KeepsBreaking)
                {
                    if (HitDown(t, oldP / U, hitBody ? hit.point : t.p / U, _director)) { dead = true; break; }
                }
                // A solid hit not claimed above ends the round here, unless the collider is
                // apartment glass.
                if (hitBody)
                {
                    // A round at a pane never spends itself in the frame:
                    // it moves on through and goes ringing across the street.
                    var apt = hit.collider.GetComponent<SwingApartmentGlass>();
                    if (apt != null)
                    {
                        bool r = t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook");
                        apt.Shot(hit.point, dir, r ? SwingGlassCracks.Round.Rifle : SwingGlassCracks.Round.Pistol);
                        SwingPigeons.Disturb(hit.point, 12f);
                        // The round is nudged 0.02 scene units past the pane and loses 12% of its
                        // speed, then goes on to the next slice. The skipped path point is covered
                        // by the next slice's point.
                        t.p = (hit.point + dir * 0.02f) * U;
                        t.v *= 0.88f;
                        continue;
                    }
                    // RoundStops decides the mark and sound. Heard mutes it when the hit is far
                    // from the player.
                    t.p = hit.point * U;
                    SwingGunner.RoundStops(hit, dir, HoleOf(t), Heard(hit.point), false, SwingGunner.Weapon.Rifle);
                    dead = true; break;
                }

                // Water gets a chance to claim the round. It uses the rifle flag for swat and
                // crook owners.
                if (SwingWaterRounds.Crossfire(oldP / U, t.p / U, t.v / U,
                        t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook")))
                { dead = true; break; }

                // Distance travelled follows the current speed, so a round slowed by glass spends
                // its range more slowly. Its life still counts down at the full rate.
                t.travelled += t.v.magnitude * subDt;
                if (t.travelled >= t.range) { dead = true; break; }
                // A round below the street surface ends, unless it is over water.
                if (t.p.y < SwingCityBoxes.StreetSurfaceHeightAt(t.p.x, t.p.z) && !SwingWaterRounds.OverWater(t.p / U))
                { dead = true; break; }

                // Standing opponents. Ghosts skip this test, and it needs the director's list.
                if (opps != null && !t.ghost && HitCrowd(t, opps, _director)) { dead = true; break; }

                // Scripted actors are not hit while a cutscene is playing.
                if (!SwingCutscene.Playing && !t.ghost)
                {
                    // Metres in, metres out — the test scene is all in metres.
                    var actor = SwingActor.Hit(oldP / U, t.p / U, 0.05f, out Vector3 hitOriginM);
                    if (actor != null)
                    {
                        // An actor with a notHisRound handler receives the hit there instead of
                        // through Shot.
                        if (actor.notHisRound != null)
                        {
                            actor.notHisRound(hitOriginM, t.v.normalized, SwingBullets.HoleOf(t));
                        } else actor.Shot(hitOriginM, t.v.normalized, 55f, SwingBullets.HoleOf(t));
                        dead = true; break;
                    }
                }

                // The rival is hit only when its cd has run out and Takes allows it. While
                // KeepsBreaking is set, a downed rival is left to HitDown.
                var fight = SwingRival.Live;
                if (fight != null && !t.ghost && fight.cd <= 0f)
                {
                    if (!SwingBreakable.KeepsBreaking || !fight.Down)
                    {
                        Vector3 chest = fight.ChestPos;
                        float fx = t.p.x - chest.x, fz = t.p.z - chest.z;
                        float dyA = t.p.y - (chest.y - 2.6f), dyB = t.p.y - (chest.y + 2.6f);
                        // This is a distance test against two points 2.6 units above and below the
                        // chest, with radius 4.4. At chest height the vertical term is 2.6², so a
                        // hit needs a horizontal distance under √(19.36-6.76) ≈ 3.55. At either
                        // point it needs one under 4.4.
                        if (fx * fx + fz * fz + Mathf.Min(dyA * dyA, dyB * dyB) < 4.4f * 4.4f && fight.Takes)
                        {
                            float vm = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z);
                            if (vm < 0.0001f) vm = 1f;
                            bool r = t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook");
                            fight.TakeHit(t.v.x / vm, t.v.z / vm, 74f, 14.0f, 0.03f, r ? 34f : 26f);
                            fight.Wound(t.p / U, t.v.normalized, HoleOf(t), true);
                            dead = true; break;
                        }
                    }
                }

                // Standing bystanders are checked first. Downed ones are checked only when no
                // standing one is in range.
                SwingBystanders.Civ cv = t.ghost ? null : SwingBystanders.CivAt(t.p.x, t.p.y, t.p.z, 4.4f);
                if (cv == null && !t.ghost) cv = SwingBystanders.DownAt(t.p.x, t.p.y, t.p.z, 4.4f);
                if (cv != null)
                {
                    float vm = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z); if (vm < 0.0001f) vm = 1f;
                    if (cv.posted)
                    {
                        // Out at the cop-car post: reads as a shrug, never knocks one down.
                        SwingBystanders.Hit(cv, t.v.x / vm, t.v.z / vm, 55f, 12f, false, false);
                    }
                    else
                    {
                        // A round meeting a bystander where they stand.
                        bool head = t.p.y > cv.pos.y + 11.5f * cv.scale;
                        // Height above the feet is divided by scale, with a floor of 0.5. A head
                        // hit is above 11.5 scaled units. Below 5.5 the region is picked at random
                        // between two codes, and in between it is region 1.
                        float hgt = (t.p.y - cv.pos.y) / Mathf.Max(0.5f, cv.scale);
                        int reg = head ? 2 : (hgt < 5.5f ? (UnityEngine.Random.value < 0.5f ? 10 : 13) : 1);
                        SwingBystanders.Hit(cv, t.v.x / vm, t.v.z / vm, 55f, 12f, true, head, reg);
                        SwingFleshDummy.Crossfire(cv.mesh, t.p / U, t.v.normalized, HoleOf(t), cv.shirt != null ? cv.shirt.color : new Color(0.35f, 0.33f, 0.3f));
                    }
                    dead = true;
                    break;
                }
                // The bead's own point is tested against the city boxes with the same footprint
                // rules as GunnerLOS. This catches boxes the physics ray missed.
                foreach (var box in SwingCityBoxes.Boxes)
                {
                    if (t.p.y < box.top && (box.baseY == 0f || t.p.y > box.baseY)
                        && t.p.x > box.MinX && t.p.x < box.MaxX && t.p.z > box.MinZ && t.p.z < box.MaxZ)
                    { dead = true; SwingSfx.EnemyImpact(t.p / U, false); break; }
                }
                // break only leaves the foreach, so the slice loop needs this second exit.
                if (dead) break;

                // Player tests are skipped while the player is down. The whiz still plays for
                // ghosts.
                if (_player && !_player.IsDown)
                {
                    Vector3 ps = _player.SourcePos;
                    // The whiz plays once the bead comes within 40 units of a point 8 units above
                    // the player's position.
                    if (!t.whizzed && (ps + Vector3.up * 8f - t.p).sqrMagnitude < 40f * 40f)
                    { t.whizzed = true; SwingSfx.Whiz(t.p / U); }
                    float ddx = t.p.x - ps.x, dz = t.p.z - ps.z;
                    // The same two-point test as the rival, between 3.5 units up and the
                    // cover-adjusted top from SwingCover.HitTop(9).
                    float ddyA = t.p.y - (ps.y + 3.5f), ddyB = t.p.y - (ps.y + SwingCover.HitTop(9f));
                    if (!t.ghost && ddx * ddx + dz * dz + Mathf.Min(ddyA * ddyA, ddyB * ddyB) < 4.4f * 4.4f)
                    {
                        float vm = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z); if (vm < 0.0001f) vm = 1f;
                        bool r = t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook");
                        // If TakeBullet returns true, the round stays alive but stops slicing for
                        // this frame. Its swept point and path are left unchanged until the next
                        // frame.
                        dead = !_player.TakeBullet(t.v.x / vm, t.v.z / vm, r);
                        break;
                    }
                }

                // Rounds with an owner are also offered to the network layer, which may claim
                // them.
                if (!t.ghost && t.owner != null)
                {
                    if (SwingNet.ManRoundAlong(oldP / U, t.p / U, dir,
                            t.owner.role == "swat" || t.owner.faction == "crook",
                            HoleOf(t))) { dead = true; break; }
                }

                // Lights are shot along every surviving slice, and the swept point advances so the
                // next slice starts here.
                PassedLights(t, t.swept, t.p);
                t.swept = t.p;
                _path.Add(t.p / U);
                } // flight slices

                // A claimed round records its final segment up to the impact point. Hit handlers
                // set t.p to that point before they break.
                if (dead)
                {
                    PassedLights(t, t.swept, t.p);
                    t.swept = t.p;
                    _path.Add(t.p / U);
                }

                // Runs for live and dead rounds alike, over every point gathered this frame.
                PassedGlass(t);

                // A dead tracer is hidden and returns to the pool. A live one is drawn at its
                // scene position, facing along its velocity.
                if (dead)
                { t.alive = false; t.mesh.gameObject.SetActive(false); }
                else
                { t.mesh.position = t.p / U; t.mesh.rotation = Quaternion.LookRotation(t.v.normalized, Vector3.up); }
            }
        }

        /// <summary>
        /// Compares a scene-space point with the player's transform, within 60 units. With no
        /// player, every point counts as heard.
        /// </summary>
        private bool Heard(Vector3 atMetres)
        {
            return _player == null
                || (atMetres - _player.transform.position).sqrMagnitude < 60f * 60f;
        }

        /// <summary>Glass a round passed clean through in its last frame rings out.</summary>
        private void PassedGlass(Tracer t)
        {
            // A path with fewer than two points has no segment to test.
            if (_path.Count < 2) return;
            var round = t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook")
                ? SwingGlassCracks.Round.Rifle : SwingGlassCracks.Round.Pistol;
            // One call breaks car glass along the whole path, recording per segment whether glass
            // broke. The loop below reads those flags.
            SwingCarGlass.BreakAlongPath(_path, _pathBroke, (int)round);

            for (int i = 0; i + 1 < _path.Count; i++)
            {
                var a = _path[i]; var b = _path[i + 1];
                if ((b - a).sqrMagnitude < 1e-8f) continue;
                // Segments of zero length are skipped, which covers the duplicate point a round
                // adds when it dies without moving.
                if (_pathBroke[i])
                {
                    if (Heard(b))
                        SwingSfx.BulletImpact(b, SwingSfx.Surface.Glass);
                }
                // Shards and apartment panes are tested on every segment, whether or not car glass
                // broke.
                SwingGlassShards.ShootTeeth(a, b);
                SwingApartmentGlass.ShootOpenAlong(a, b, round);
            }
        }

        /// <summary>
        /// Takes source-unit endpoints. The blackout test uses scene units, and segments of zero
        /// length are skipped.
        /// </summary>
        private void PassedLights(Tracer t, Vector3 fromSource, Vector3 toSource)
        {
            Vector3 a = fromSource / U, b = toSource / U;
            if ((b - a).sqrMagnitude < 1e-8f) return;
            SwingBlackout.ShootAlong(a, b, HoleOf(t));
        }

        /// <summary>
        /// Tests the slice from fromSource to toSource against traffic, cruisers and vans. Seated
        /// occupants are tested first, then the nearest car surface. On a hit it sets t.p to the
        /// impact point and returns true.
        /// </summary>
        private bool Vehicles(Tracer t, Vector3 fromSource, Vector3 toSource)
        {
            // Skip the whole-city scan when the shot never gets near the deck.
            float lowestY = Mathf.Min(fromSource.y, toSource.y);
            // Quick height reject against the street under the slice end. A slice whose lower end
            // is more than 40 units above the street skips the car search.
            if (lowestY - SwingCityBoxes.StreetSurfaceHeightAt(toSource.x, toSource.z) > VehicleReach) return false;

            Vector3 a = fromSource / U, b = toSource / U;
            Vector3 along = b - a;
            float len = along.magnitude;
            if (len < 0.00001f) return false;
            Vector3 d = along / len;

            // Search radius around the slice end, in source units: 10 plus the slice length. A
            // 7.2-unit slice gives about 17.2.
            float band = 10f + len * U;
            var mt = SwingTraffic.CarNear(toSource.x, toSource.z, band);
            var mc = SwingCopCars.ShellNear(toSource.x, toSource.z, band);
            var mv = SwingVanController.ShellNear(toSource.x, toSource.z, band);
            // With no car of any kind near, the slice is left to the later tests.
            if (mt == null && mc == null && mv == null) return false;
            {
                {
                    SwingTraffic.Car best = null;
                    Vector3 bestP = default;
                    float bestD = len + 0.2f;
                    // Each Body call can shrink bestD, so the result is the nearest surface among
                    // the three cars. The return values report only whether a car's box was near.
                    bool nearT = Body(mt, a, d, len, ref best, ref bestD, ref bestP);
                    bool nearC = Body(mc, a, d, len, ref best, ref bestD, ref bestP);
                    Body(mv, a, d, len, ref best, ref bestD, ref bestP);
                    // Occupant tests run up to the nearest surface hit or, if there is none, to
                    // the slice end.
                    Vector3 end = best != null ? a + d * Mathf.Clamp(bestD, 0, len) : b;
                    // Occupants are tested for traffic and cruisers only, not vans.
                    if (nearT || nearC)
                    {
                        if (Seated(t, nearT ? mt : null, nearC, a, end))
                        {
                            if (Heard(end))
                                SwingSfx.BulletImpact(end, SwingSfx.Surface.Body, 0.8f);
                            t.p = end * U; return true;
                        }
                    }

                    // A car's box may be near without its surface being hit. In that case the
                    // round carries on.
                    if (best == null) return false;
                    float hole = HoleOf(t);
                    
                    // Only a traffic car is pushed loose, using 0.012 of the bead's horizontal
                    // velocity as the impulse.
                    if (best == mt) SwingLooseCars.GoLoose(mt, t.v.x * 0.012f, t.v.z * 0.012f);

                    SwingSfx.EnemyImpact(bestP, true);
                    // The hit is always recorded. DentNow only decides whether this shot also gets
                    // a dent, within the per-frame and per-car limits.
                    SwingCarDamage.Shot(best, bestP + d * 0.05f, d, hole, DentNow(best));
                    SwingBulletMark.Instance.HitCar(best, bestP - d * 1.2f, d, 2.5f, hole);
                    // Stores the impact back in source units.
                    t.p = bestP * SwingBullets.U; return true;
                }
            }
        }

        /// <summary>A kept hull takes one limited crunch per car per interval,
        /// all shots: rifle through the city costs frame time when every
        /// round dents every panel it crosses.</summary>
        private static bool DentNow(SwingTraffic.Car car)
        {
            // At most DentsAFrame dents are granted per frame, whichever car they are for.
            int frame = Time.frameCount;
            if (frame != _dentFrame) { _dentFrame = frame; _dentsNow = 0; }
            if (_dentsNow >= DentsAFrame) return false;
            float now = Time.time;
            // A car dented less than 0.1 s ago is refused. If the stored time is later than now,
            // this check is passed over and a dent is granted.
            if (_dents.TryGetValue(car, out float last) && now - last < DentEvery && now >= last)
                return false;
            // The map is cleared entirely rather than trimmed, so after a clear any car can be
            // dented again at once.
            if (_dents.Count > 512) _dents.Clear();
            _dents[car] = now;
            _dentsNow++;
            return true;
        }

        /// <summary>
        /// Adds one car to the nearest-hit search. It returns true when the car's padded box meets
        /// the segment, even if no surface is hit.
        /// </summary>
        private static bool Body(SwingTraffic.Car car, Vector3 a, Vector3 along, float len,
                                 ref SwingTraffic.Car best, ref float bestD, ref Vector3 bestP)
        {
            if (car == null || car.root == null || !NearBody(car, a, a + along * len)) return false;
            // The surface ray starts 0.2 back from a and reaches 0.2 past the current best, so a
            // surface right at either end is still found.
            if (!SwingBulletMark.Instance.TryHitCar(car, a - along * 0.2f, along, bestD + 0.2f, out Vector3 p, out _)) return true;
            // Distance along the segment is measured from a, not from the shifted ray start, so it
            // compares directly with bestD.
            float dAt = Vector3.Dot(p - a, along);
            if (dAt < bestD) { bestD = dAt; best = car; bestP = p; }
            return true;
        }

        /// <summary>Quick AABB-vs-ray reject for cars far off the lane.</summary>
        private static bool NearBody(SwingTraffic.Car car, Vector3 a, Vector3 b)
        {
            var t = car.root;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = t.position;
            // Both endpoints are moved into the car's local frame and scaled up by U, because the
            // car's kind sizes are in source units.
            Vector3 a2 = inv * (a - o) * SwingBullets.U;
            Vector3 b2 = inv * (b - o) * SwingBullets.U;
            // The box is padded by 2 units on every side. A truck adds another 5 units to each end
            // of the length, and the height reaches 4 units above the taller of h and top.
            float sw = car.kind.w * 0.5f + 2f;
            float sl = car.kind.l * 0.5f + 2f + (car.truck != null ? 5f : 0f);
            float hi = Mathf.Max(car.kind.h, car.kind.top) + 4f;
            // Slab test on the segment parameter, from 0 at a to 1 at b. Each axis narrows the
            // range [t0, t1], and an empty range means a miss.
            float t0 = 0f, t1 = 1f;
            for (int i = 0; i < 3; i++)
            {
                // Axis 0 is width, axis 1 is height from 2 below the car's origin, and axis 2 is
                // length.
                float mn = i == 0 ? -sw : (i == 1 ? -2f : -sl);
                float mx = i == 0 ? sw : (i == 1 ? hi : sl);
                float p0 = a2[i], d = b2[i] - a2[i];
                // A segment parallel to a slab misses the box when it lies outside that slab.
                // Otherwise that axis puts no limit on it.
                if (Mathf.Abs(d) < 1e-6f) { if (p0 < mn || p0 > mx) return false; continue; }
                // Example: with p0 = -10, d = 20 and a slab from -3 to 3, the segment is inside
                // for ta = 0.35 to tb = 0.65.
                float ta = (mn - p0) / d, tb = (mx - p0) / d;
                if (ta > tb) { float s = ta; ta = tb; tb = s; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                // The ranges have no overlap, so the segment misses the padded box.
                if (t0 > t1) return false;
            }
            return true;
        }

        /// <summary>
        /// Offers the segment to occupants: first the traffic car's seats, then cruiser and
        /// store-responder crews. It returns true when any of them takes the round.
        /// </summary>
        private bool Seated(Tracer t, SwingTraffic.Car car, bool cruiserNear, Vector3 a, Vector3 b)
        {
            if ((b - a).sqrMagnitude < 1e-8f) return false;
            float h = HoleOf(t);
            // An occupant killed in a traffic car leaves that car driverless. The lightOnly output
            // is not used here.
            if (car != null && SwingTrafficOccupants.Shoot(car, a, b, t.v, h, out bool killed, out bool lightOnly))
            {
                var mgr = SwingTraffic.Instance;
                if (killed && mgr != null) mgr.MakeDriverless(car);
                return true;
            }
            // A cruiser is a body shape like any other.
            if (cruiserNear)
            {
                // Cruiser crews are tested before store responders, and the first to take the
                // round ends the search.
                if (SwingCopCars.ShootAboard(a, b, t.v, h, out lightOnly, by: t.owner)) return true;
                if (SwingStoreResponders.ShootAboard(a, b, t.v, h, out lightOnly)) return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the segment against bodies that are down, in this order: limp dummies, downed
        /// opponents, downed bystanders, then the rival. The first hit sets t.p to its end point
        /// and returns true.
        /// </summary>
        private static bool HitDown(Tracer t, Vector3 from, Vector3 to, SwingOpponentDirector director)
        {
            float hole = HoleOf(t);
            if (SwingFleshDummy.LimpAlong(from, to, hole, out Vector3 trip))
            {
                t.p = trip * U;
                return true;
            }
            var opps = director != null ? director.Opponents : null;
            if (opps != null)
            {
                float mg = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z);
                if (mg < 0.0001f) mg = 1f;
                float nx2 = t.v.x / mg, nz2 = t.v.z / mg;
                for (int i = 0; i < opps.Count; i++)
                {
                    var o = opps[i];
                    // Standing opponents are left to HitCrowd, and the shooter never hits itself.
                    if (o.populationDisabled || o == t.owner || o.vanPassenger || o.corpseRemoved || o.state == "stand") continue;
                    // Rounds pass through the shooter's own faction. Ownerless rounds can hit any
                    // faction.
                    if (t.owner != null && o.faction == t.owner.faction) continue;
                    var m = director.MeshOf(o);
                    if (m == null) continue;
                    // Registers the body with the flesh dummy the first time a round reaches it.
                    if (m.Limp != null && !SwingFleshDummy.Kept(m))
                        SwingFleshDummy.Keeps(m, o, SwingOpponent.JMap, () => director.KeepCorpse(o));
                    // Held limp bodies are passed over.
                    if (m.LimpHeld) continue;
                    // Cheap proximity test before the full hit.
                    if (!SwingFleshDummy.Near(o, SwingOpponent.JMap, from, to)) continue;
                    var owner = t.owner;
                    bool world = owner == null;
                    bool nc = owner != null && (owner.role == "swat" || owner.faction == "crook");
                    // The two callbacks apply 9999 and 100 damage through SwingOpponentDamage, and
                    // only while the opponent is still alive. The third callback keeps the corpse.
                    if (SwingFleshDummy.RoundIntoDown(m, new Color(0.22f, 0.22f, 0.24f), o, SwingOpponent.JMap,
                        from, to, hole, () => { if (!o.Dead) SwingOpponentDamage.Hit(o, nx2, nz2, 74f, 14f, owner, 9999f, world); }, () => { if (!o.Dead) SwingOpponentDamage.Hit(o, nx2, nz2, 74f, 14f, owner, 100f, world); }, () => director.KeepCorpse(o), true, out Vector3 end))
                    {
                        // A dead body that is hit wakes from its settled sleep. A living one takes
                        // the normal 34 or 26 damage.
                        if (o.Dead) { o.corpseSleeping = false; o.settleT = 0f; }
                        else SwingOpponentDamage.Hit(o, nx2, nz2, 74f, 14f, owner, nc ? 34f : 26f, world);
                        t.p = end * U; return true;
                    }
                }
            }
            // Downed bystanders stop the round. Only those neither dead nor posted are hurt.
            var down = SwingBystanders.DownAlong(from, to, hole, true, out Vector3 end2);
            if (down != null)
            {
                float mg = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z);
                if (mg < 0.0001f) mg = 1f;
                if (!down.isDead && !down.posted)
                    SwingBystanders.Hit(down, t.v.x / mg, t.v.z / mg, 55f, 12f, true, false);
                t.p = end2 * U; return true;
            }
            // A downed rival's own test gets the last chance.
            var rival = SwingRival.Live;
            if (rival != null && rival.RoundWhileDown(from, to, hole, 74f, 26f, true, out Vector3 rend))
            {
                t.p = rend * U; return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the bead's point against standing opponents in list order, and the first one in
        /// range takes the round. The range test uses two points 2.6 units above and below body
        /// node 1, within 4.4 units.
        /// </summary>
        private static bool HitCrowd(Tracer t, IReadOnlyList<SwingOpponent> opps, SwingOpponentDirector director)
        {
            for (int oi = 0; oi < opps.Count; oi++)
            {
                var o = opps[oi];
                // Same exclusions as HitDown: disabled, removed and van-riding opponents are
                // skipped, as is the shooter.
                if (o.populationDisabled || o == t.owner || o.vanPassenger || o.corpseRemoved) continue;
                // While KeepsBreaking is set, only standing opponents are tested here. HitDown
                // handles the rest.
                if (SwingBreakable.KeepsBreaking && o.state != "stand") continue;
                if (t.owner != null && o.faction == t.owner.faction) continue;
                var bodyNow = director != null ? director.MeshOf(o) : null;
                // An opponent whose body mesh is inactive cannot be hit.
                if (bodyNow != null && bodyNow.root != null && !bodyNow.root.gameObject.activeInHierarchy) continue;
                Vector3 c = o.N[1].pos;
                float dx = t.p.x - c.x, dz = t.p.z - c.z;
                float dyA = t.p.y - (c.y - 2.6f), dyB = t.p.y - (c.y + 2.6f);
                if (dx * dx + dz * dz + Mathf.Min(dyA * dyA, dyB * dyB) < 4.4f * 4.4f)
                {
                    float m = Mathf.Sqrt(t.v.x * t.v.x + t.v.z * t.v.z); if (m < 0.0001f) m = 1f;
                    bool world = t.owner == null;
                    bool nc = t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook");
                    // Damage is 34 for swat or crook shooters and 26 otherwise. world marks an
                    // ownerless round.
                    SwingOpponentDamage.Hit(o, t.v.x / m, t.v.z / m, 74f, 14f, t.owner, nc ? 34f : 26f, world);
                    if (director != null)
                    {
                        var owner = t.owner;
                        float nx = t.v.x / m, nz = t.v.z / m;
                        // The wound callbacks capture the owner and direction, so they still apply
                        // later even after the tracer has been reused.
                        SwingFleshDummy.Crossfire(director.MeshOf(o), t.p / U, t.v.normalized,
                            HoleOf(t), new Color(0.22f, 0.22f, 0.24f),
                            () => SwingOpponentDamage.Hit(o, nx, nz, 74f, 14f, owner, 9999f, world),
                            () => SwingOpponentDamage.Hit(o, nx, nz, 74f, 14f, owner, 100f, world));
                    }
                    // Blood spatter is drawn at the hit point in scene units.
                    SwingVanController.Spatter(t.p / SwingBullets.U, t.v.normalized);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hole size: 1.0 for swat or crook shooters and 1.1 for everyone else, including ownerless
        /// rounds. The same owner test chooses rifle over pistol throughout.
        /// </summary>
        private static float HoleOf(Tracer t)
        {
            return t.owner != null && (t.owner.role == "swat" || t.owner.faction == "crook")
                ? 1.0f : 1.1f;
        }
    }
}
