/*
 * Runs one street crime at a time from a single persistent object that it creates itself. While
 * idle, Update counts _next down; Begin then asks the opponent director for a spot and a crew, and
 * StageScene poses them: crooks in a ring around kneeling victims, or two halves facing off for a
 * gang fight. Each tick while a crime runs, SceneTick marks crooks who are still free and releases
 * the hold. Update ends the crime as stopped once no crook is free, or as got away. End drops the
 * crew and waypoint, but the victims, their voice and any parked car stay until SceneAfter or
 * SceneStrike removes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // A CRIME somewhere in the city every so often: a hold-up, a mugging, a
    // gang fight or a carjacking. It shows as a red DANGER marker over the
    // crooks, a waypoint when none is set, and the scene itself - the victim
    // with his hands up and the crooks closing in on him.
    //
    // STOP IT = every crook down or held. Stay away long enough and they get
    // away. Being at the scene when it is stopped is what counts as a good deed.

    public sealed partial class SwingCrime : MonoBehaviour
    {
        // In the story the crimes only run while the story lets them, and the
        // check is every tick, so a crime in progress ends when the story
        // moves on.
        private static bool StoryLets
        {
            get
            {
                // All five conditions must hold. This reads the class's own InStory flag, while
                // Update gates the whole check on SwingSaveGame.InStory.
                return InStory && !SwingSaveGame.Lent
                    && SwingStoryGuide.CrimesBelong
                    && !SwingStoreFire.Running && !SwingSkydive.Running
                    && SwingRingRun.Now == null;
            }
        }

        /// <summary>
        /// Clearing this makes StoryLets false, so during a story save no crime starts and any
        /// running one is ended.
        /// </summary>
        public static bool InStory = true;

        /// <summary>
        /// Scale between two spaces: motor positions are multiplied by U before reaching the
        /// director, and director spots are divided by U to give _site.
        /// </summary>
        const float U = 6.76f;

        /// <summary>
        /// Set by Awake. Every static accessor and entry point goes through this single instance.
        /// </summary>
        static SwingCrime _it;
        bool _on;
        bool _pinned;
        bool _heThere;            // you have been at the scene at some point
        /// <summary>
        /// Seconds until the next attempt. It only counts down while no crime runs and Busy is
        /// false.
        /// </summary>
        float _next = 30f;
        /// <summary>
        /// Seconds since Begin. GotAway is only considered once this passes 240.
        /// </summary>
        float _t;
        string _name = "";
        Vector3 _site;            // the centre of the scene, on the street
        /// <summary>
        /// Filled by the director's StageCrime and emptied by End.
        /// </summary>
        readonly List<SwingOpponent> _crew = new List<SwingOpponent>(6);
        SwingOpponentDirector _dir;
        SwingPlayerMotor _motor;
        /// <summary>
        /// Next unscaled time at which a missing director or motor is searched for again, every 2
        /// seconds.
        /// </summary>
        float _findAt;

        /// <summary>
        /// One-shot override for the next crime's kind. Begin clears it after reading, and it is
        /// ignored while Unarmed.
        /// </summary>
        internal static string NextKind;

        static readonly string[] Kinds = { "HOLD-UP", "MUGGING", "GANG FIGHT", "CARJACKING" };
        static readonly Color CDanger = new Color(1f, 0.36f, 0.3f);
        static readonly Color CGood = new Color(0.42f, 0.9f, 0.52f);
        static readonly Color CDim = new Color(0.8f, 0.82f, 0.86f);

        // THE SCENE. The victim goes down on his knees with his hands up.
        // Spawned at the site when it triggers; struck when it is over or
        // when they get away.
        const float LetGoAt = 38f;    // this close and the crooks stop holding
        const float HeardAt = 60f;    // close enough that their pleas reach you
        const float MarkedAt = 150f;  // the crew stay marked out to here
        /// <summary>
        /// Seconds after a stop before the victims may be struck.
        /// </summary>
        const float GoneAfter = 25f;

        /// <summary>
        /// Parent of the victims, so destroying it in SceneStrike removes them all.
        /// </summary>
        Transform _sceneRoot;
        AudioSource _voice;
        /// <summary>
        /// True while the crew are posed and pinned. LetGo clears it.
        /// </summary>
        bool _holding;
        bool _pleaded;
        bool _thanked;
        /// <summary>
        /// Time before which a plea is not repeated; each plea sets it 14 seconds ahead.
        /// </summary>
        float _pleaAt;
        /// <summary>
        /// Count of Looks warmed so far, advanced by WarmLooks.
        /// </summary>
        int _warmed;
        readonly List<SwingActor> _people = new List<SwingActor>(2);
        /// <summary>
        /// -1 means nothing is scheduled; the same holds for _walkAt.
        /// </summary>
        float _sceneGoesAt = -1f;
        float _walkAt = -1f;

        /// <summary>
        /// Outfit preset and skin colour pairs. Victims take consecutive entries from a random
        /// start, wrapping round.
        /// </summary>
        static readonly (int outfit, string skin)[] Looks =
        {
            (17, "#E8C4A0"),
            (35, "#3E2A1E"),
            (25, "#E0B898"),
            (38, "#B97854"),
        };

        static bool Unarmed
        {
            // In a story save without the GUNNER ability, every crime is a two-crook mugging.
            get { return SwingSaveGame.InStory && !SwingAbilityWheel.StoryHas("GUNNER"); }
        }

        /// <summary>
        /// Until all four looks are warmed, StageScene spawns no victims and frees the crew at
        /// once.
        /// </summary>
        bool Painted { get { return _warmed >= Looks.Length; } }

        // The carjacking wants a car: a parked shell beside the kerb where
        // the crime is staged.
        SwingTraffic.Car _car;

        public static bool Active { get { return _it != null && _it._on; } }
        public static Vector3 Site { get { return _it != null ? _it._site : Vector3.zero; } }
        public static string Name { get { return _it != null ? _it._name : ""; } }

        /// <summary>
        /// Runs after the first scene load. If an instance already exists, its Awake has already
        /// set _it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (FindFirstObjectByType<SwingCrime>() != null) return;
            GameObject go = new GameObject("~SwingCrime");
            DontDestroyOnLoad(go);
            _it = go.AddComponent<SwingCrime>();
        }

        void Awake()
        {
            _it = this;
        }

        /// <summary>
        /// True while any other mode runs or the director or motor is missing. Outside the story,
        /// disabled enemies also count.
        /// </summary>
        bool Busy()
        {
            if (SwingNet.Following || SwingSideJobs.Running || SwingHomeScreen.HudSuppressed
                || SwingCourseMission.Running || SwingRangeMission.Running || SwingOverwatch.Running
                || SwingSpace.InSpace || SwingDirector.On || _dir == null) return true;
            if (!_dir.enemiesEnabled && !SwingSaveGame.InStory) return true;
            return _motor == null;
        }

        void Update()
        {
            // Both lookups are throttled to one try every 2 unscaled seconds while either is
            // missing.
            if (_dir == null || _motor == null)
            {
                if (Time.unscaledTime > _findAt)
                {
                    _findAt = Time.unscaledTime + 2f;
                    if (_dir == null) _dir = FindFirstObjectByType<SwingOpponentDirector>();
                    if (_motor == null) _motor = FindFirstObjectByType<SwingPlayerMotor>();
                }
            }
            float dt = Time.deltaTime;
            // Runs every frame, even while idle or busy, so a finished crime's victims still walk
            // off and get struck, and looks keep warming.
            if (_motor != null) SceneAfter();

            // A cutscene or title card makes this skip the shutdown. Since _on is true, the crime
            // keeps ticking below and is ended on the first tick after.
            if (SwingSaveGame.InStory && (!StoryLets || Busy()))
            {
                if (_on && _dir != null && !SwingCutscene.Playing && !SwingTitleCard.Up)
                {
                    foreach (SwingOpponent o in _crew)
                        if (o != null && !o.Dead) _dir.Vanish(o);
                    Debug.Log("[SWING] crime · " + _name + ": the story moved on");
                    End();
                    SceneStrike();
                    _next = Random.Range(35f, 70f);
                    return;
                }
                if (!_on) return;
            }

            // A failed Begin retries after 6 seconds rather than a full gap.
            if (!_on)
            {
                if (Busy()) return;
                _next -= dt;
                if (_next > 0f) return;
                if (!Begin()) _next = 6f;
                return;
            }

            // Outside the story, disabling enemies ends the crime without vanishing the crooks;
            // End only clears their crime flag.
            if (_dir == null || (!_dir.enemiesEnabled && !SwingSaveGame.InStory))
            {
                End();
                SceneStrike();
                return;
            }

            _t += dt;
            // Once set, this stays set until the next Begin, so coming within MarkedAt at any
            // point earns the good deed on a stop.
            if (!_heThere && Flat(_motor.transform.position - _site) < MarkedAt) _heThere = true;
            SceneTick();

            // A crook is free when alive and either held by no web or still in "stand". Null,
            // removed and dead crooks are skipped. Example: three crooks, two dead and one webbed
            // out of "stand", leaves none free, so Stopped runs.
            bool anyLeft = false;
            for (int i = 0; i < _crew.Count; i++)
            {
                SwingOpponent o = _crew[i];
                if (o == null || o.corpseRemoved || o.Dead) continue;
                if (SwingCombatWeb.HeldCountFor(o) <= 0 || o.state == "stand")
                {
                    anyLeft = true;
                    break;
                }
            }
            if (!anyLeft)
            {
                Stopped();
                return;
            }
            // Both conditions are needed: more than 240 seconds, and the player beyond MarkedAt.
            if (_t > 240f && Flat(_motor.transform.position - _site) > MarkedAt) GotAway();
        }

        /// <summary>
        /// Starts a crime on demand with its own source ring, and returns true if one is already
        /// running. Unlike the timer path, it checks neither Busy nor the story.
        /// </summary>
        public static bool CallIn(float nearSrc, float farSrc)
        {
            if (_it == null) return false;
            if (_it._on) return true;
            if (_it._dir == null || _it._motor == null || !_it._dir.enemiesEnabled) return false;
            return _it.Begin(nearSrc, farSrc);
        }

        bool Begin()
        {
            // Default source ring, in director space.
            return Begin(1700f, 4700f);
        }

        /// <summary>
        /// Same shutdown as the story case in Update: living crew vanish, then the scene is struck.
        /// </summary>
        public static void StandDown()
        {
            if (_it == null || !_it._on || _it._dir == null) return;
            foreach (SwingOpponent o in _it._crew)
                if (o != null && !o.Dead) _it._dir.Vanish(o);
            Debug.Log("[SWING] crime · " + _it._name + ": stood down for a mission");
            _it.End();
            _it.SceneStrike();
            _it._next = Random.Range(35f, 70f);
        }

        /// <summary>
        /// Only ever shortens the wait. With _next at 50, Soon() makes it 12; at 5 it stays 5.
        /// </summary>
        public static void Soon(float seconds = 12f)
        {
            if (_it != null && !_it._on) _it._next = Mathf.Min(_it._next, seconds);
        }

        bool Begin(float nearSrc, float farSrc)
        {
            // The director works in scaled space, so the player position is multiplied by U here.
            Vector3 player = _motor.transform.position * U;
            Vector3? spot = SwingOpponentDirector.CrimeSpot(player, nearSrc, farSrc);
            if (!spot.HasValue) return false;

            string kind = Unarmed ? "MUGGING" : (NextKind ?? Kinds[Random.Range(0, Kinds.Length)]);
            NextKind = null;
            int count = Unarmed ? 2 : CrewFor(kind);
            // StageCrime fills _crew and returns a count. Fewer than two crooks vanishes the whole
            // crew and fails the attempt.
            if (_dir.StageCrime(spot.Value, count, _crew, player) < 2)
            {
                foreach (SwingOpponent o in _crew) _dir.Vanish(o);
                _crew.Clear();
                return false;
            }
            foreach (SwingOpponent o in _crew) o.crimeMan = true;

            // _site is kept in motor space so it can be compared directly with the motor's
            // position.
            _site = spot.Value / U;
            _name = kind;
            _on = true;
            _t = 0f;
            _heThere = false;
            StageScene(spot.Value);

            // Pinned only outside the story and only when no waypoint exists. It is set after
            // StageScene, so the label carries any renamed kind, which End compares against.
            _pinned = !SwingWaypoint.Active && !SwingSaveGame.InStory;
            if (_pinned) SwingWaypoint.Set(spot.Value.x, spot.Value.z, _name.ToLowerInvariant());

            float dist = Flat(_motor.transform.position - _site);
            // Distance is rounded to tens: 1234 gives 123.4, which rounds to 123, shown as 1230 M.
            SwingCompass.Say("⚠  " + _name + " IN PROGRESS  ·  " + (Mathf.RoundToInt(dist / 10f) * 10).ToString() + " M", CDanger, 5f);
            SwingSfx.Ui("crime_alert");
            Debug.Log(string.Format("[SWING] crime · {0} with {1} crooks, {2:0} m off", _name, _crew.Count, dist));
            return true;
        }

        /// <summary>
        /// The morality reward depends on _heThere, but the goal count and XP are always given. The
        /// scene is not struck here, so the victims linger to thank and walk off.
        /// </summary>
        void Stopped()
        {
            SwingCompass.Say("CRIME STOPPED  ·  " + _name, CGood, 4f);
            SwingSfx.Ui("finish");
            if (_heThere) SwingMorality.Help(1f, "crime stopped");
            SwingGoals.Count("crime", 1);
            SwingGoals.Xp(100);
            Debug.Log("[SWING] crime · " + _name + " stopped");
            SwingResponders.Dispatch(_site, false, true);   // the police come for the crooks
            SceneStopped();
            End();
            _next = Random.Range(35f, 70f);
        }

        /// <summary>
        /// Unlike a stop, the scene is struck at once and the next gap is shorter, 25 to 50
        /// seconds.
        /// </summary>
        void GotAway()
        {
            foreach (SwingOpponent o in _crew)
                if (o != null && !o.Dead) _dir.Vanish(o);
            SwingCompass.Say("THEY GOT AWAY  ·  " + _name, CDim, 3.5f);
            Debug.Log("[SWING] crime · " + _name + ": they got away");
            End();
            SceneStrike();
            _next = Random.Range(25f, 50f);
        }

        /// <summary>
        /// Clears the waypoint only when its label still matches, so a waypoint the player set
        /// since then is kept.
        /// </summary>
        void End()
        {
            if (_pinned && SwingWaypoint.Active && SwingWaypoint.Label == _name.ToLowerInvariant()) SwingWaypoint.Clear();
            _pinned = false;
            foreach (SwingOpponent o in _crew)
                if (o != null && !o.Dead) o.crimeMan = false;
            _crew.Clear();
            _on = false;
        }

        /// <summary>
        /// Horizontal distance; height is ignored.
        /// </summary>
        static float Flat(Vector3 d)
        {
            return new Vector2(d.x, d.z).magnitude;
        }

        /// <summary>
        /// Starts from the default skin, applies entry i's preset and skin, and empties the
        /// clothing colour and parts.
        /// </summary>
        static SwingCharacterSkinData Look(int i)
        {
            SwingCharacterSkinData d = SwingCharacterSkin.Default();
            d.outfitPreset = Looks[i].outfit;
            d.skinColor = Looks[i].skin;
            d.clothingColor = "";
            d.parts.Clear();
            return d;
        }
        /// <summary>
        /// Warms one look per frame whose count is a multiple of 90, so all four take about 270 to
        /// 360 frames. It only runs while no scene is pending and the motor exists.
        /// </summary>
        void WarmLooks()
        {
            if (_warmed >= Looks.Length || Time.frameCount % 90 != 0) return;
            SwingCharacterSkin.Warm(Look(_warmed));
            _warmed++;
        }
        /// <summary>
        /// Random.Range with ints excludes the maximum, so other kinds get 3 or 4 crooks.
        /// </summary>
        static int CrewFor(string kind) { return kind == "MUGGING" ? 2 : kind == "GANG FIGHT" ? 4 : Random.Range(3, 5); }

        /// <summary>
        /// Any earlier scene is struck first, then the flags reset. A gang fight has no victims and
        /// goes its own way.
        /// </summary>
        void StageScene(Vector3 site)
        {
            SceneStrike();
            _pleaded = false;
            _thanked = false;
            _holding = false;
            if (_name == "GANG FIGHT")
            {
                StageFight(site);
                return;
            }
            if (!Painted)
            {
                LetGo();
                return;
            }

            Vector3 at = site / U;
            _sceneRoot = new GameObject("~Crime: " + _name).transform;
            // A carjacking with no kerb spot near the site, or no spawned car, is staged as a
            // HOLD-UP instead.
            if (_name == "CARJACKING" && !PullOver(at)) _name = "HOLD-UP";

            // A hold-up has two victims, 0.65 either side along the kerb; the other kinds have
            // one.
            int victims = _name == "HOLD-UP" ? 2 : 1;
            Vector3 outward, run;
            Kerbward(site, out outward, out run);
            int look = Random.Range(0, Looks.Length);
            for (int j = 0; j < victims; j++)
            {
                Vector3 p = at + run * (victims > 1 ? (j == 0 ? -0.65f : 0.65f) : 0f);
                // Street height is sampled in director space, then scaled back.
                p.y = SwingCityBoxes.StreetSurfaceHeightAt(p.x * U, p.z * U) / U;
                SwingActor a = SwingActor.Create("Crime's " + j.ToString(), Look((look + j) % Looks.Length), p,
                    Mathf.Atan2(outward.x, outward.z) * Mathf.Rad2Deg, null);
                a.transform.SetParent(_sceneRoot, true);
                a.slowestSteps = 0.4f;
                a.Rig.postureLift = SwingSideJobs.Upright;
                a.HandsUp(true, 0.45f);
                // Hurting a victim costs 0.3 morality, and killing one costs 1.
                a.onDown = x =>
                {
                    SwingMorality.Harm(SwingMorality.Who.Defenceless, x.DownDead ? 1f : 0.3f,
                        x.DownDead ? "innocent killed" : "innocent hurt", x.Body);
                };
                a.notHisRound = (w, dir, hole) => { };
                _people.Add(a);
            }

            // In a carjacking, crew 0 is already at the car door from PullOver, so only the rest
            // form the ring.
            int first = (_name == "CARJACKING" && _car != null) ? 1 : 0;
            int ring = _crew.Count - first;
            // Ring angles span ±spread about the outward direction. With three crooks and spread
            // 72 they are -72, 0 and 72.
            float spread = first > 0 ? 88f : 72f;
            float gap = first > 0 && ring > 2 ? 18f : 0f;
            for (int m = 0; m < ring; m++)
            {
                float ang = ring == 1 ? spread : Mathf.Lerp(-spread, spread, m / (ring - 1f));
                // With a car, an angle within 18 of straight out is pushed aside. With three
                // crooks and spread 88, the middle one (m=1) goes to 88-14=74.
                if (gap > 0f && Mathf.Abs(ang) < gap) ang = m % 2 == 0 ? -spread + 14f : spread - 14f;
                Vector3 o = site + (outward * Mathf.Cos(ang * Mathf.Deg2Rad) + run * Mathf.Sin(ang * Mathf.Deg2Rad)) * Random.Range(30f, 33f);
                SwingOpponentAI.FreeStandingSpot(ref o);
                MoveTo(_crew[first + m], o / U);
            }
            // Every crook, including the one at the car, is held, pinned, marked unnoticed and
            // aimed 9 above the site centre.
            foreach (SwingOpponent o in _crew)
            {
                o.armyHold = true;
                o.armyPin = true;
                o.noticed = false;
                o.hunts = at * U + Vector3.up * 9f;
            }
            _holding = true;
        }

        /// <summary>
        /// Offsets the site from the nearest multiple of the cell size on each axis, relative to
        /// the sidewalk widths. The axis with the larger share gives outward, taking its sign, and
        /// run is the other horizontal axis.
        /// </summary>
        static void Kerbward(Vector3 site, out Vector3 outward, out Vector3 run)
        {
            float dx = site.x - Mathf.Round(site.x / SwingCityBoxes.CellX) * SwingCityBoxes.CellX;
            float dz = site.z - Mathf.Round(site.z / SwingCityBoxes.CellZ) * SwingCityBoxes.CellZ;
            bool alongX = Mathf.Abs(dx) / SwingCityBoxes.SidewalkX > Mathf.Abs(dz) / SwingCityBoxes.SidewalkZ;
            outward = alongX ? new Vector3(Mathf.Sign(dx), 0f, 0f) : new Vector3(0f, 0f, Mathf.Sign(dz));
            run = alongX ? Vector3.forward : Vector3.right;
        }

        /// <summary>
        /// Horizontal unit direction, falling back to forward when the input is nearly zero.
        /// </summary>
        static Vector3 Flatten(Vector3 d)
        {
            d.y = 0f;
            return d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
        }

        /// <summary>
        /// Needs traffic and a kerb spot within 12 of the site. It clears the spot, spawns a parked
        /// shell, and sets its traffic fields in scaled coordinates.
        /// </summary>
        bool PullOver(Vector3 at)
        {
            SwingTraffic traffic = SwingTraffic.Instance;
            Vector3 spot;
            float yaw;
            if (traffic == null || !SwingDepot.KerbSpot(at, out spot, out yaw, out _, out _) || Flat(spot - at) > 12f) return false;

            Quaternion rot = Quaternion.Euler(0f, yaw, 0f);
            SwingSpotClear.Clear(spot, yaw, 3.2f, 1.4f, "the car of a carjacking", 0.6f);
            SwingTraffic.Car car = traffic.SpawnParkedShell();
            if (car == null || car.root == null) return false;

            car.root.SetPositionAndRotation(spot, rot);
            // The car counts as along Z when its forward lies within about 45 degrees of world Z.
            bool alongZ = Mathf.Abs(Vector3.Dot(rot * Vector3.forward, Vector3.forward)) > 0.7f;
            Vector3 fwd = rot * Vector3.forward;
            car.parked = true;
            car.alongZ = alongZ;
            car.dir = alongZ ? Mathf.Sign(fwd.z) : Mathf.Sign(fwd.x);
            car.pos = (alongZ ? spot.z : spot.x) * U;
            car.lane = (alongZ ? spot.x : spot.z) * U;
            car.speed = 0f;
            car.vel = 0f;
            car.root.gameObject.SetActive(true);
            _car = car;

            if (_crew.Count > 0)
            {
                // The door side is the car's left unless the site lies on its right.
                Vector3 door = spot + rot * Vector3.left * 1.9f;
                if (Vector3.Dot(rot * Vector3.left, at - spot) < 0f) door = spot + rot * Vector3.right * 1.9f;
                MoveTo(_crew[0], door);
            }
            return true;
        }

        /// <summary>
        /// Takes a motor-space position, scales it, snaps it to street height, sets the anchor and
        /// sx/sz, then writes an idle standing pose.
        /// </summary>
        internal static void MoveTo(SwingOpponent o, Vector3 metres)
        {
            Vector3 p = metres * U;
            p.y = SwingCityBoxes.StreetSurfaceHeightAt(p.x, p.z);
            o.anchor = p;
            o.sx = p.x;
            o.sz = p.z;
            SwingOpponentPose.PrepareStanding(o, "idle");
            SwingOpponentPose.Write(o, 1f);
        }

        /// <summary>
        /// Splits the crew into halves 6 either side along the kerb, each pair offset 1.2 across.
        /// Each crook hunts the one half the list away; with four crooks, 0 and 2 face each other,
        /// as do 1 and 3.
        /// </summary>
        void StageFight(Vector3 site)
        {
            if (_crew.Count < 2) return;
            Vector3 at = site / U;
            Vector3 outward, run;
            Kerbward(site, out outward, out run);
            // With three crooks, half is 1, so crook 0 stands alone, and the hunts run 0 to 1, 1
            // to 2 and 2 to 0.
            int half = _crew.Count / 2;
            for (int e = 0; e < _crew.Count; e++)
            {
                bool left = e < half;
                int k = left ? e : e - half;
                Vector3 p = (at + run * (left ? -6f : 6f) + Vector3.Cross(Vector3.up, run) * (k == 0 ? -1f : 1f) * 1.2f) * U;
                p.y = SwingCityBoxes.StreetSurfaceHeightAt(p.x, p.z);
                SwingOpponentAI.FreeStandingSpot(ref p);
                MoveTo(_crew[e], p / U);
            }
            for (int i = 0; i < _crew.Count; i++)
            {
                SwingOpponent foe = _crew[(i + half) % _crew.Count];
                _crew[i].hunts = foe.anchor + Vector3.up * 9f;
                _crew[i].armyHold = false;
                _crew[i].armyPin = true;
            }
            _holding = true;
        }

        void SceneTick()
        {
            // From here the crooks are marked within MarkedAt. The hold breaks when the player
            // nears or any crook is missing, dead, removed or out of "stand". Pleas repeat within
            // earshot.
            float dist = Flat(_motor.transform.position - _site);
            if (dist < MarkedAt)
            {
                foreach (SwingOpponent o in _crew)
                {
                    if (o == null || o.corpseRemoved || o.Dead) continue;
                    if (SwingCombatWeb.HeldCountFor(o) <= 0 || o.state == "stand")
                        SwingMarker.Post(o.N[1].pos / U + Vector3.up * 1f, "CREW", SwingMarker.Kind.Danger, null, false);
                }
            }
            if (_holding)
            {
                bool broken = false;
                foreach (SwingOpponent o in _crew)
                    if (o == null || o.Dead || o.corpseRemoved || o.state != "stand") broken = true;
                if (dist < LetGoAt || broken) LetGo();
            }
            if (_people.Count > 0 && !_people[0].Down && dist < HeardAt)
            {
                if (!_pleaded || Time.time > _pleaAt)
                {
                    _pleaded = true;
                    _pleaAt = Time.time + 14f;
                    Say(_name == "MUGGING" ? "crime_mug_please" : _name == "CARJACKING" ? "crime_car_please" : "crime_holdup_please",
                        _name == "CARJACKING" ? "THE DRIVER" : "THE MAN",
                        _name == "MUGGING" ? "Take it! Just take it, please, it's all I have!"
                        : _name == "CARJACKING" ? "It's yours! The keys are in it, take the car, just take it!"
                        : "Okay! Okay, don't shoot, I'm not doing anything!");
                }
            }
        }

        /// <summary>
        /// Frees every crook: hold, pin and hunt target are all cleared.
        /// </summary>
        void LetGo()
        {
            _holding = false;
            foreach (SwingOpponent o in _crew)
            {
                if (o == null) continue;
                o.armyHold = false;
                o.armyPin = false;
                o.hunts = null;
            }
        }

        /// <summary>
        /// A missing clip or an empty victim list means neither sound nor subtitle. The source is
        /// made once, under this object, and moved to the first victim's head on each line.
        /// </summary>
        void Say(string clip, string who, string line)
        {
            AudioClip c = Resources.Load<AudioClip>("VO/" + clip);
            if (c == null || _people.Count == 0) return;
            if (_voice == null)
            {
                _voice = new GameObject("Crime's voice").AddComponent<AudioSource>();
                _voice.transform.SetParent(transform, false);
                _voice.priority = 0;
                _voice.playOnAwake = false;
                _voice.dopplerLevel = 0f;
                _voice.spatialBlend = 0.8f;
                _voice.spread = 110f;
                _voice.rolloffMode = AudioRolloffMode.Linear;
                _voice.minDistance = 10f;
                _voice.maxDistance = 75f;
                SwingCabinMuffle.Exempt(_voice);
            }
            _voice.transform.position = _people[0].Head;
            _voice.PlayOneShot(c, 1.4f);
            SwingSubtitle.Say(who, line, c.length, false);
        }

        /// <summary>
        /// Victims still up lower their hands. Thanks play only within HeardAt, the walk-off starts
        /// in 3 seconds, and the strike comes after GoneAfter.
        /// </summary>
        void SceneStopped()
        {
            foreach (SwingActor a in _people)
                if (a != null && !a.Down) a.HandsUp(false, 0.45f);
            if (Flat(_motor.transform.position - _site) < HeardAt && _people.Count > 0 && !_people[0].Down)
            {
                Say(_name == "MUGGING" ? "crime_mug_thanks" : _name == "CARJACKING" ? "crime_car_thanks" : "crime_holdup_thanks",
                    _name == "CARJACKING" ? "THE DRIVER" : "THE MAN",
                    _name == "MUGGING" ? "Oh, thank God. Thank you. Thank you."
                    : _name == "CARJACKING" ? "That's my car. Thank you. That's my whole car."
                    : "Whoa. Okay. Thanks, man. Thank you.");
            }
            _walkAt = Time.time + 3f;
            _sceneGoesAt = Time.time + GoneAfter;
        }

        /// <summary>
        /// With no scene pending, this only warms looks.
        /// </summary>
        void SceneAfter()
        {
            if (_sceneGoesAt < 0f)
            {
                WarmLooks();
                return;
            }
            if (_walkAt > 0f && Time.time >= _walkAt)
            {
                _walkAt = -1f;
                foreach (SwingActor a in _people)
                {
                    if (a == null || a.Down) continue;
                    // Each standing victim walks 40 away from the player, at street height.
                    Vector3 to = a.Feet + Flatten(a.Feet - _motor.transform.position) * 40f;
                    to.y = SwingCityBoxes.StreetSurfaceHeightAt(to.x * U, to.z * U) / U;
                    a.Walk(new[] { to }, 1.25f, null);
                }
            }
            if (Time.time >= _sceneGoesAt)
            {
                // Struck once the player is beyond HeardAt, or regardless 40 seconds after the due
                // time.
                if (_motor == null || Flat(_motor.transform.position - _site) > HeardAt || Time.time >= _sceneGoesAt + 40f)
                    SceneStrike();
            }
        }

        /// <summary>
        /// Victims go with the root. The car is despawned only while still parked and not loose;
        /// otherwise it is just forgotten.
        /// </summary>
        void SceneStrike()
        {
            _sceneGoesAt = -1f;
            _walkAt = -1f;
            _holding = false;
            _people.Clear();
            if (_sceneRoot != null) Destroy(_sceneRoot.gameObject);
            _sceneRoot = null;
            if (_car != null)
            {
                SwingTraffic traffic = SwingTraffic.Instance;
                if (traffic != null && _car.parked && !_car.loose) traffic.DespawnCar(_car);
                _car = null;
            }
        }
    }
}
