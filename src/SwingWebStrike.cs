/*
 * Fires a staged web strike and applies web hits to nearby targets. Strike clamps the stage to 0-2
 * and aims through a camera viewport point. It casts three fanned strands from one hand, or from
 * both at stage 2, spawns them from the strand pool, and then calls ComboHits. ComboHits tests
 * opponents, the rival, standing bystanders, seated bystanders and actors inside a cone from the
 * chest, in that order, until the stage's hit cap is used up. The static WebHitOpponents handles
 * one short swing and stops at the first thing hit; both paths share the statically cached
 * director.
 */
using Swing;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed class SwingWebStrike : MonoBehaviour
    {
        /// <summary>
        /// These per-stage tables are indexed 0 to 2: the outer strands' fan angle in radians, the
        /// combo reach, the cone half-angle in radians and the hit cap. Stage 2 reaches 56 and hits
        /// up to 4.
        /// </summary>
        static readonly float[] Fan        = { 0.15f, 0.19f, 0.26f };
        static readonly float[] ComboRange = { 42f,   46f,   56f   };
        static readonly float[] ComboHalf  = { 0.21f, 0.25f, 0.34f };
        static readonly int[]   ComboMax   = { 2,     2,     4     };

        /// <summary>
        /// ComboHits scales the body position by U and divides by U again for the seated and actor
        /// calls, so its reach and cone work in the scaled space.
        /// </summary>
        const float U = 6.76f;
        const int Strips = 3;

        public static float WebForce => SwingRagConfig.WebForce;

        public SwingProceduralRig   rig;
        public SwingPlayerMotor     motor;
        public SwingWebSystem       webs;
        public Camera               aimCamera;
        /// <summary>
        /// Clears bit 2, which in Unity is the built-in Ignore Raycast layer.
        /// </summary>
        public LayerMask            stripMask  = ~(1 << 2);
        public bool                 logStrike = true;

        private SwingPlayerCombatState _combatState;

        /// <summary>
        /// The first instance to wake keeps the slot; Instance falls back to a scene search when
        /// the slot is empty or its object was destroyed.
        /// </summary>
        static SwingWebStrike _instance;
        public static SwingWebStrike Instance
        {
            get
            {
                if (!_instance)
                    _instance = UnityEngine.Object.FindFirstObjectByType<SwingWebStrike>();
                return _instance;
            }
        }

        void Awake()
        {
            if (!_instance) _instance = this;
        }

        void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        void Start()
        {
            if (!motor) motor = GetComponent<SwingPlayerMotor>();
            if (!webs)  webs  = GetComponent<SwingWebSystem>();
            if (!rig)   rig   = GetComponentInChildren<SwingProceduralRig>();
            if (!aimCamera) aimCamera = Camera.main;
        }

        // Strand ends where it hits; otherwise it reaches its full length.
        bool CastStrip(Vector3 from, Vector3 dir, out Vector3 point, out Vector3 normal)
        {
            // On a miss, the end point sits at full length and the normal points back along the
            // strand.
            const float len = 25.147928f;
            if (Physics.Raycast(new Ray(from, dir), out var hit,
                    len, stripMask, QueryTriggerInteraction.Ignore))
            {
                point = hit.point;
                normal = hit.normal;
                return true;
            }
            point = from + dir * len;
            normal = -dir;
            return false;
        }

        public void Strike(int stage)
        {
            if (!SwingAbilityWheel.WebsEnabled) return;   // the web slot off: set no web weapons
            // Clamping keeps the stage a valid index into the tables above.
            stage = Mathf.Clamp(stage, 0, 2);
            if (!aimCamera) aimCamera = Camera.main;
            if (!motor)     motor     = GetComponent<SwingPlayerMotor>();
            if (!webs)      webs      = GetComponent<SwingWebSystem>();
            if (!rig)       rig       = GetComponentInChildren<SwingProceduralRig>();
            if (!aimCamera || !motor)
            {
                Debug.LogWarning("[SWING] Web strike aborted: camera=" + (aimCamera ? "OK" : "NULL") + " motor=" + (motor ? "OK" : "NULL"));
                return;
            }

            var cam  = aimCamera;
            Vector3 camForward = cam.transform.forward;
            Vector3 origin     = motor.transform.position;
            // Aim reach is 1.6 times the grapple range when a web system exists, and a fixed
            // length otherwise.
            float range = webs ? webs.grappleRange * 1.6f : 146.74556f;
            var aim = new Vector3(0.5f, webs ? webs.aimViewportY : 0.66f, 0f);

            Vector3 target;
            // A hit puts the target at the hit point; a miss puts it ahead of the player along the
            // camera forward, slightly raised.
            if (Physics.Raycast(cam.ViewportPointToRay(aim), out var ray, range,
                    webs ? webs.grappleMask : stripMask, QueryTriggerInteraction.Ignore))
            {
                target = ray.point;
                Vector3 _ = ray.normal;
            }
            else
            {
                target = origin + camForward * 13.313609f + Vector3.up * 0.88757396f;
                Vector3 _ = -camForward;
            }

            Vector3 baseDir = target - origin;
            // A target at the origin gives a zero vector that cannot be normalised, so the camera
            // forward is used instead.
            if (baseDir.sqrMagnitude < 1e-08f) baseDir = camForward;
            baseDir.Normalize();

            // Stage 2 fires left then right. Other stages use one hand: the right when WebLeadSide
            // returns zero or more.
            bool[] hands = stage == 2
                ? new[] { false, true }
                : new[] { SwingCombat.WebLeadSide(stage) >= 0f };

            var pool = SwingWebShot.Instance;

            float spread = Fan[stage];
            int strands = 0;
            foreach (bool right in hands)
            {
                // The wheel picked this hand's slot; mid-extend or held, that hand can't shoot.
                if (webs != null && webs.HandBusy(right)) continue;
                if (webs != null) webs.PlayThwip(right);         // the wrist sacs flare
                // Strands leave from the wrist when a rig exists, and otherwise from a point above
                // the origin.
                Vector3 mouth = rig ? rig.GetWristWorld(right) : origin + Vector3.up * 0.88757396f;
                Vector3 toTarget = target - mouth;
                if (toTarget.sqrMagnitude < 1e-08f) toTarget = baseDir;
                else toTarget.Normalize();

                for (int s = 0; s < Strips; s++)
                {
                    // For s = 0, 1, 2, fan is -1, 0, 1, so the outer strands turn by minus and
                    // plus spread about world up. At stage 2 that is about 14.9 degrees each way.
                    float fan = s / (float)(Strips - 1) * 2f - 1f;
                    // Middle strand goes straight to where you aimed; outer two fan out.
                    Vector3 dir = s == 1 ? toTarget
                        : Quaternion.AngleAxis(fan * spread * Mathf.Rad2Deg, Vector3.up) * toTarget;
                    bool stuck = CastStrip(mouth, dir, out Vector3 point, out Vector3 normal);
                    // Strands are counted only when a pool exists to show them.
                    if (pool != null)
                    {
                        pool.Spawn(mouth, point, normal, stuck, true);
                        strands++;
                    }
                }
            }

            if (logStrike)
            {
                Debug.Log($"[SWING] Web strike stage {stage}: {strands} strand(s), "
                    + $"pool=" + (pool ? "OK" : "NULL") + " rig=" + (rig ? "OK" : "NULL") + " "
                    + $"hands={hands.Length}");
            }

            // Hits and the flash run whether or not any hand fired.
            ComboHits(stage, baseDir, origin);
            SwingImpactFlash.Fire();
        }

        static SwingOpponentDirector _director;
        static SwingRival _rival;

        // The strike's cone - opponents, then the rival, then bystanders, seated ones and actors.
        void ComboHits(int stage, Vector3 baseDir, Vector3 body)
        {
            // Both references are cached statically and searched for again while missing; the
            // director cache also serves WebHitOpponents.
            if (_director == null) _director = UnityEngine.Object.FindFirstObjectByType<SwingOpponentDirector>();
            if (_rival == null) _rival = UnityEngine.Object.FindFirstObjectByType<SwingRival>();

            float range = ComboRange[stage];
            // The cone test compares the cosine of the angle to the aim with the cosine of the
            // half-angle. For stage 0 that is cos 0.21, about 0.978, so only targets within about
            // 12 degrees pass.
            float arc = Mathf.Cos(ComboHalf[stage]);
            int maxHits = ComboMax[stage];
            int done = 0;

            // Reach is measured from this scaled chest point, 6 above the body.
            Vector3 chest = body * U + Vector3.up * 6f;   // arms' reach runs from here
            Vector3 dir = baseDir;

            if (_director != null)
            {
                var opp = _director.Opponents;
                for (int i = 0; opp != null && i < opp.Count && done < maxHits; i++)
                {
                    var o = opp[i];
                    if (o == null || SwingOpponentDirector.Off(o) || o.vanPassenger) continue;
                    // Only opponents that are standing or recovering can be hit by a combo.
                    if (o.state != "stand" && o.state != "recover") continue;

                    Vector3 to = o.N[1].pos - chest;
                    float d = to.magnitude;
                    if (d < 1.2f || d > range) continue;
                    if (Vector3.Dot(to, dir) / d < arc) continue;

                    o.cd = 0f;
                    float hx = to.x / d, hz = to.z / d;
                    // Stage 0-1 reels them in; stage 2 throws them away.
                    if (stage < 2)
                        SwingOpponentDamage.Hit(o, -hx, -hz, 54f, 10f);
                    else
                        SwingOpponentDamage.Hit(o, hx, hz, 104f, 26f);
                    // Every hit counts toward maxHits, which also ends the loop.
                    done++;
                }
            }
            if (stage >= 2)
            {
                // Stage 2 also applies a blast centred halfway along the aim, with a radius of
                // half the range: 28 at range 56. NotARound is raised around the call and lowered
                // in finally, so it returns to its value even if the call throws.
                Vector3 burst = chest + dir.normalized * (range * 0.5f);
                SwingFleshDummy.NotARound++;
                try { SwingVehicleImpact.ApplyAt(burst, range * 0.5f, chest, 199.68002f, 46.8f, 5f, 2f, true, true, true, false); }
                finally { SwingFleshDummy.NotARound--; }
            }

            // The rival uses the same range and cone, and is skipped once down or when the cap is
            // already reached.
            if (_rival != null && done < maxHits && !_rival.Down)
            {
                Vector3 to = _rival.ChestPos - chest;
                float d = to.magnitude;
                if (d >= 1.2f && d <= range && Vector3.Dot(to, dir) / d >= arc)
                {
                    float hx = to.x / d, hz = to.z / d;
                    if (stage < 2)
                        _rival.TakeHit(-hx, -hz, 54f, 10f, 0.25f);
                    else
                        _rival.TakeHit(hx, hz, 104f, 26f, 0.25f);
                    done++;
                }
            }

            var civ = SwingBystanders.Instance;
            if (civ != null && done < maxHits)
            {
                // Civs on your web line.
                var list = civ.Civs;
                for (int i = 0; list != null && i < list.Count && done < maxHits; i++)
                {
                    var c = list[i];
                    // Skips bystanders that are off their route, inactive, not standing or still
                    // on hit cooldown.
                    if (c == null || !c.routeActive || c.root == null || !c.root.gameObject.activeSelf
                        || c.state != "stand" || c.hitCd > 0f) continue;

                    Vector3 to = c.chest - chest;
                    float d = to.magnitude;
                    if (d < 1.2f || d > range || Vector3.Dot(to, dir) / d < arc) continue;

                    float hx = to.x / d, hz = to.z / d;
                    bool ok = stage < 2
                        ? SwingBystanders.HisBlow(c, -hx, -hz, 46f, 9f, false, 0f)
                        : SwingBystanders.HisBlow(c, hx, hz, 92f, 24f, false, 0f);
                    // When HisBlow returns false, ByHim is called with a cost of 0.15 for the
                    // reeling stages and 0.3 for stage 2.
                    if (!ok) SwingBystanders.ByHim(c, c.isDead, stage < 2 ? 0.15f : 0.3f, "innocent hurt", c.chest / U);
                    done++;
                }
            }

            // Seated bystanders and actors get only the hits left over. The value HitSeated
            // returns is added to done, and Cone is passed the remaining count as its limit.
            if (done < maxHits)
                done += SwingBystanders.HitSeated(new SwingBystanders.SeatBlow
                {
                    at = chest / U, reach = range / U, dir = dir, cone = arc,
                    force = stage < 2 ? 46f : 92f, up = stage < 2 ? 9f : 24f,
                    harm = SwingBystanders.Harm.Web, his = true,
                    cost = stage < 2 ? 0.15f : 0.3f, why = "innocent hurt",
                });

            if (done < maxHits)
                done += SwingActor.Cone(chest / U, dir, 0.17751479f, range / U, arc, maxHits - done,
                    stage < 2 ? 46f : 92f, stage < 2 ? 9f : 24f,
                    stage < 2, stage < 2 ? "reeled in by a web" : "thrown by a web");

            if (done > 0)
            {
                // Camera shake happens only when something was hit. It is stronger at stage 2,
                // which also fires a second flash.
                if (_combatState == null) _combatState = GetComponent<SwingPlayerCombatState>();
                if (_combatState != null) _combatState.AddShake(stage == 2 ? 0.7f : 0.3f);
                if (stage == 2) SwingImpactFlash.Fire();
            }
        }

        /// <summary>
        /// Hits the first thing in reach of a web swing along the given horizontal direction.
        /// </summary>
        public static bool WebHitOpponents(Vector3 headSource, float dirX, float dirZ)
        {
            if (_director == null) _director = UnityEngine.Object.FindFirstObjectByType<SwingOpponentDirector>();
            if (_director == null) return false;

            var opp = _director.Opponents;
            if (opp == null) return false;

            // Test this swing against opponents.
            float magH = Mathf.Sqrt(dirX * dirX + dirZ * dirZ);
            // A zero swing direction returns false without testing anything.
            if (magH < 1e-05f) return false;
            float nx = dirX / magH, nz = dirZ / magH;

            // The first opponent in list order whose chest node is within 4.5 takes the hit, and
            // the method returns true.
            for (int k = 0; k < opp.Count; k++)
            {
                var o = opp[k];
                if (o == null || SwingOpponentDirector.Off(o)) continue;
                if (o.cd > 0f || o.corpseRemoved || o.vanPassenger) continue;

                // Reach to chest, not foot.
                if (Vector3.Distance(headSource, o.N[1].pos) >= 4.5f) continue;

                // A held opponent keeps at least one health.
                float impact = Mathf.Max(102f, WebForce * 0.92f);
                // Force is at least 102 and lift at least 18; both rise when the configured web
                // force or RagUp is high.
                float up     = Mathf.Max(18f, SwingPlayerStrikes.RagUp * 0.62f);
                if (SwingCombatWeb.HeldCountFor(o) > 0 && !o.Dead)
                {
                    // Damage is capped at what leaves one health. With health 3 and toughness 1,
                    // leave is 2, and the smaller of HitDamage and 2 is dealt.
                    float leave = Mathf.Max(0f, o.health - 1f) * Mathf.Max(0.05f, SwingOpponentDamage.Toughness);
                    SwingOpponentDamage.Hit(o, nx, nz, impact, up, null, Mathf.Min(SwingOpponentDamage.HitDamage(impact, up), leave));
                }
                else
                    SwingOpponentDamage.Hit(o, nx, nz, impact, up);
                return true;
            }

            // No opponent in reach. Test props and vehicles next.
            SwingFleshDummy.NotARound++;
            // Props and vehicles are hit within a radius of 22, with the source 22 behind the
            // swing and force scaled by 3.2 × 0.55 = 1.76. NotARound is restored in finally.
            try
            {
                if (SwingVehicleImpact.ApplyAt(headSource, 22f, headSource - new Vector3(nx, 0f, nz) * 22f,
                        Mathf.Max(102f, WebForce * 0.92f) * 3.2f * 0.55f,
                        Mathf.Max(18f, SwingPlayerStrikes.RagUp * 0.62f) * 1.7f,
                        5f, 2f, false, true, true, false) > 0) return true;
            }
            finally
            {
                SwingFleshDummy.NotARound--;
            }

            // Then innocents.
            var civ = SwingBystanders.Instance;
            if (civ != null)
            {
                var civs = civ.Civs;
                for (int k = 0; civs != null && k < civs.Count; k++)
                {
                    var c = civs[k];
                    if (c == null || !c.routeActive || c.root == null || !c.root.gameObject.activeSelf) continue;
                    if (c.state != "stand" || c.hitCd > 0f) continue;
                    if (Vector3.Distance(headSource, c.chest) >= 4.5f) continue;

                    bool his = false;
                    // A held bystander takes a plain Hit and his stays false, so ByHim always runs
                    // for it; otherwise ByHim runs only when HisBlow returns false.
                    if (SwingCombatWeb.HeldCountFor(c) > 0)
                        SwingBystanders.Hit(c, nx, nz, Mathf.Max(92f, WebForce * 0.82f), 20f);
                    else
                        his = SwingBystanders.HisBlow(c, nx, nz, Mathf.Max(92f, WebForce * 0.82f), 20f, false, 0f);
                    if (!his) SwingBystanders.ByHim(c, c.isDead, 0.3f, "innocent hurt", c.chest / U);
                    return true;
                }
            }
            // Then seated bystanders.
            if (SwingBystanders.HitSeated(headSource, 4.5f, nx, nz,
                    Mathf.Max(92f, WebForce * 0.82f), 20f, false,
                    SwingBystanders.Harm.Web, true, 0.3f, "innocent hurt") > 0) return true;

            // Then actors.
            var sticker = SwingActor.Near(headSource / U, 0.66568047f);
            // Actors are looked up near the swing in the divided-by-U space. When Struck returns
            // false, the whole method returns false.
            if (sticker != null && sticker.Struck(nx, nz, Mathf.Max(92f, WebForce * 0.82f),
                    20f, false, headSource / U, "hit by a web")) return true;
            return false;
        }
    }
}
