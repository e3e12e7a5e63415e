using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The people on the street: each walker, what hits them, who gets the blame, how they see
    /// him (his fame), and the people sitting in cars. Places are in source units.
    /// </summary>
    public sealed class SwingBystanders : MonoBehaviour
    {
        /// <summary>Whose side a person is on, for the blame.</summary>
        public enum Side { Civilian, Officer }

        /// <summary>What struck someone.</summary>
        public enum Harm { Web, Car, Blast }

        /// <summary>A walker's look and loyalties.</summary>
        public sealed class Ped
        {
            /// <summary>Whose side a walker takes in a fight.</summary>
            public enum Side { None, Rival }
        }

        /// <summary>A uniform's colours per body part, as 0xRRGGBB.</summary>
        public sealed class Outfit
        {
            public int head, chest, arms, hands, pelvis, legs, feet;
        }

        /// <summary>One person on the street.</summary>
        public sealed class Civ
        {
            public Transform root;
            /// <summary>The feet, and the chest, in source units.</summary>
            public Vector3 pos, chest;
            public float scale = 1f;
            public SwingEnemyMesh mesh;
            /// <summary>The shirt's material, for the colour of the cloth a round carries.</summary>
            public Material shirt;
            /// <summary>"stand", "ragdoll", ...</summary>
            public string state = "stand";
            public bool isDead, posted, routeActive, wasHeld, mark;
            public float hitCd, downT, pullVX, pullVZ, moveSpeed, panicT, facing;
            public Ped.Side side;
        }

        /// <summary>A blow that can reach people seated in cars: where and how far (metres), which way, how hard, and whose.</summary>
        public struct SeatBlow
        {
            public Vector3 at, dir;
            public float reach, cone, force, up, cost;
            public Harm harm;
            public bool his;
            public string why;
            /// <summary>The car not to strike (his own), or null.</summary>
            public Transform @not;
            /// <summary>The one body it is aimed at, or null for any.</summary>
            public Transform only;

            /// <summary>True when the blow can reach into cars; seated says whether seated people are the ones asked about.</summary>
            public bool Reaches(bool seated) => reach > 0f && (force > 0f || harm == Harm.Blast || !seated);
            /// <summary>How far into the blow p lies (0 at its heart, 1 at its edge), or below 0 out of it.</summary>
            public float Near(Vector3 p, float pad, bool cone)
            {
                // Metres, like at and reach.
                Vector3 d = p - at;
                float dist = Mathf.Max(0f, d.magnitude - pad);
                if (reach <= 0f || dist > reach) return -1f;
                // A cone blow (a web's sweep) reaches only what lies within its arc (cone is the
                // cosine of its half angle); no arc given reaches all round.
                var flat = new Vector3(d.x, 0f, d.z);
                var way = new Vector3(dir.x, 0f, dir.z);
                if (cone && this.cone != 0f && flat.sqrMagnitude > 1e-6f && way.sqrMagnitude > 1e-6f
                    && Vector3.Dot(flat.normalized, way.normalized) < this.cone) return -1f;
                return dist / reach;
            }
            /// <summary>True when the blow kills at this depth into it.</summary>
            public bool LethalAt(float near)
            {
                if (near < 0f) return false;
                // A car kills at the speed it strikes at (force is 1.18 times it, source units); a
                // blast at its heart; a web never.
                if (harm == Harm.Car) return SwingCarGore.Lethal(force / 1.18f / SightU);
                if (harm == Harm.Blast) return near < 0.5f;
                return false;
            }
            /// <summary>The fraction of a man's health the blow takes at this depth.</summary>
            public float ManAt(float near) => near < 0f ? 0f : Mathf.Clamp01((1f - near) * force / 200f);
            /// <summary>The way the blow throws someone at p.</summary>
            public Vector3 Way(Vector3 p)
            {
                // A swing or a car throws along its way; a blast throws out from its heart.
                var way = harm == Harm.Blast ? new Vector3(p.x - at.x, 0f, p.z - at.z) : new Vector3(dir.x, 0f, dir.z);
                return way.sqrMagnitude > 1e-6f ? way.normalized : Vector3.forward;
            }
        }

        /// <summary>The bystanders in the scene, or null.</summary>
        public static SwingBystanders Instance { get; private set; }

        /// <summary>Fame on: civilians know his name.</summary>
        public static bool FameOn = true;
        /// <summary>Fame is held at its most after this many (fame units).</summary>
        public static float FameFullAt = 6f;
        /// <summary>How far people notice him, in metres.</summary>
        public static float FameReach = 35f;
        /// <summary>At how much fame fans rush him most.</summary>
        public static float FameFansMost = 6f;
        /// <summary>The fan chance test: 0 all, 1 none.</summary>
        public static float FameTest = 0.5f;
        /// <summary>How much gore a runner-down slam makes, 1 = 100% (game.slam gore = 45).</summary>
        public static float SlamGore = 0.45f;

        /// <summary>The fan-rush row's label for a fame level.</summary>
        public static string FameName(float v) => v < 0.005f ? "any fame" : "fame " + Mathf.RoundToInt(v * 100f) + "%";

        /// <summary>Everyone on the street.</summary>
        public readonly List<Civ> Civs = new List<Civ>();
        /// <summary>How many cameo walkers stand about the busy corners.</summary>
        public int cameos = 60;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>How near him walkers are stood up, and how far they may get before they are
        /// taken off and stood up again near him (source units).</summary>
        const float SpawnNear = 120f, SpawnFar = 450f, KeepFar = 700f;
        /// <summary>Walking and running speeds, source units a second.</summary>
        const float WalkSpeed = 7f, RunSpeed = 22f;
        /// <summary>How far an alarm carries, and how long it frightens, seconds.</summary>
        const float AlertReach = 300f, PanicFor = 6f;

        readonly Dictionary<Civ, SwingRigRagdoll> _rags = new Dictionary<Civ, SwingRigRagdoll>();
        readonly Dictionary<Civ, Vector3> _way = new Dictionary<Civ, Vector3>();
        readonly Dictionary<Civ, Vector3> _fleeFrom = new Dictionary<Civ, Vector3>();
        Transform _people;
        Transform _player;

        void Update()
        {
            if (_player == null)
            {
                var m = FindFirstObjectByType<SwingPlayerMotor>();
                if (m == null) return;
                _player = m.transform;
            }
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            Vector3 him = _player.position * SightU;
            // The walkers round him: as many as the cameos row asks for.
            int want = Mathf.Max(0, cameos);
            while (Civs.Count < want) Civs.Add(NewCiv());
            for (int i = 0; i < Civs.Count; i++)
            {
                var c = Civs[i];
                bool on = i < want;
                if (!on) { if (c.root.gameObject.activeSelf) c.root.gameObject.SetActive(false); c.routeActive = false; continue; }
                float far = new Vector2(c.pos.x - him.x, c.pos.z - him.z).magnitude;
                // A walker who has fallen far behind him (and is out of sight) is stood up afresh near him.
                if (!c.routeActive || far > KeepFar && HiddenFromView(c.chest)) { if (!Place(c, him)) continue; }
                c.hitCd = Mathf.Max(0f, c.hitCd - dt);
                c.panicT = Mathf.Max(0f, c.panicT - dt);
                if (c.state == "stand") Walk(c, dt);
                else Lie(c, dt);
            }
        }

        Civ NewCiv()
        {
            if (_people == null) { _people = new GameObject("~Bystanders").transform; _people.SetParent(transform, false); }
            var c = new Civ { scale = 0.92f + Random.value * 0.16f };
            c.mesh = new SwingEnemyMesh();
            c.mesh.Build(_people);
            c.root = c.mesh.root;
            c.root.name = "Civ " + Civs.Count;
            c.root.localScale = Vector3.one * c.scale;
            c.mesh.Rig.WearPainted(0, SwingOpponentVisual.SkinTone(Civs.Count * 5 + 1), default);
            c.shirt = new Material(Shader.Find("Standard")) { name = "Shirt", color = new Color(0.3f + Random.value * 0.5f, 0.3f + Random.value * 0.5f, 0.3f + Random.value * 0.5f) };
            var limbs = new List<Renderer>();
            c.mesh.Rig.CollectSkin(null, limbs, null);
            foreach (var r in limbs) r.sharedMaterial = c.shirt;
            return c;
        }

        /// <summary>Stands c up on a kerb near him, walking along it; false when there is no room.</summary>
        bool Place(Civ c, Vector3 him)
        {
            float a = Random.value * Mathf.PI * 2f, r = Mathf.Lerp(SpawnNear, SpawnFar, Random.value);
            var at = new Vector3(him.x + Mathf.Cos(a) * r, 0f, him.z + Mathf.Sin(a) * r);
            bool alongZ = SwingOpponentDirector.StreetSide(ref at);
            if (!SwingOpponentAI.FreeStandingSpot(ref at)) return false;
            _rags.Remove(c);
            _fleeFrom.Remove(c);
            if (c.mesh.Limp != null) { c.mesh.Limp = null; SwingFleshDummy.Clear(c.root); }
            c.pos = at;
            c.state = "stand";
            c.isDead = false;
            c.panicT = 0f;
            c.moveSpeed = WalkSpeed * (0.8f + Random.value * 0.4f);
            float sgn = Random.value < 0.5f ? -1f : 1f;
            _way[c] = alongZ ? new Vector3(0f, 0f, sgn) : new Vector3(sgn, 0f, 0f);
            c.routeActive = true;
            c.root.gameObject.SetActive(true);
            Pose(c);
            return true;
        }

        /// <summary>A walker's frame: along the kerb, turning back where it is blocked; in a panic,
        /// running from the trouble.</summary>
        void Walk(Civ c, float dt)
        {
            if (c.wasHeld) return;
            Vector3 way = _way.TryGetValue(c, out var w) ? w : Vector3.forward;
            float speed = c.moveSpeed;
            if (c.panicT > 0f && _fleeFrom.TryGetValue(c, out var from))
            {
                Vector3 away = new Vector3(c.pos.x - from.x, 0f, c.pos.z - from.z);
                // He runs along his street, whichever way leads off from the trouble.
                if (Vector3.Dot(away, way) < 0f) way = -way;
                speed = RunSpeed;
            }
            Vector3 next = c.pos + way * speed * dt;
            if (SwingOpponentAI.FootBlocked(next.x, next.z, c.pos.y, c.pos.x, c.pos.z)) { _way[c] = -way; return; }
            _way[c] = way;
            c.pos = new Vector3(next.x, SwingCityBoxes.StreetSurfaceHeightAt(next.x, next.z), next.z);
            c.facing = Mathf.Atan2(way.x, way.z);
            Pose(c);
        }

        /// <summary>A person down for a frame: the body falls and settles; the living get up again.</summary>
        void Lie(Civ c, float dt)
        {
            if (!_rags.TryGetValue(c, out var rag)) { c.state = "stand"; return; }
            c.downT -= dt;
            rag.Advance(dt);
            c.mesh.Rig.PoseFromRagdoll(rag);
            Vector3 hips = rag.N[0].pos;
            c.pos = new Vector3(hips.x, SwingCityBoxes.StreetSurfaceHeightAt(hips.x, hips.z), hips.z);
            c.chest = rag.N[1].pos;
            if (c.isDead || c.downT > 0f || !rag.Brain.Recovered) return;
            rag.Brain.Recovered = false;
            c.state = "stand";
            c.mesh.Limp = null;
            _rags.Remove(c);
            c.panicT = PanicFor;
            _fleeFrom[c] = c.pos - new Vector3(c.pullVX, 0f, c.pullVZ);
            Pose(c);
        }

        /// <summary>Stands the body where c is, facing the way c faces.</summary>
        void Pose(Civ c)
        {
            c.chest = c.pos + Vector3.up * 9f * c.scale;
            c.root.position = c.pos / SightU;
            c.root.rotation = Quaternion.Euler(0f, c.facing * Mathf.Rad2Deg, 0f);
            var rig = c.mesh.Rig;
            var joints = SwingProceduralRig.RestNodes;
            Quaternion q = c.root.rotation;
            // The rig's bones stand in their rest pose about the feet.
            var bones = new[] { rig.BoneRoot, rig.BoneThoracic, rig.BoneHead, rig.BoneShoulderL, rig.BoneElbowL, rig.BoneWristL, rig.BoneShoulderR,
                rig.BoneElbowR, rig.BoneHipL, rig.BoneWristR, rig.BoneKneeL, rig.BoneAnkleL, rig.BoneHipR, rig.BoneKneeR, rig.BoneAnkleR };
            for (int i = 0; i < bones.Length; i++) bones[i].position = (c.pos + q * joints[i] * c.scale) / SightU;
            rig.BoneUpperBody.position = (bones[0].position + bones[1].position) * 0.5f;
        }

        static Civ Nearest(float x, float y, float z, float r, bool down)
        {
            var me = Instance;
            if (me == null) return null;
            Civ best = null;
            float bestD = r * r;
            foreach (var c in me.Civs)
            {
                if (c == null || c.root == null || (c.state != "stand") != down) continue;
                float dx = c.pos.x - x, dz = c.pos.z - z;
                if (y < c.pos.y - 1f || y > c.pos.y + 16f * c.scale) continue;
                float d = dx * dx + dz * dz;
                if (d < bestD) { bestD = d; best = c; }
            }
            return best;
        }

        /// <summary>The standing person within r of x, z whose height span holds y, or null.</summary>
        public static Civ CivAt(float x, float y, float z, float r) => Nearest(x, y, z, r, false);

        /// <summary>The person down (fallen or dead) within r of x, z, or null.</summary>
        public static Civ DownAt(float x, float y, float z, float r) => Nearest(x, y, z, r, true);

        /// <summary>The person down that a round from from to to meets, or null; end is where.</summary>
        public static Civ DownAlong(Vector3 from, Vector3 to, float hole, bool his, out Vector3 end)
        {
            end = to;
            if (Instance == null || Instance.Civs.Count == 0) return null;
            // from and to are metres; the bodies' nodes are source units.
            Vector3 ab = to - from;
            float l2 = ab.sqrMagnitude, bestT = float.MaxValue, r = 0.3f * Mathf.Max(0.5f, hole);
            Civ best = null;
            foreach (var kv in Instance._rags)
            {
                var c = kv.Key;
                if (c.state == "stand" || c.root == null || !c.root.gameObject.activeInHierarchy) continue;
                foreach (var n in kv.Value.N)
                {
                    Vector3 p = n.pos / SightU;
                    float t = l2 > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - from, ab) / l2) : 0f;
                    Vector3 q = from + ab * t;
                    if ((q - p).sqrMagnitude > r * r || t >= bestT) continue;
                    bestT = t; best = c; end = q;
                }
            }
            return best;
        }

        /// <summary>Hits a person: the push dx, dz, force and lift; lethal kills, head and region say where.</summary>
        public static void Hit(Civ c, float dx, float dz, float force, float up, bool lethal = false, bool head = false, int region = -1, bool gore = true)
        {
            if (c == null || c.root == null || c.isDead && c.state != "stand" && !lethal) return;
            // Posted at a cop car, a person only shrugs a blow off.
            if (c.posted) { c.hitCd = 0.3f; return; }
            if (c.hitCd > 0f && !lethal) return;
            c.hitCd = 0.3f;
            float len = Mathf.Sqrt(dx * dx + dz * dz);
            if (len < 1e-4f) { dx = 0f; dz = 1f; len = 1f; }
            bool wasDead = c.isDead;
            if (lethal) c.isDead = true;
            c.pullVX = dx / len; c.pullVZ = dz / len;
            // A light shove staggers a standing person; anything harder, or the round that kills,
            // throws them down.
            if (!lethal && force < 40f && c.state == "stand")
            {
                c.pos += new Vector3(dx / len, 0f, dz / len) * force * 0.05f;
                c.panicT = PanicFor;
                return;
            }
            var rag = EnsureRagdoll(c, true);
            if (rag == null) return;
            c.state = "ragdoll";
            c.downT = 1.1f;
            c.wasHeld = false;
            rag.Launch(Vector3.zero, dx / len, dz / len, force, up);
            rag.Think(new Vector3(dx / len, 0f, dz / len), force, region, !c.isDead, up > force * 0.3f, c.chest);
            SwingTactics.BarkCiv(c.chest, c.isDead ? "die" : "hurt", false);
            if (!wasDead && c.isDead) Debug.Log("[SWING] a bystander is killed" + (head ? " (head)" : ""));
            if (Instance != null) TriggerAlert(c.pos.x, c.pos.z);
        }

        /// <summary>His blow on a person; true when it counts as his fair doing.</summary>
        public static bool HisBlow(Civ c, float dx, float dz, float force, float up, bool thrown, float delay = 0f)
        {
            if (c == null) return false;
            Hit(c, dx, dz, force, up);
            // Only a walker who took the rival's side is fair game for him.
            return c.side == Ped.Side.Rival;
        }

        /// <summary>Puts a person's hurt or death on his record: cost and why, at at (metres).</summary>
        public static void ByHim(Civ c, bool dead, float cost, string why, Vector3 at)
        {
            if (c == null) return;
            // Someone already down could not fight back at all; someone standing is defenceless.
            SwingMorality.Harm(c.wasHeld || c.state != "stand" ? SwingMorality.Who.Helpless : SwingMorality.Who.Defenceless, cost, why, at);
        }

        /// <summary>Puts the hurt or death of someone of a side on his record.</summary>
        public static void ByHim(Side side, bool dead, bool killed, float cost, string why, Vector3 at)
            => SwingMorality.Harm(side == Side.Officer ? SwingMorality.Who.Cop : SwingMorality.Who.Defenceless, cost, why, at);

        /// <summary>A blow reaches people seated in cars; returns how many it struck.</summary>
        public static int HitSeated(SeatBlow b)
        {
            if (!b.Reaches(true)) return 0;
            return SwingCopCars.StruckAboard(in b) + SwingTrafficOccupants.Struck(in b);
        }

        /// <summary>A blow at at within reach (source units) reaches people seated in cars; returns how many it struck.</summary>
        public static int HitSeated(Vector3 at, float reach, float dx, float dz, float force, float up, bool lethal, Harm harm,
            bool his, float cost, string why, bool thrown = false, Transform not = null)
            => HitSeated(new SeatBlow { at = at / SightU, reach = reach / SightU, dir = new Vector3(dx, 0f, dz), force = force, up = up,
                harm = harm, his = his, cost = cost, why = why, @not = not });

        /// <summary>True when the officer can take the blow in his seat now.</summary>
        public static bool SeatReady(SwingOpponent officer, in SeatBlow b)
            => officer != null && !officer.Dead && !officer.populationDisabled && officer.vanPassenger && (b.only == null);

        /// <summary>An officer in his seat is hurt or killed by the blow.</summary>
        public static void SeatHurt(SwingOpponent officer, in SeatBlow b, Side side, bool thrown, bool dead, Vector3 at, bool flinch)
        {
            if (officer == null) return;
            // A survivor flinches from it: his next shot waits a moment.
            if (flinch && !dead) officer.attackCool = Mathf.Max(officer.attackCool, 0.6f);
            if (b.his) ByHim(side, dead, dead, b.cost, b.why, at);
        }

        /// <summary>Makes the person a ragdoll to throw; null when they can't be one.</summary>
        public static SwingRigRagdoll EnsureRagdoll(Civ c, bool now)
        {
            var me = Instance;
            if (me == null || c == null || c.mesh == null || c.mesh.Rig == null || !c.mesh.Rig.RigBuilt) return null;
            if (me._rags.TryGetValue(c, out var rag) && c.state != "stand") return rag;
            rag = new SwingRigRagdoll();
            // The limp body starts from the pose the person stands in now.
            rag.Capture(c.mesh.Rig.ReadRagdollJointsSource());
            me._rags[c] = rag;
            c.mesh.Limp = rag;
            return rag;
        }

        /// <summary>Scatters the people around x, z.</summary>
        public static void TriggerAlert(float x, float z)
        {
            var me = Instance;
            if (me == null) return;
            // Everyone within earshot runs from the trouble, a scream or two among them.
            int screams = 0, fresh = 0;
            foreach (var c in me.Civs)
            {
                if (c == null || !c.routeActive || c.isDead) continue;
                if ((new Vector2(c.pos.x - x, c.pos.z - z)).sqrMagnitude > AlertReach * AlertReach) continue;
                if (c.panicT <= 0f) fresh++;
                c.panicT = PanicFor;
                me._fleeFrom[c] = new Vector3(x, 0f, z);
                if (screams++ < 2 && c.state == "stand") SwingTactics.BarkCiv(c.chest, "scream", (c.root.GetInstanceID() & 1) == 0);
            }
            if (fresh > 0) Debug.Log("[SWING] bystanders · " + fresh + " run from the trouble at " + x.ToString("0") + ", " + z.ToString("0") + " u");
        }

        /// <summary>True when p can't be seen from the camera.</summary>
        public static bool HiddenFromView(Vector3 p) => OutOfSight(p, 0f);

        /// <summary>True when a thing of the radius at p is out of sight of the camera.</summary>
        public static bool OutOfSight(Vector3 p, float radius)
        {
            Camera cam = Camera.main;
            if (cam == null) return true;
            // p is in source units; the camera and radius are in metres.
            Vector3 w = p / SightU;
            Vector3 v = cam.WorldToViewportPoint(w);
            // Behind the camera, beyond its far plane or off the edges of its view by more than the
            // thing's radius, it cannot be seen.
            if (v.z < -radius || v.z > cam.farClipPlane + radius) return true;
            if (v.z > 0.01f)
            {
                float h = v.z * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float aspect = Screen.width / (float)Mathf.Max(1, Screen.height);
                float mx = radius / (2f * h * aspect), my = radius / (2f * h);
                if (v.x < -mx || v.x > 1f + mx || v.y < -my || v.y > 1f + my) return true;
            }
            else return false;
            // In the view, it is still hidden when a building stands between it and the camera.
            Vector3 from = cam.transform.position;
            Vector3 to = w + Vector3.up * Mathf.Max(radius, 0.5f);
            Vector3 d = to - from;
            float dist = d.magnitude;
            return dist > radius + 0.5f && Physics.Raycast(from, d / dist, dist - radius - 0.5f);
        }

        /// <summary>Source units per metre, for the sight tests.</summary>
        const float SightU = 6.76f;
        /// <summary>Where Times Square's crossing is (source units), and how near counts as near it.</summary>
        static readonly Vector2 TimesSquare = new Vector2(0f, -950f);
        const float TimesSquareNear = 640f;
        static Transform _him;

        /// <summary>True when he is near Times Square, where the crowds are.</summary>
        public static bool NearTimesSquare()
        {
            if (_him == null)
            {
                var motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (motor == null) return false;
                _him = motor.transform;
            }
            Vector3 p = _him.position * SightU;
            return (new Vector2(p.x, p.z) - TimesSquare).sqrMagnitude < TimesSquareNear * TimesSquareNear;
        }

        /// <summary>Shortens a car's gap ahead for the walkers crossing its lane.</summary>
        public static float WalkerGapForLane(SwingTraffic.Car c, float gap)
        {
            if (Instance == null || Instance.Civs.Count == 0 || c == null) return gap;
            // A person standing in the car's lane ahead of it shortens its gap to them.
            Vector3 at = c.WorldPos;
            float half = c.kind.w * 0.5f + 3f;
            foreach (var p in Instance.Civs)
            {
                if (p == null || !p.routeActive || p.root == null || !p.root.gameObject.activeSelf) continue;
                float across = c.alongZ ? p.pos.x - at.x : p.pos.z - at.z;
                if (Mathf.Abs(across) > half) continue;
                float ahead = ((c.alongZ ? p.pos.z - at.z : p.pos.x - at.x) * c.dir) - c.kind.l * 0.5f - 4f;
                if (ahead >= 0f && ahead < gap) gap = ahead;
            }
            return gap;
        }
    }
}
