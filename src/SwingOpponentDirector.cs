using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The director of the fights: it keeps the city's opponents, shows the ones near him, stages
    /// street crimes and keeps the dead. Positions are in source units.
    /// </summary>
    public sealed class SwingOpponentDirector : MonoBehaviour
    {
        /// <summary>The director running now, or null.</summary>
        public static SwingOpponentDirector Live { get; private set; }
        /// <summary>How many men stand in the on-foot grid.</summary>
        public const int OnFootGridCount = 30;
        /// <summary>The rival's arena, x and z: the crossing of the streets by the start's block
        /// (half a cell out each way), open ground where he has room to fight.</summary>
        public static readonly float ArenaX = SwingCityBoxes.CellX * 0.5f, ArenaZ = SwingCityBoxes.CellZ * 0.5f;
        /// <summary>How long an opponent takes to answer, in seconds.</summary>
        public static float Window = 1f;

        /// <summary>True while the city's enemies are on. Default from SwingSettingsDialed "world.enemies".</summary>
        public bool enemiesEnabled = true;
        /// <summary>How many enemies stand about the city.</summary>
        public int enemyPopulation = 30;
        /// <summary>True while the police are on. Default from SwingSettingsDialed "world.police".</summary>
        public bool policeEnabled = true;
        /// <summary>How many police walk the city. Default from SwingSettingsDialed "world.police population · lower PC".</summary>
        public int policePopulation = 15;
        /// <summary>True while SWAT answers.</summary>
        public bool swatEnabled = true;

        readonly List<SwingOpponent> _opponents = new List<SwingOpponent>();
        readonly Dictionary<SwingOpponent, SwingEnemyMesh> _meshes = new Dictionary<SwingOpponent, SwingEnemyMesh>();
        readonly Dictionary<SwingOpponent, SwingRigRagdoll> _rags = new Dictionary<SwingOpponent, SwingRigRagdoll>();
        readonly HashSet<SwingOpponent> _kept = new HashSet<SwingOpponent>();
        readonly Dictionary<SwingOpponent, Vector3> _wander = new Dictionary<SwingOpponent, Vector3>();
        readonly Dictionary<SwingOpponent, int> _burst = new Dictionary<SwingOpponent, int>();
        readonly Dictionary<SwingOpponent, bool> _sees = new Dictionary<SwingOpponent, bool>();
        readonly Dictionary<SwingOpponent, SwingOpponent> _foe = new Dictionary<SwingOpponent, SwingOpponent>();

        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;
        /// <summary>The on-foot grid: columns and rows of cells round him, and a cell's size.</summary>
        const int GridW = 6, GridH = 5;
        const float GridCell = 260f;
        /// <summary>How near him a man is shown and thinks, source units.</summary>
        const float ShowRange = 700f;
        /// <summary>How far a man sees.</summary>
        const float SightRange = 330f;
        /// <summary>How far from his beat a man wanders while he patrols.</summary>
        const float Beat = 40f;
        /// <summary>Crew seats for the police cars, after the on-foot grid.</summary>
        const int CrewSeats = 10;

        int[] _cellX, _cellZ;
        Transform _bodies;
        Transform _playerT;
        Rigidbody _playerRb;
        int _copsOnFoot;

        /// <summary>Every opponent the director keeps.</summary>
        public IReadOnlyList<SwingOpponent> Opponents => _opponents;

        void Awake()
        {
            Live = this;
            SwingOpponent.JMap = new int[15];
            for (int i = 0; i < 15; i++) SwingOpponent.JMap[i] = i;
            _bodies = new GameObject("~Opponents").transform;
            _bodies.SetParent(transform, false);
            // The on-foot grid of crooks, the police cars' crews, then the police on foot: the
            // cruisers read their crews by index just past the grid.
            for (int i = 0; i < OnFootGridCount; i++) _opponents.Add(NewMan("crook", i));
            for (int i = 0; i < CrewSeats; i++)
            {
                var cop = NewMan("cop", OnFootGridCount + i);
                // The crews ride aboard their cruisers from the start, out of sight until deployed.
                cop.populationDisabled = false;
                cop.vanPassenger = true;
                _opponents.Add(cop);
            }
            _cellX = new int[OnFootGridCount + CrewSeats + 64];
            _cellZ = new int[_cellX.Length];
            for (int i = 0; i < _cellX.Length; i++) _cellX[i] = int.MinValue;
        }

        void OnDestroy()
        {
            if (Live == this) Live = null;
            SwingOpponentAI.CrookAlarm = false;
            SwingOpponentAI.PatrolCover.Clear();
        }

        SwingOpponent NewMan(string faction, int idx)
        {
            var o = new SwingOpponent
            {
                faction = faction,
                gun = true,
                skinIdx = idx * 7 + 3,
                populationDisabled = true,
                strafe = (idx & 1) == 0 ? 1f : -1f,
            };
            // Every fourth crook carries a rifle.
            if (faction == "crook" && idx % 4 == 3) o.role = "swat";
            SwingOpponentPose.PrepareStanding(o, "idle");
            return o;
        }

        /// <summary>True while any opponent is shown.</summary>
        public bool AnyShown
        {
            get
            {
                for (int i = 0; i < _opponents.Count; i++) if (Shows(_opponents[i])) return true;
                return false;
            }
        }

        /// <summary>True when o is shown now.</summary>
        public bool Shows(SwingOpponent o)
        {
            if (Off(o) || o.vanPassenger) return false;
            return _meshes.TryGetValue(o, out var m) && m.root != null && m.root.gameObject.activeSelf;
        }

        /// <summary>The body that draws o, or null.</summary>
        public SwingEnemyMesh MeshOf(SwingOpponent o) => o != null && _meshes.TryGetValue(o, out var m) ? m : null;

        /// <summary>Keeps o's corpse on the street.</summary>
        public void KeepCorpse(SwingOpponent o)
        {
            if (o == null) return;
            _kept.Add(o);
            o.corpseSleeping = false;
        }

        /// <summary>Takes o off the street.</summary>
        public void Vanish(SwingOpponent o)
        {
            if (o == null) return;
            o.corpseRemoved = true;
            _kept.Remove(o);
            _rags.Remove(o);
            if (_meshes.TryGetValue(o, out var m)) { m.Destroy(); _meshes.Remove(o); }
        }

        /// <summary>Stands up to count men of a crime at spot into crew; returns how many it stood.</summary>
        public int StageCrime(Vector3 spot, int count, List<SwingOpponent> crew, Vector3 player)
        {
            int stood = 0;
            for (int k = 0; k < count; k++)
            {
                // A ring round the spot, each man facing its middle.
                float a = k * Mathf.PI * 2f / Mathf.Max(1, count);
                Vector3 at = spot + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 9f;
                if (!SwingOpponentAI.FreeStandingSpot(ref at)) continue;
                var o = NewMan("crook", _opponents.Count);
                o.cityCrook = true;
                o.crimeMan = true;
                o.gun = k == 0;
                Place(o, at);
                o.forward = new Vector3(spot.x - at.x, 0f, spot.z - at.z).normalized;
                _opponents.Add(o);
                crew?.Add(o);
                stood++;
            }
            return stood;
        }

        /// <summary>True when o takes no part: off the population, gone, or not there.</summary>
        public static bool Off(SwingOpponent o) => o == null || o.populationDisabled || o.corpseRemoved;

        /// <summary>A street spot on land for a crime between near and far from player, or null.</summary>
        public static Vector3? CrimeSpot(Vector3 player, float near, float far)
        {
            for (int tries = 0; tries < 16; tries++)
            {
                float a = Random.value * Mathf.PI * 2f, r = Mathf.Lerp(near, far, Random.value);
                Vector3 p = new Vector3(player.x + Mathf.Cos(a) * r, 0f, player.z + Mathf.Sin(a) * r);
                if (!SwingOpponentAI.FreeStandingSpot(ref p) || !SwingOcean.IsLand(p.x, p.z)) continue;
                float d = new Vector2(p.x - player.x, p.z - player.z).magnitude;
                if (d >= near && d <= far) return p;
            }
            return null;
        }

        /// <summary>A blow that knocks o off his feet along nx, nz: his body goes limp and is thrown.
        /// He gets up again unless he is dead.</summary>
        public void Knock(SwingOpponent o, float nx, float nz, float force, float up)
        {
            if (o == null || o.N == null) return;
            if (!_rags.TryGetValue(o, out var rag)) { rag = new SwingRigRagdoll(); _rags[o] = rag; }
            if (o.state == "stand")
            {
                var joints = new Vector3[15];
                for (int i = 0; i < 15; i++) joints[i] = o.N[i].pos;
                rag.Capture(joints);
                o.N = rag.N;
                o.aiMode = "";
                SwingTactics.Reset(o, false);
            }
            o.state = "ragdoll";
            o.ragT = 0f;
            o.settleT = 0f;
            o.corpseSleeping = false;
            var m = MeshOf(o);
            if (m != null) m.Limp = rag;
            rag.Launch(Vector3.zero, nx, nz, force, up);
            rag.Think(new Vector3(nx, 0f, nz), force, -1, !o.Dead, up > force * 0.3f, o.N[1].pos);
        }

        void Update()
        {
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            if (dt <= 0f) return;
            if (_playerT == null)
            {
                var pc = FindFirstObjectByType<SwingPlayerCombatState>();
                if (pc != null) { _playerT = pc.transform; _playerRb = pc.GetComponent<Rigidbody>(); }
            }
            if (_playerT == null) return;
            Vector3 player = _playerT.position * U;
            Populate(player);
            for (int i = 0; i < _opponents.Count; i++)
            {
                var o = _opponents[i];
                if (o.populationDisabled || o.corpseRemoved || o.vanPassenger) { Show(o, false); continue; }
                bool near = (new Vector2(o.anchor.x - player.x, o.anchor.z - player.z)).sqrMagnitude < ShowRange * ShowRange;
                Show(o, near);
                if (!near) continue;
                if (o.state == "stand") Stand(o, dt, player);
                else Down(o, dt, player);
                SwingOpponentPose.Write(o, 1f);
            }
            // The crooks' alarm holds while a crook near its site (the incident's reach) is still in
            // the fight; then the cruisers go back to their beat.
            if (SwingOpponentAI.CrookAlarm && !InFight(SwingOpponentAI.CrookAlarmSite, 450f))
            {
                SwingOpponentAI.CrookAlarm = false;
                Debug.Log("[SWING] director · the crooks' fight is over: their alarm drops");
            }
        }

        /// <summary>True when a crook within reach of site is shown, alive and in a fight.</summary>
        bool InFight(Vector3 site, float reach)
        {
            for (int i = 0; i < _opponents.Count; i++)
            {
                var o = _opponents[i];
                if (o.faction == "crook" && o.noticed && !o.Dead && Shows(o)
                    && (new Vector2(o.anchor.x - site.x, o.anchor.z - site.z)).sqrMagnitude < reach * reach) return true;
            }
            return false;
        }

        /// <summary>Keeps the on-foot grid round him: a slot whose cell has left the grid stands a
        /// fresh man up in the cell that came in, unless its man is in a fight or lies in view.
        /// The police on foot follow the same grid, offset by half a cell.</summary>
        void Populate(Vector3 player)
        {
            int pcx = Mathf.FloorToInt(player.x / GridCell), pcz = Mathf.FloorToInt(player.z / GridCell);
            int cops = policeEnabled ? Mathf.Clamp(policePopulation, 0, 64) : 0;
            while (_copsOnFoot < cops)
            {
                var c = NewMan("cop", _opponents.Count);
                _opponents.Add(c);
                _copsOnFoot++;
            }
            int slot = 0, crooks = 0, police = 0;
            for (int i = 0; i < _opponents.Count; i++)
            {
                var o = _opponents[i];
                bool grid = i < OnFootGridCount;
                bool copOnFoot = i >= OnFootGridCount + CrewSeats && o.faction == "cop";
                if (!grid && !copOnFoot) continue;
                int k = grid ? i : slot++;
                if (i >= _cellX.Length)
                {
                    int was = _cellX.Length;
                    System.Array.Resize(ref _cellX, i + 16);
                    System.Array.Resize(ref _cellZ, i + 16);
                    for (int n = was; n < _cellX.Length; n++) _cellX[n] = int.MinValue;
                }
                bool wanted = grid ? enemiesEnabled && i < enemyPopulation : k < cops;
                if (!wanted) { if (!o.populationDisabled) { o.populationDisabled = true; Show(o, false); } continue; }
                // The slot's cell in the grid: the one of its column and row that lies round him.
                int col = k % GridW, row = (k / GridW) % GridH;
                int cx = pcx - GridW / 2 + Mod(col - (pcx - GridW / 2), GridW);
                int cz = pcz - GridH / 2 + Mod(row - (pcz - GridH / 2), GridH);
                if (cx == _cellX[i] && cz == _cellZ[i] && !o.populationDisabled) continue;
                bool busy = !o.populationDisabled && !o.corpseRemoved && (o.noticed && !o.Dead || o.state != "stand" && !o.corpseSleeping);
                if (busy) continue;
                _cellX[i] = cx; _cellZ[i] = cz;
                float off = grid ? 0f : 0.5f;
                Vector3 at = new Vector3((cx + off + 0.2f + Random.value * 0.6f) * GridCell, 0f, (cz + off + 0.2f + Random.value * 0.6f) * GridCell);
                StreetSide(ref at);
                // A fresh man stands up out of his sight, as in a cell that comes in at the grid's
                // edge; after a jump the cells round him come in too, and wait till he is out of view.
                if (!SwingOpponentAI.FreeStandingSpot(ref at) || !SwingOcean.IsLand(at.x, at.z) || Sees(at, player)) { o.populationDisabled = true; continue; }
                Place(o, at);
                if (o.faction == "cop") police++; else crooks++;
            }
            if (crooks + police > 0)
                Debug.Log("[SWING] director · " + crooks + " crooks and " + police + " police on foot stood up on their beats round him");
        }

        /// <summary>Moves a spot out to the kerb of the nearest street, where the men walk their beat;
        /// true when that street runs along z.</summary>
        internal static bool StreetSide(ref Vector3 at)
        {
            // Streets run between the blocks, at half cells.
            float lx = (Mathf.Round(at.x / SwingCityBoxes.CellX - 0.5f) + 0.5f) * SwingCityBoxes.CellX;
            float lz = (Mathf.Round(at.z / SwingCityBoxes.CellZ - 0.5f) + 0.5f) * SwingCityBoxes.CellZ;
            float side = Random.value < 0.5f ? -1f : 1f;
            if (Mathf.Abs(at.x - lx) < Mathf.Abs(at.z - lz)) { at.x = lx + side * SwingRoads.HalfWidth(true) * 0.85f; return true; }
            at.z = lz + side * SwingRoads.HalfWidth(false) * 0.85f;
            return false;
        }

        /// <summary>True when a man standing at spot would see him at player: near enough, in a clear line.</summary>
        static bool Sees(Vector3 spot, Vector3 player)
            => (new Vector2(spot.x - player.x, spot.z - player.z)).sqrMagnitude < SightRange * SightRange
               && SwingBullets.ClearLine(spot + Vector3.up * 9f, player + Vector3.up * 6f);

        static int Mod(int a, int m) => ((a % m) + m) % m;

        /// <summary>Stands o up fresh at spot: full health, on his beat, no fight in mind.</summary>
        void Place(SwingOpponent o, Vector3 spot)
        {
            if (_meshes.TryGetValue(o, out var m)) { SwingCorpseFade.Release(m.root); m.Destroy(); _meshes.Remove(o); }
            _rags.Remove(o);
            _kept.Remove(o);
            o.N = null;
            o.anchor = spot;
            o.sx = spot.x; o.sz = spot.z;
            o.health = o.maxHealth = o.faction == "cop" ? 90f : 100f;
            o.state = "stand";
            o.aiMode = "";
            o.noticed = false;
            o.populationDisabled = false;
            o.corpseRemoved = false;
            o.corpseSleeping = false;
            o.attackCool = 0f;
            o.cd = 0f;
            o.crouch = 0f;
            float a = Random.value * Mathf.PI * 2f;
            o.forward = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
            SwingTactics.Reset(o, true);
            _wander.Remove(o);
            _burst.Remove(o);
            _sees.Remove(o);
            _foe.Remove(o);
            SwingOpponentPose.PrepareStanding(o, "idle");
        }

        /// <summary>Shows or hides o's body, building it the first time it is shown.</summary>
        void Show(SwingOpponent o, bool on)
        {
            _meshes.TryGetValue(o, out var m);
            if (!on) { if (m != null && m.root != null && m.root.gameObject.activeSelf) m.root.gameObject.SetActive(false); return; }
            if (m == null)
            {
                m = new SwingEnemyMesh();
                if (!m.Build(_bodies)) return;
                m.root.name = o.faction + " " + _opponents.IndexOf(o);
                m.Rig.WearPainted(0, SwingOpponentVisual.SkinTone(o.skinIdx), SwingNpcWardrobe.Gear.Cap);
                if (o.faction == "cop") m.Rig.WearPainted(1, new Color(0.1f, 0.14f, 0.3f), SwingNpcWardrobe.Gear.Cap);
                _meshes[o] = m;
                if (o.gun)
                {
                    var gun = SwingPrimitives.Create(m.Rig.BoneWristR, "Gun", PrimitiveType.Cube,
                        new Material(Shader.Find("Standard")) { name = "Gun", color = new Color(0.1f, 0.1f, 0.1f) });
                    gun.localScale = new Vector3(0.3f, 0.5f, o.role == "swat" ? 3.2f : 1.4f) / U;
                    o.gunProp = new SwingGunProp { root = gun, muzzle = new Vector3(0f, 0f, 0.5f) };
                }
            }
            if (!m.root.gameObject.activeSelf) m.root.gameObject.SetActive(true);
            if (o.gunProp != null) o.gunProp.flashT = Mathf.Max(0f, o.gunProp.flashT - Time.deltaTime);
        }

        /// <summary>A man on his feet for a frame: he patrols his beat until he sees his foe, then
        /// fights it, by his tactics where he has them.</summary>
        void Stand(SwingOpponent o, float dt, Vector3 player)
        {
            if (o.Dead) { Knock(o, o.forward.x * -1f, o.forward.z * -1f, 30f, 6f); return; }
            o.cd = Mathf.Max(0f, o.cd - dt);
            o.attackCool -= dt;
            o.staggerT = Mathf.Max(0f, o.staggerT - dt);
            o.tgtCd -= dt;
            // His foe: a crook fights him; a cop fights the nearest crook in a fight, or him once
            // the police are after him.
            bool tgtIsPlayer = o.faction == "crook" || SwingOpponentAI.PolicePlayerAggro;
            SwingOpponent foeMan = null;
            if (!tgtIsPlayer)
            {
                if (o.tgtCd <= 0f || !_foe.TryGetValue(o, out foeMan) || foeMan == null || foeMan.Dead || foeMan.state != "stand")
                    _foe[o] = foeMan = NearestCrook(o);
            }
            // Down, or while a scene plays, he is nobody's target.
            bool playerDown = SwingPlayerDamage.Dead || SwingCutscene.Playing;
            bool hasTgt = tgtIsPlayer ? !playerDown : foeMan != null;
            Vector3 tgt = tgtIsPlayer ? player : foeMan != null ? foeMan.anchor : o.anchor;
            float dx = tgt.x - o.anchor.x, dz = tgt.z - o.anchor.z;
            float toPL = Mathf.Sqrt(dx * dx + dz * dz);
            float fx = toPL > 0.001f ? dx / toPL : o.forward.x, fz = toPL > 0.001f ? dz / toPL : o.forward.z;
            // He looks for his foe a few times a second: near enough and in plain sight.
            if (o.tgtCd <= 0f)
            {
                o.tgtCd = 0.25f + Random.value * 0.15f;
                bool sees = hasTgt && toPL < SightRange && SwingBullets.GunnerLOS(o, tgt, tgtIsPlayer);
                _sees[o] = sees;
                if (sees && !o.noticed)
                {
                    o.noticed = true;
                    SwingTactics.Bark(o, o.faction == "cop" ? "freeze" : "spotted", 2f);
                    Debug.Log("[SWING] " + o.faction + " " + _opponents.IndexOf(o) + " sees " + (tgtIsPlayer ? "him" : "a crook") + " at " + toPL.ToString("0") + " u");
                }
                // A crook within earshot of the crooks' alarm joins the fight.
                if (!o.noticed && o.faction == "crook" && SwingOpponentAI.CrookAlarm
                    && (SwingOpponentAI.CrookAlarmSite - o.anchor).sqrMagnitude < 300f * 300f)
                    o.noticed = true;
            }
            if (o.health < o.maxHealth) o.noticed = true;
            if (!hasTgt || (tgtIsPlayer && playerDown)) o.noticed = false;
            bool see = _sees.TryGetValue(o, out bool s2) && s2;

            float moveX = 0f, moveZ = 0f, speed = 0f;
            bool wantAim = false, steered = false;
            if (!o.noticed)
            {
                Patrol(o, dt, ref moveX, ref moveZ, ref speed);
            }
            else
            {
                if (o.aiMode == "aim" || o.aiMode == "burst") { Shoot(o, dt, tgt, tgtIsPlayer, see, toPL); }
                else
                {
                    if (SwingTactics.Uses(o))
                    {
                        Vector3? foe = foeMan != null ? foeMan.N[1].pos : (Vector3?)null;
                        SwingTactics.Think(o, dt, _opponents, foe, tgt, tgtIsPlayer, toPL, false);
                        steered = SwingTactics.Steer(o, dt, _opponents, tgt, tgtIsPlayer, toPL, fx, fz,
                            ref moveX, ref moveZ, ref speed, out wantAim);
                    }
                    if (!steered)
                    {
                        // Close in to fighting range, and fire when free to.
                        if (see && o.attackCool <= 0f && toPL < 260f && SwingTactics.FireToken(o, _opponents)) wantAim = true;
                        else if (toPL > 70f) { o.aiMode = "chase"; moveX = fx; moveZ = fz; speed = o.moveSpeed * 0.7f; }
                        else { o.aiMode = "circle"; moveX = fz * o.strafe; moveZ = -fx * o.strafe; speed = 6f; }
                    }
                    if (wantAim && o.attackCool <= 0f && o.staggerT <= 0f)
                    {
                        o.aiMode = "aim";
                        o.attackT = 0f;
                        _burst[o] = o.faction == "cop" ? 2 : 3;
                    }
                }
                if (o.aiMode == "aim" || o.aiMode == "burst") { moveX = moveZ = 0f; Face(o, fx, fz, dt * 2f); }
            }
            if (o.staggerT > 0f) speed *= 0.3f;
            Walk(o, moveX, moveZ, speed, dt, !steered && o.aiMode != "aim" && o.aiMode != "burst");
            SwingOpponentPose.PrepareStanding(o, speed > 10f ? "chase" : "idle");
        }

        /// <summary>Aims, then fires a burst at the target from his own muzzle; the burst's end sets
        /// his cooldown. Losing sight while aiming breaks it off.</summary>
        void Shoot(SwingOpponent o, float dt, Vector3 tgt, bool tgtIsPlayer, bool see, float toPL)
        {
            o.attackT += dt;
            if (o.aiMode == "aim")
            {
                if (!see) { o.aiMode = ""; o.attackCool = 0.4f; return; }
                // His answer takes the response window; a sharper villain draws a bead sooner.
                if (o.attackT < Window - SwingOpponentAI.VillainSkill * 0.4f) return;
                o.aiMode = "burst";
                o.attackT = 0.11f;
                Debug.Log("[SWING] " + o.faction + " " + _opponents.IndexOf(o) + " fires at " + (tgtIsPlayer ? "him" : "a crook") + " from " + toPL.ToString("0") + " u");
            }
            if (o.attackT < 0.11f) return;
            o.attackT = 0f;
            var bullets = SwingBullets.Instance;
            _burst.TryGetValue(o, out int left);
            if (bullets != null && left > 0)
            {
                Vector3 vel = tgtIsPlayer && _playerRb != null ? _playerRb.linearVelocity * U : Vector3.zero;
                bullets.FireGunnerShot(o, tgt, tgtIsPlayer, vel);
                _burst[o] = --left;
                if (SwingTactics.OnShot(o)) left = 0;
            }
            if (left <= 0)
            {
                o.aiMode = "";
                o.attackCool = 0.9f + Random.value * 1.1f - SwingOpponentAI.VillainSkill * 0.4f;
            }
        }

        /// <summary>Walks his beat: to a spot near his post, a pause, another spot.</summary>
        void Patrol(SwingOpponent o, float dt, ref float moveX, ref float moveZ, ref float speed)
        {
            if (!_wander.TryGetValue(o, out var w) || o.attackCool < -6f - (o.skinIdx % 5))
            {
                float a = Random.value * Mathf.PI * 2f, r = Random.value * Beat;
                w = new Vector3(o.sx + Mathf.Cos(a) * r, 0f, o.sz + Mathf.Sin(a) * r);
                _wander[o] = w;
                o.attackCool = 0f;
            }
            float dx = w.x - o.anchor.x, dz = w.z - o.anchor.z, d = Mathf.Sqrt(dx * dx + dz * dz);
            o.aiMode = d > 2f ? "patrol" : "idle";
            if (d <= 2f) return;
            moveX = dx / d; moveZ = dz / d;
            speed = o.moveSpeed * 0.25f;
        }

        /// <summary>Moves him along moveX, moveZ at speed, sliding along what blocks him; faces the
        /// way he walks when face is set.</summary>
        void Walk(SwingOpponent o, float moveX, float moveZ, float speed, float dt, bool face)
        {
            float m = Mathf.Sqrt(moveX * moveX + moveZ * moveZ);
            if (m < 0.001f || speed <= 0f) return;
            float step = speed * dt;
            float sx = moveX / m * step, sz = moveZ / m * step;
            float x = o.anchor.x, z = o.anchor.z, y = o.anchor.y;
            if (!SwingOpponentAI.FootBlocked(x + sx, z + sz, y, x, z)) { x += sx; z += sz; }
            else if (!SwingOpponentAI.FootBlocked(x + sx, z, y, x, z)) x += sx;
            else if (!SwingOpponentAI.FootBlocked(x, z + sz, y, x, z)) z += sz;
            o.anchor = new Vector3(x, SwingCityBoxes.StreetSurfaceHeightAt(x, z), z);
            if (face) Face(o, moveX / m, moveZ / m, dt);
        }

        static void Face(SwingOpponent o, float fx, float fz, float dt)
        {
            float t = Mathf.Min(1f, dt * 8f);
            Vector3 f = new Vector3(o.forward.x + (fx - o.forward.x) * t, 0f, o.forward.z + (fz - o.forward.z) * t);
            if (f.sqrMagnitude > 1e-6f) o.forward = f.normalized;
        }

        SwingOpponent NearestCrook(SwingOpponent cop)
        {
            SwingOpponent best = null;
            float bd = SightRange * SightRange;
            for (int i = 0; i < _opponents.Count; i++)
            {
                var q = _opponents[i];
                if (q.faction != "crook" || Off(q) || q.vanPassenger || q.Dead || q.state != "stand") continue;
                // Only a crook in a fight, or any once the crooks' alarm is up.
                if (!q.noticed && !SwingOpponentAI.CrookAlarm) continue;
                float d = (q.anchor - cop.anchor).sqrMagnitude;
                if (d < bd) { bd = d; best = q; }
            }
            return best;
        }

        /// <summary>A man down for a frame: his limp body falls and settles; alive, he gets up once
        /// it lets him; dead, he lies until out of view, then leaves the street.</summary>
        void Down(SwingOpponent o, float dt, Vector3 player)
        {
            if (!_rags.TryGetValue(o, out var rag)) { o.state = o.Dead ? "dead" : "stand"; return; }
            o.ragT += dt;
            if (!o.corpseSleeping) rag.Advance(dt);
            o.N = rag.N;
            if (!o.Dead && rag.Brain.Recovered)
            {
                rag.Brain.Recovered = false;
                Vector3 hips = rag.N[0].pos;
                o.anchor = new Vector3(hips.x, SwingCityBoxes.StreetSurfaceHeightAt(hips.x, hips.z), hips.z);
                o.state = "stand";
                o.N = null;
                _rags.Remove(o);
                var m = MeshOf(o);
                if (m != null) m.Limp = null;
                SwingTactics.Reset(o, false);
                SwingOpponentPose.PrepareStanding(o, "idle");
                return;
            }
            if (o.Dead)
            {
                if (o.state == "ragdoll" && rag.motion < 3f && o.ragT > 1.2f) { o.state = "dead"; Debug.Log("[SWING] " + o.faction + " " + _opponents.IndexOf(o) + " down for good"); }
                if (rag.motion < 1f) o.settleT += dt;
                if (o.settleT > 2f) o.corpseSleeping = true;
                // A corpse not kept goes once he has looked away for a while.
                if (!_kept.Contains(o) && o.ragT > 30f && (rag.N[0].pos - player).sqrMagnitude > 400f * 400f)
                    Vanish(o);
            }
        }
    }
}
