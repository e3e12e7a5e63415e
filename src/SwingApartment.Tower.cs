using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public static partial class SwingApartment
    {
        // ---- units and sizes ------------------------------------------------------------------

        /// <summary>Source units in one metre.</summary>
        const float U = 6.76f;
        /// <summary>Source units in one foot of the plan.</summary>
        public const float Ft = 1.2105f;
        /// <summary>The plan's yaw, degrees: the tower stands a quarter turn round.</summary>
        const float PlanYaw = 90f;
        /// <summary>A door's height, ft, when the plan gives none.</summary>
        const float DoorHFt = 7f;
        /// <summary>A storey's wall height, ft.</summary>
        const float WallHFt = 12f;
        /// <summary>A storey's wall height, source units.</summary>
        const float WallH = WallHFt * Ft;
        /// <summary>A floor's thickness, as a share of a storey.</summary>
        const float FloorTFt = 0.1f;
        /// <summary>A slab's thickness, source units.</summary>
        const float SlabT = 0.4f * Ft;
        /// <summary>A wall's thickness, source units.</summary>
        const float WallT = 0.5f * Ft;
        /// <summary>A window sill's height, source units.</summary>
        const float WinSill = 3f * Ft;
        /// <summary>How far a lift car's floor sits over its stop, source units.</summary>
        const float CarLip = 0.36315f - SlabT * 0.5f;
        /// <summary>The longest side, ft, of a piece small enough to pick up; also how many plan
        /// cells apart two doors may stand and still pair.</summary>
        const float PlanApron = 2.5f;
        /// <summary>Roughness of the lift's indicator plates.</summary>
        const float PlanShellShare = 0.35f;

        // ---- what the build left ----------------------------------------------------------------

        /// <summary>True once the tower is built and his spawn is known.</summary>
        public static bool Ready { get; private set; }
        /// <summary>His spawn in the tower, in source units; zero until the tower is built.</summary>
        public static Vector3 SpawnSource { get; private set; }
        /// <summary>True when the closet spot in his flat is known.</summary>
        public static bool HasClosetSpot { get; private set; }
        /// <summary>The closet spot in his flat, in world space.</summary>
        public static Vector3 ClosetSpotWorld { get; private set; }
        /// <summary>The direction from the closet into the room, in world space.</summary>
        public static Vector3 ClosetRoomwardWorld { get; private set; }

        /// <summary>The built tower's box in source units; the build sets it.</summary>
        static Bounds _towerSource;
        static bool _towerBuilt;
        /// <summary>The apron's top and the tower root's position in source units: the build's entry
        /// sets them before it calls BuildFromPlan, and the box builder reads them.</summary>
        static float _apronTop;
        static Vector3 _rootSrc;

        static bool _flatsWanted;
        static Func<bool> _flatSteps;
        static readonly List<RoomFlat> _roomFlats = new List<RoomFlat>();
        static readonly List<Vector4> _flatOpenings = new List<Vector4>();
        static readonly Queue<RoomFlat> _flatQueue = new Queue<RoomFlat>();
        static RoomFlat _flatBuilding;
        static RoomFlat _flatBuildingFor;
        static SwingRoomFlats _flatRunner;
        static HashSet<int> _hisFlatRooms;
        static float _hisBaseY;
        static List<object> _storeyWalls;

        static Transform _boxParent;
        static RoomFlat _boxFlat;
        static List<(Transform t, float hx, float hz, float topY, float baseY, float cx, float cz)> _furnNow;
        static List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> _shellPanes;
        static List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> _allPanes;
        static List<(int fi, Renderer r, float cx, float cz, float cy)> _fixtureRecs;
        static List<(int fi, float cx, float cz, float baseY, bool x)> _windowRecs;
        static List<(float cx, float cz, float hx, float hz, float riserY)> _stairSurfaces;
        static List<Vector4> _homeObstacles;
        static List<Vector4> _homeWalls;
        static List<Vector2> _homeFurn;
        static Vector3 _homeSpawnLocal;
        static Vector3 _lobbySpawnLocal;
        static float _lobbyAxisX;
        /// <summary>The closet spot in plan feet; NaN when the plan has none.</summary>
        static Vector2 _closetSpotFt = new Vector2(float.NaN, float.NaN);
        static float _shellHalfX, _shellHalfZ;
        static Color _fixtureCol;
        static int _solidN, _decoN, _fixtures, _windows, _glassPanes, _seats, _screens, _props, _switches,
            _breakables, _lobbyCleared, _shelled, _soffitTrimmed;
        static Dictionary<Dictionary<string, object>, Transform> _shutLeaves;
        static Material _shellGlass;

        // the light switches' grid and wiring
        static float _gridX0, _gridX1, _gridZ0, _gridZ1, _gridCell;
        static int _gridW, _gridH;
        static Material _switchMat, _rockerMat, _switchEdge;
        static float _planWallT;
        static List<object> _planDoors;
        static float _wireBaseY;
        static Action<float, RoomFlat> _wireStorey;

        /// <summary>One flat of his storey that builds in step: what stands in it.</summary>
        sealed class RoomFlat
        {
            public readonly List<Vector4> obstacles = new List<Vector4>();
            public readonly List<Vector4> walls = new List<Vector4>();
            public readonly List<Vector2> furn = new List<Vector2>();
        }

        /// <summary>What the lobby builder's pieces share.</summary>
        struct LobbyKit
        {
            public float apronTop;
            public Vector3 rootSrc;
            public SwingApartmentLights lights;
            public float H;
            public Transform lob;
            public Material darkStone, rug, bronze, leather, leatherLt, pot, leaf, glassTop, shade, cove;
            public Color fixtureCol;
        }

        /// <summary>The clearance a spawn spot needs.</summary>
        struct SpawnClearance
        {
            public float clear;
        }

        /// <summary>The lift car a button goes in.</summary>
        struct ButtonCar
        {
            public Transform car;
            public SwingApartmentLift lift;
            public bool doorZ;
        }

        /// <summary>The button panel's place and sizes.</summary>
        struct ButtonPlate
        {
            public float px, pz, plateW, plateH, btnR;
            public Material plateMat;
            public float reach;
        }

        /// <summary>A flat door's material.</summary>
        struct FlatDoorLook
        {
            public Material doorMat;
        }

        // ---- the plan's values ------------------------------------------------------------------

        /// <summary>A number from the plan; def when the key or the map is missing.</summary>
        static float F(Dictionary<string, object> d, string key, float def = 0f)
        {
            if (d == null || key == null || !d.TryGetValue(key, out var v)) return def;
            return F(v, def);
        }

        /// <summary>A plan value as a number; def when it is none.</summary>
        static float F(object v, float def = 0f)
        {
            switch (v)
            {
                case float f: return f;
                case double db: return (float)db;
                case int i: return i;
                case long l: return l;
                case bool b: return b ? 1f : 0f;
                case string s when float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var p): return p;
                default: return def;
            }
        }

        /// <summary>A list from the plan, or null.</summary>
        static List<object> L(Dictionary<string, object> d, string key)
        {
            if (d == null || !d.TryGetValue(key, out var v)) return null;
            return v as List<object>;
        }

        /// <summary>A map from the plan, or null.</summary>
        static Dictionary<string, object> D(Dictionary<string, object> d, string key)
        {
            if (d == null || !d.TryGetValue(key, out var v)) return null;
            return v as Dictionary<string, object>;
        }

        /// <summary>A string from the plan, or null.</summary>
        static string S(Dictionary<string, object> d, string key)
        {
            if (d == null || !d.TryGetValue(key, out var v) || v == null) return null;
            return v as string ?? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Turns a plan point into the root's space, by the plan's yaw.</summary>
        static void YawXZ(ref float x, ref float z)
        {
            float a = PlanYaw * Mathf.Deg2Rad, c = Mathf.Cos(a), s = Mathf.Sin(a);
            float nx = x * c + z * s, nz = -x * s + z * c;
            x = nx; z = nz;
        }

        /// <summary>The button label of a storey: G for the ground, else its number.</summary>
        static string StopLabel(int floor, int top)
        {
            return floor <= 0 ? "G" : floor.ToString();
        }

        // ---- materials --------------------------------------------------------------------------

        static readonly Dictionary<string, Material> _planMats = new Dictionary<string, Material>();
        static Material _metal, _plaster, _textMat;

        /// <summary>A plan material: a 0xRRGGBB colour, roughness, metalness, opacity and whether
        /// it glows. One material is made for each set of values.</summary>
        static Material PlanMat(int rgb, float rough, float metal, float opacity, bool emissive)
        {
            string key = rgb + "/" + rough + "/" + metal + "/" + opacity + "/" + emissive;
            if (_planMats.TryGetValue(key, out var m) && m != null) return m;
            var c = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, Mathf.Clamp01(opacity));
            m = new Material(Shader.Find("Standard")) { name = "Plan " + rgb.ToString("x6"), color = c };
            m.SetFloat("_Glossiness", 1f - Mathf.Clamp01(rough));
            m.SetFloat("_Metallic", Mathf.Clamp01(metal));
            if (emissive)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", c);
            }
            _planMats[key] = m;
            return m;
        }

        /// <summary>A material that glows a 0xRRGGBB colour at a strength.</summary>
        static Material Glow(int rgb, float k)
        {
            var m = PlanMat(rgb, 0.5f, 0f, 1f, false);
            string key = "glow/" + rgb + "/" + k;
            if (_planMats.TryGetValue(key, out var g) && g != null) return g;
            g = new Material(m) { name = "Glow " + rgb.ToString("x6") };
            g.EnableKeyword("_EMISSION");
            g.SetColor("_EmissionColor", m.color * k);
            _planMats[key] = g;
            return g;
        }

        static Material Metal => _metal ?? (_metal = PlanMat(0xb8b8b8, 0.3f, 0.9f, 1f, false));
        static Material Plaster => _plaster ?? (_plaster = PlanMat(0xf2efe8, 0.9f, 0f, 1f, false));

        /// <summary>The material labels are drawn with, made once for the labels' font.</summary>
        static Material TextMat(Font font)
        {
            if (_textMat == null && font != null) _textMat = new Material(Shader.Find("GUI/Text Shader")) { name = "PlanText" };
            return _textMat;
        }

        // ---- pieces -------------------------------------------------------------------------------

        static Transform Box(Transform parent, string name, Mesh mesh, Material mat, float w, float h, float d, float x, float y, float z)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(parent, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            go.transform.localPosition = new Vector3(x, y, z) / U;
            go.transform.localScale = new Vector3(w, h, d) / U;
            return go.transform;
        }

        /// <summary>A box he can't walk through, centred at x, y, z; sizes and place in source units.</summary>
        static Transform Solid(Transform parent, string name, Material mat, float w, float h, float d, float x, float y, float z)
        {
            var t = Box(parent, name, SwingPrimitives.Cube, mat, w, h, d, x, y, z);
            t.gameObject.AddComponent<BoxCollider>().size = Vector3.one;
            return t;
        }

        /// <summary>A box to look at only, centred at x, y, z; sizes and place in source units.</summary>
        static Transform Deco(Transform parent, string name, Material mat, float w, float h, float d, float x, float y, float z)
        {
            return Box(parent, name, SwingPrimitives.Cube, mat, w, h, d, x, y, z);
        }

        /// <summary>A cylinder to look at only, of a radius and a length, upright or lying along x.</summary>
        static Transform DecoCylinder(Transform parent, string name, Material mat, float r, float len, float x, float y, float z, bool alongX)
        {
            // The cylinder mesh is two units tall, so the length is halved for its scale.
            var t = Box(parent, name, SwingPrimitives.Cylinder, mat, r * 2f, len * 0.5f, r * 2f, x, y, z);
            if (alongX) t.localRotation = Quaternion.Euler(0f, 0f, 90f);
            return t;
        }

        /// <summary>A line of text at a place in source units, turned by yawDeg; null when no text
        /// can be made.</summary>
        static TextMesh LabelMesh(Transform parent, string text, float x, float y, float z, float yawDeg, Color col)
        {
            try
            {
                var go = new GameObject("Label", typeof(MeshRenderer), typeof(TextMesh));
                go.transform.SetParent(parent, false);
                go.transform.localPosition = new Vector3(x, y, z) / U;
                go.transform.localRotation = Quaternion.Euler(0, yawDeg, 0);
                var tm = go.GetComponent<TextMesh>();
                var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                tm.font = font;
                tm.text = text;
                tm.fontSize = 48;
                tm.characterSize = 0.1f * 0.29052f;
                tm.anchor = TextAnchor.MiddleCenter;
                tm.color = col;
                if (font != null) go.GetComponent<MeshRenderer>().sharedMaterial = TextMat(font);
                return tm;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>A small dark label, as on a lift's button plate.</summary>
        static void LabelSmall(Transform parent, string text, float x, float y, float z, float yawDeg)
        {
            var tm = LabelMesh(parent, text, x, y, z, yawDeg, new Color(0.12f, 0.12f, 0.12f));
            if (tm != null) tm.characterSize *= 0.5f;
        }

        /// <summary>A lobby piece to look at, in feet above the apron; y is its bottom.</summary>
        static Transform LobbyDeco(string name, Material mat, float w, float h, float d, float x, float y, float z, ref LobbyKit kit)
        {
            return Deco(kit.lob, name, mat, w * Ft, h * Ft, d * Ft, x * Ft, kit.apronTop + (y + h * 0.5f) * Ft, z * Ft);
        }

        /// <summary>A lobby piece he can't walk through, in feet above the apron; y is its bottom.</summary>
        static Transform LobbySolid(string name, Material mat, float w, float h, float d, float x, float y, float z, ref LobbyKit kit)
        {
            return Solid(kit.lob, name, mat, w * Ft, h * Ft, d * Ft, x * Ft, kit.apronTop + (y + h * 0.5f) * Ft, z * Ft);
        }

        /// <summary>A lobby cylinder of a diameter and height, in feet above the apron; y is its bottom.</summary>
        static Transform LobbyCylinder(string name, Material mat, float diameter, float h, float x, float y, float z, bool alongX, ref LobbyKit kit)
        {
            return DecoCylinder(kit.lob, name, mat, diameter * 0.5f * Ft, h * Ft, x * Ft, kit.apronTop + (y + h * 0.5f) * Ft, z * Ft, alongX);
        }

        // ---- the tower ------------------------------------------------------------------------------

        /// <summary>Asks for his storey to be split into room flats at the next build.</summary>
        public static void WantRoomFlats()
        {
            _flatsWanted = true;
        }

        /// <summary>Whether a source-unit point is inside the tower; never before it is built.</summary>
        public static bool IsInsideTower(float x, float y, float z)
        {
            return _towerBuilt && _towerSource.Contains(new Vector3(x, y, z));
        }

        /// <summary>Whether a height, source units, is on a storey the lifts stop at.</summary>
        static bool IsWalkedStorey(float y)
        {
            var b = Builder;
            if (b.story <= 0f) return false;
            int floor = Mathf.FloorToInt((y - b.apronTop) / b.story + FloorTFt);
            return b.stops.Contains(floor);
        }

        /// <summary>One plan box: built, sorted and counted.</summary>
        static void BuildPlanBox(object o) => Builder.BuildPlanBox(o);

        /// <summary>Turns the furniture the box pass placed into seats.</summary>
        static void PlaceFurniture(List<(Transform t, float hx, float hz, float topY, float baseY, float cx, float cz)> furn) => Builder.PlaceFurniture(furn);

        /// <summary>Whether a spot on his storey is clear of every obstacle by clear.</summary>
        static bool IsSpawnClear(float x, float z, float clear)
        {
            var a = new SpawnClearance { clear = clear };
            return Builder.IsSpawnClear(x, z, ref a);
        }

        /// <summary>One floor button in a lift car, with its plate and label.</summary>
        static void CarButton(int stop, float along, float by, Transform car, SwingApartmentLift lift, bool doorZ,
            float px, float pz, float plateW, float plateH, float btnR, Material plateMat, float reach)
        {
            var a = new ButtonCar { car = car, lift = lift, doorZ = doorZ };
            var b = new ButtonPlate { px = px, pz = pz, plateW = plateW, plateH = plateH, btnR = btnR, plateMat = plateMat, reach = reach };
            Builder.CarButton(stop, along, by, ref a, ref b);
        }

        static PlanBoxBuilder _builder;

        /// <summary>The builder for the tower being built now: made again for each fresh build.</summary>
        static PlanBoxBuilder Builder
        {
            get
            {
                if (_builder == null || _builder.geo != _boxParent) _builder = new PlanBoxBuilder(_boxParent, _rootSrc, _apronTop);
                return _builder;
            }
        }

        /// <summary>The plan box builder. The plan's values are read once, as the build reads them;
        /// everything the build keeps is the class's own state.</summary>
        private sealed partial class PlanBoxBuilder
        {
            internal readonly Transform geo;
            internal readonly Transform root;
            internal readonly Vector3 rootSrc;
            internal readonly float apronTop;
            internal readonly float story;
            internal readonly int floorCount;
            internal readonly List<int> stops = new List<int>();
            internal readonly Dictionary<string, object> home;
            internal readonly float homeBase;
            internal readonly float roofBaseY;
            internal readonly SwingApartmentLights lights;

            internal PlanBoxBuilder(Transform geo, Vector3 rootSrc, float apronTop)
            {
                this.geo = geo;
                root = geo != null ? geo.parent : null;
                lights = root != null ? root.GetComponent<SwingApartmentLights>() : null;
                this.rootSrc = rootSrc;
                this.apronTop = apronTop;
                var plan = Plan;
                story = F(plan, "storyFt", 10.3f) * Ft;
                floorCount = Mathf.Max(1, (int)F(plan, "floors", 1f));
                var stopList = L(plan, "stops");
                if (stopList != null) foreach (var s in stopList) stops.Add((int)F(s));
                if (stops.Count == 0) stops.Add(0);
                int homeFloor = (int)F(plan, "homeFloor", -1f);
                if (homeFloor >= 0 && !stops.Contains(homeFloor)) stops.Add(homeFloor);
                stops.Sort();
                home = D(plan, "home");
                homeBase = home != null ? F(home, "y", 0f) * Ft + apronTop : float.NaN;
                roofBaseY = apronTop + F(plan, "roofFloor", floorCount - 2) * story;
            }

            internal RoomFlat boxFlat => _boxFlat;
            internal Transform boxParent => _boxParent;
            internal List<(Transform t, float hx, float hz, float topY, float baseY, float cx, float cz)> furnNow => _furnNow;
            internal List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> shellPanes => _shellPanes;
            internal List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> allPanes => _allPanes;
            internal List<(int fi, Renderer r, float cx, float cz, float cy)> fixtureRecs => _fixtureRecs;
            internal List<(int fi, float cx, float cz, float baseY, bool x)> windowRecs => _windowRecs;
            internal List<(float cx, float cz, float hx, float hz, float riserY)> stairSurfaces => _stairSurfaces;
            internal List<Vector4> homeObstacles => _homeObstacles;
            internal List<Vector4> homeWalls => _homeWalls;
            internal List<Vector2> homeFurn => _homeFurn;
            internal float lobbyAxisX => _lobbyAxisX;
            internal float shellHalfX => _shellHalfX;
            internal float shellHalfZ => _shellHalfZ;
            internal Color fixtureCol => _fixtureCol;
            internal int solidN { get => _solidN; set => _solidN = value; }
            internal int decoN { get => _decoN; set => _decoN = value; }
            internal int fixtures { get => _fixtures; set => _fixtures = value; }
            internal int windows { get => _windows; set => _windows = value; }
            internal int glassPanes { get => _glassPanes; set => _glassPanes = value; }
            internal int seats { get => _seats; set => _seats = value; }
            internal int screens { get => _screens; set => _screens = value; }
            internal int props { get => _props; set => _props = value; }
            internal int breakables { get => _breakables; set => _breakables = value; }
            internal int lobbyCleared { get => _lobbyCleared; set => _lobbyCleared = value; }
            internal int shelled { get => _shelled; set => _shelled = value; }
            internal int soffitTrimmed { get => _soffitTrimmed; set => _soffitTrimmed = value; }

            /// <summary>Passes a solid on the walked storeys to his walk map; low ones he steps over.</summary>
            internal void AddWalkSolid(float x, float y, float z, float w, float h, float d, bool low)
            {
                if (low) return;
                float wx = x, wz = z;
                YawXZ(ref wx, ref wz);
                bool turned = Mathf.Abs(Mathf.Sin(PlanYaw * Mathf.Deg2Rad)) > 0.7071f;
                SwingWalkBlockers.Box(SwingWalkBlockers.Lots, rootSrc.x + wx, rootSrc.y + y, rootSrc.z + wz, turned ? d : w, h, turned ? w : d);
            }
        }

        // ---- the rest of the build --------------------------------------------------------------------

        /// <summary>Where the plan asset ships, under Resources.</summary>
        const string PlanAsset = "Apartment/plan";
        static Dictionary<string, object> _plan;
        static bool _planRead;

        /// <summary>
        /// Builds the tower under parent with its root at rootSrc (source units) and its ground on
        /// the apron at apronTop; then his spawn, the tower's box and its roof are known. False when
        /// there is no plan.
        /// </summary>
        public static bool Build(Transform parent, Vector3 rootSrc, float apronTop)
        {
            Ready = false;
            _towerBuilt = false;
            SpawnSource = Vector3.zero;
            _rootSrc = rootSrc;
            _apronTop = apronTop;
            _lobbySpawnLocal = Vector3.zero;
            _builder = null;
            var root = new GameObject("Apartment").transform;
            root.SetParent(parent, false);
            root.localPosition = rootSrc / U;
            if (!BuildFromPlan(root, rootSrc, apronTop))
            {
                UnityEngine.Object.Destroy(root.gameObject);
                Debug.Log("[SWING] apartment · no plan at Resources/" + PlanAsset + ": no tower");
                return false;
            }
            var plan = Plan;
            var bounds = D(plan, "bounds");
            float story = F(plan, "storyFt", 10.3f) * Ft;
            int floors = Mathf.Max(1, (int)F(plan, "floors", 1f));
            float px = (F(bounds, "maxX", 0f) - F(bounds, "minX", 0f)) * Ft, pz = (F(bounds, "maxZ", 0f) - F(bounds, "minZ", 0f)) * Ft;
            float cx = (F(bounds, "maxX", 0f) + F(bounds, "minX", 0f)) * 0.5f * Ft, cz = (F(bounds, "maxZ", 0f) + F(bounds, "minZ", 0f)) * 0.5f * Ft;
            YawXZ(ref cx, ref cz);
            // A quarter turn swaps the plan's width and depth.
            bool turned = Mathf.Abs(Mathf.Sin(PlanYaw * Mathf.Deg2Rad)) > 0.7071f;
            float wx = turned ? pz : px, wz = turned ? px : pz;
            float roofTop = apronTop + floors * story;
            _towerSource = new Bounds(new Vector3(rootSrc.x + cx, rootSrc.y + (apronTop + roofTop) * 0.5f, rootSrc.z + cz),
                new Vector3(wx, roofTop - apronTop, wz));
            _towerBuilt = true;
            // The roof is a roof of the city; the storeys under it are the tower's own.
            SwingCityBoxes.Boxes.Add(new SwingCityBoxes.Box { x = rootSrc.x + cx, z = rootSrc.z + cz, w = wx, d = wz, top = rootSrc.y + roofTop, baseY = rootSrc.y + roofTop - story });
            Vector3 local = _homeSpawnLocal != Vector3.zero ? _homeSpawnLocal : _lobbySpawnLocal;
            float sx = local.x, sz = local.z;
            YawXZ(ref sx, ref sz);
            SpawnSource = new Vector3(rootSrc.x + sx, rootSrc.y + local.y, rootSrc.z + sz);
            Ready = true;
            Debug.Log($"[SWING] apartment · {floors} storeys, {roofTop / U:0} m to the roof · his spawn ({SpawnSource.x / U:0.0}, {SpawnSource.y / U:0.0}, {SpawnSource.z / U:0.0}) m");
            return true;
        }

        /// <summary>The tower's plan asset, read once; null when there is none.</summary>
        static Dictionary<string, object> Plan
        {
            get
            {
                if (_planRead) return _plan;
                _planRead = true;
                var asset = Resources.Load<TextAsset>(PlanAsset);
                if (asset == null) return null;
                int at = 0;
                _plan = PlanJson.Value(asset.text, ref at) as Dictionary<string, object>;
                return _plan;
            }
        }

        /// <summary>Reads the plan's JSON: maps, lists, numbers (as double), strings, true, false and null.</summary>
        static class PlanJson
        {
            internal static object Value(string s, ref int i)
            {
                Skip(s, ref i);
                if (i >= s.Length) throw new FormatException("plan: unexpected end");
                char c = s[i];
                if (c == '{')
                {
                    var d = new Dictionary<string, object>();
                    i++;
                    Skip(s, ref i);
                    if (s[i] == '}') { i++; return d; }
                    while (true)
                    {
                        Skip(s, ref i);
                        string key = Str(s, ref i);
                        Skip(s, ref i);
                        Expect(s, ref i, ':');
                        d[key] = Value(s, ref i);
                        Skip(s, ref i);
                        if (s[i] == ',') { i++; continue; }
                        Expect(s, ref i, '}');
                        return d;
                    }
                }
                if (c == '[')
                {
                    var l = new List<object>();
                    i++;
                    Skip(s, ref i);
                    if (s[i] == ']') { i++; return l; }
                    while (true)
                    {
                        l.Add(Value(s, ref i));
                        Skip(s, ref i);
                        if (s[i] == ',') { i++; continue; }
                        Expect(s, ref i, ']');
                        return l;
                    }
                }
                if (c == '"') return Str(s, ref i);
                if (Word(s, ref i, "true")) return true;
                if (Word(s, ref i, "false")) return false;
                if (Word(s, ref i, "null")) return null;
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                if (i == start || !double.TryParse(s.Substring(start, i - start), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out double v))
                    throw new FormatException("plan: bad value at " + start);
                return v;
            }

            static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

            static void Expect(string s, ref int i, char c)
            {
                if (i >= s.Length || s[i] != c) throw new FormatException("plan: '" + c + "' expected at " + i);
                i++;
            }

            static bool Word(string s, ref int i, string w)
            {
                if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
                i += w.Length;
                return true;
            }

            static string Str(string s, ref int i)
            {
                Expect(s, ref i, '"');
                var sb = new System.Text.StringBuilder();
                while (i < s.Length && s[i] != '"')
                {
                    char c = s[i++];
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u': sb.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                        default: sb.Append(e); break;
                    }
                }
                Expect(s, ref i, '"');
                return sb.ToString();
            }
        }

        /// <summary>A glass material that shows the city behind it, or null.</summary>
        static Material RealGlassMat(Vector3 rootSrc)
        {
            var m = PlanMat(0xa8c4cc, 0.05f, 0.1f, 0.35f, false);
            m.renderQueue = 3000;
            return m;
        }

        /// <summary>The shell's window panes as one merged mesh of quads, each facing out along its cross axis.</summary>
        static void BuildShellPaneMesh(Transform geo, List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> panes, float story)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            // The box pass fills each entry with the pane's centre x, y and z, its length and height
            // (in that order, under the tuple's names), whether it runs along x, and the side it faces.
            foreach (var p in panes)
            {
                float x = p.cx, y = p.cz, z = p.hx, len = p.hz * 0.5f, h = p.baseY * 0.5f;
                Vector3 along = p.x ? Vector3.right : Vector3.forward;
                Vector3 c = new Vector3(x, y, z);
                int b = v.Count;
                v.Add((c - along * len - Vector3.up * h) / U);
                v.Add((c + along * len - Vector3.up * h) / U);
                v.Add((c - along * len + Vector3.up * h) / U);
                v.Add((c + along * len + Vector3.up * h) / U);
                bool flip = (p.x ? p.xW > 0f : p.xW < 0f);
                if (flip) { t.Add(b); t.Add(b + 2); t.Add(b + 1); t.Add(b + 1); t.Add(b + 2); t.Add(b + 3); }
                else { t.Add(b); t.Add(b + 1); t.Add(b + 2); t.Add(b + 1); t.Add(b + 3); t.Add(b + 2); }
            }
            var mesh = new Mesh { name = "ShellPanes" };
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(v);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            var go = new GameObject("ShellPanes", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(geo, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = ShellGlass;
        }

        /// <summary>
        /// The tower's outside: on each walked storey its four walls (open where a door of that
        /// storey stands in them) and a wall round each lift shaft; the storeys between and above
        /// are solid masses with the shafts left open; the roof is the top of the last.
        /// </summary>
        static void BuildTowerDressing(Transform geo, Dictionary<string, object> plan, float apronTop, float story, int floorCount, float roofBaseY,
            List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> panes)
        {
            var b = D(plan, "bounds");
            if (b == null) return;
            float x0 = F(b, "minX", 0f) * Ft, x1 = F(b, "maxX", 0f) * Ft, z0 = F(b, "minZ", 0f) * Ft, z1 = F(b, "maxZ", 0f) * Ft;
            float t = F(plan, "wallTFt", 0.5f) * Ft;
            var shell = PlanMat(0x8a9098, 0.8f, 0.05f, 1f, false);
            var shafts = new List<Rect>();
            foreach (var o in L(plan, "lifts") ?? new List<object>())
            {
                var l = o as Dictionary<string, object>;
                float w = F(l, "w", 0f) * Ft, d = F(l, "d", 0f) * Ft;
                shafts.Add(new Rect(F(l, "x", 0f) * Ft - w * 0.5f, F(l, "z", 0f) * Ft - d * 0.5f, w, d));
            }
            var walked = Builder.stops;
            int masses = 0, walls = 0;
            int s = 0;
            while (s < floorCount)
            {
                float y0 = apronTop + s * story;
                if (walked.Contains(s))
                {
                    // The four outside walls, a storey tall, with the doors and the glass of this
                    // storey cut out of them.
                    var doors = new List<(float at, float w, float bottom, float top, bool alongX, float line)>();
                    foreach (var o in L(plan, "doors") ?? new List<object>())
                    {
                        var d = o as Dictionary<string, object>;
                        if ((int)F(d, "fi", -1f) != s) continue;
                        bool ax = F(d, "h", 0f) > 0.5f;
                        doors.Add((ax ? F(d, "x", 0f) * Ft : F(d, "z", 0f) * Ft, F(d, "w", 3.5f) * Ft, y0, y0 + F(d, "hgt", DoorHFt) * Ft,
                            ax, ax ? F(d, "z", 0f) * Ft : F(d, "x", 0f) * Ft));
                    }
                    foreach (var o in L(plan, "boxes") ?? new List<object>())
                    {
                        var g = o as Dictionary<string, object>;
                        float gy = F(g, "y", 0f) * Ft + apronTop, gh = F(g, "h", 0f) * Ft;
                        if (F(g, "o", 1f) >= 0.999f || gy < y0 || gy > y0 + story) continue;
                        bool ax = F(g, "w", 0f) >= F(g, "d", 0f);
                        doors.Add((ax ? F(g, "x", 0f) * Ft : F(g, "z", 0f) * Ft, (ax ? F(g, "w", 0f) : F(g, "d", 0f)) * Ft, gy - gh * 0.5f, gy + gh * 0.5f,
                            ax, ax ? F(g, "z", 0f) * Ft : F(g, "x", 0f) * Ft));
                    }
                    walls += ShellWall(geo, shell, true, z0 + t * 0.5f, x0, x1, y0, story, t, doors);
                    walls += ShellWall(geo, shell, true, z1 - t * 0.5f, x0, x1, y0, story, t, doors);
                    walls += ShellWall(geo, shell, false, x0 + t * 0.5f, z0, z1, y0, story, t, doors);
                    walls += ShellWall(geo, shell, false, x1 - t * 0.5f, z0, z1, y0, story, t, doors);
                    // Round each shaft: every side but the one its landing doors are in.
                    foreach (var r in shafts)
                    {
                        Solid(geo, "ShaftWall", shell, r.width, story, t, r.center.x, y0 + story * 0.5f, r.yMin);
                        Solid(geo, "ShaftWall", shell, t, story, r.height, r.xMin, y0 + story * 0.5f, r.center.y);
                        Solid(geo, "ShaftWall", shell, t, story, r.height, r.xMax, y0 + story * 0.5f, r.center.y);
                        walls += 3;
                    }
                    s++;
                    continue;
                }
                // A run of storeys nobody walks: one solid mass in pieces round the shafts.
                int e = s;
                while (e < floorCount && !walked.Contains(e)) e++;
                float y1 = apronTop + e * story;
                foreach (var r in Pieces(new Rect(x0, z0, x1 - x0, z1 - z0), shafts))
                {
                    Solid(geo, "Storeys " + s + "-" + (e - 1), shell, r.width, y1 - y0, r.height, r.center.x, (y0 + y1) * 0.5f, r.center.y);
                    masses++;
                }
                s = e;
            }
            // The last walked storey under no mass gets a roof slab of its own.
            if (walked.Contains(floorCount - 1))
                foreach (var r in Pieces(new Rect(x0, z0, x1 - x0, z1 - z0), shafts))
                    Solid(geo, "Roof", shell, r.width, SlabT, r.height, r.center.x, apronTop + floorCount * story + SlabT * 0.5f, r.center.y);
            Debug.Log($"[SWING] apartment shell: {walls} wall pieces on the walked storeys, {masses} mass pieces between them, {shafts.Count} shaft(s) open");
        }

        /// <summary>One outside wall along x (at z = line) or along z (at x = line) from a to b,
        /// a storey tall from y0, in pieces round the doors and panes that stand in it; returns the pieces.</summary>
        static int ShellWall(Transform geo, Material mat, bool alongX, float line, float a, float b, float y0, float story, float t,
            List<(float at, float w, float bottom, float top, bool alongX, float line)> doors)
        {
            var cuts = new List<(float from, float to, float bottom, float top)>();
            foreach (var d in doors)
                if (d.alongX == alongX && Mathf.Abs(d.line - line) < Ft * 1.5f) cuts.Add((d.at - d.w * 0.5f, d.at + d.w * 0.5f, d.bottom, d.top));
            cuts.Sort((p, q) => p.from.CompareTo(q.from));
            int n = 0;
            float from = a;
            void Piece(float p, float q, float yb, float yt)
            {
                if (q - p < 0.01f || yt - yb < 0.01f) return;
                float c = (p + q) * 0.5f, h = yt - yb;
                if (alongX) Solid(geo, "ShellWall", mat, q - p, h, t, c, yb + h * 0.5f, line);
                else Solid(geo, "ShellWall", mat, t, h, q - p, line, yb + h * 0.5f, c);
                n++;
            }
            foreach (var c in cuts)
            {
                Piece(from, c.from, y0, y0 + story);
                // Under the opening (a sill) and over it, the wall goes on.
                Piece(c.from, c.to, y0, c.bottom);
                Piece(c.from, c.to, c.top, y0 + story);
                from = c.to;
            }
            Piece(from, b, y0, y0 + story);
            return n;
        }

        /// <summary>What is left of a rectangle once the holes are cut out of it (x and y are plan x and z).</summary>
        static List<Rect> Pieces(Rect whole, List<Rect> holes)
        {
            var pieces = new List<Rect> { whole };
            foreach (var h in holes)
                for (int i = pieces.Count - 1; i >= 0; i--)
                {
                    var p = pieces[i];
                    if (!p.Overlaps(h)) continue;
                    pieces.RemoveAt(i);
                    float y0 = Mathf.Max(p.yMin, h.yMin), y1 = Mathf.Min(p.yMax, h.yMax);
                    if (h.yMin > p.yMin) pieces.Add(Rect.MinMaxRect(p.xMin, p.yMin, p.xMax, h.yMin));
                    if (h.yMax < p.yMax) pieces.Add(Rect.MinMaxRect(p.xMin, h.yMax, p.xMax, p.yMax));
                    if (h.xMin > p.xMin) pieces.Add(Rect.MinMaxRect(p.xMin, y0, h.xMin, y1));
                    if (h.xMax < p.xMax) pieces.Add(Rect.MinMaxRect(h.xMax, y0, p.xMax, y1));
                }
            return pieces;
        }

        /// <summary>
        /// His own flat, dressed: a lamp he can switch standing on a clear spot near the home
        /// point, and the nearest ceiling fixture of his storey made a real light.
        /// </summary>
        static void DressHome(Transform geo, float homeX, float homeZ, float homeBase, List<Vector4> obstacles, List<Vector4> walls,
            List<Vector2> furn, SwingApartmentLights lights, Vector3 rootSrc)
        {
            // The lamp stands a few feet off the home point, on the first side clear of everything.
            float lx = homeX, lz = homeZ;
            foreach (var off in new[] { new Vector2(6f, 0f), new Vector2(0f, 6f), new Vector2(-6f, 0f), new Vector2(0f, -6f) })
            {
                float x = homeX + off.x * Ft, z = homeZ + off.y * Ft;
                if (IsSpawnClear(x, z, 2f * Ft)) { lx = x; lz = z; break; }
            }
            var lamp = new GameObject("FloorLamp~nomerge").transform;
            lamp.SetParent(geo, false);
            lamp.localPosition = new Vector3(lx, homeBase, lz) / U;
            var shade = PlanMat(0xf3e6c8, 0.9f, 0f, 1f, true);
            DecoCylinder(lamp, "LampPole", Metal, 0.08f * Ft, 5f * Ft, 0f, 2.5f * Ft, 0f, false);
            var head = DecoCylinder(lamp, "LampShade", shade, 0.7f * Ft, 1.2f * Ft, 0f, 5.4f * Ft, 0f, false);
            var bulb = new GameObject("LampBulb").AddComponent<Light>();
            bulb.transform.SetParent(lamp, false);
            bulb.transform.localPosition = head.localPosition;
            bulb.type = LightType.Point;
            bulb.color = _fixtureCol;
            bulb.range = 18f * Ft / U;
            bulb.intensity = 1.2f;
            lamp.gameObject.AddComponent<SwingLamp>().bulb = bulb;
            obstacles.Add(new Vector4(lx, lz, Ft, Ft));
            furn.Add(new Vector2(lx, lz));
            // The fixture over his room is a real light.
            int best = -1;
            float bestD = float.MaxValue;
            foreach (var rec in _fixtureRecs)
            {
                if (Mathf.Abs(rec.cy - homeBase) > 1f) continue;
                float d = (rec.cx - homeX) * (rec.cx - homeX) + (rec.cz - homeZ) * (rec.cz - homeZ);
                if (d < bestD) { bestD = d; best = rec.fi; }
            }
            if (best >= 0) lights.MakeReal(best, SwingApartmentLights.RealKind.Bulb, Vector3.down * (0.5f * Ft / U));
            Debug.Log($"[SWING] apartment home dressed: a lamp at ({lx / Ft:0.0}, {lz / Ft:0.0}) ft, {(best >= 0 ? "its ceiling fixture lit for real" : "no ceiling fixture")}; {walls.Count} walls, {furn.Count} pieces of furniture");
        }

        /// <summary>Wires the light switches of the storey at a height; flat, when given, is the
        /// room flat being built.</summary>
        /// <remarks>Each openable door of the storey gets a switch on the wall beside it, wired to
        /// the real lights of that storey's fixtures.</remarks>
        static void WireStorey(float height, RoomFlat flat)
        {
            int floor = Mathf.FloorToInt((height - _apronTop) / Builder.story + FloorTFt);
            var lightsOn = new List<Light>();
            var lights = Builder.lights;
            if (lights != null)
                foreach (var rec in _fixtureRecs)
                    if (Mathf.Abs(rec.cy - height) < 1f && lights.RealLight(rec.fi) is Light l) lightsOn.Add(l);
            foreach (var o in _planDoors ?? new List<object>())
            {
                var d = o as Dictionary<string, object>;
                if (d == null || (S(d, "k") ?? "") != "openable" || (int)F(d, "fi", -1f) != floor) continue;
                bool alongX = F(d, "h", 0f) > 0.5f;
                float w = F(d, "w", 3.5f) * Ft;
                float x = F(d, "x", 0f) * Ft + (alongX ? w * 0.5f + Ft : _planWallT * 0.5f + 0.05f);
                float z = F(d, "z", 0f) * Ft + (alongX ? _planWallT * 0.5f + 0.05f : w * 0.5f + Ft);
                var plate = Deco(_boxParent, "LightSwitch~nomerge", _switchMat, alongX ? 0.25f * Ft : 0.08f * Ft, 0.4f * Ft,
                    alongX ? 0.08f * Ft : 0.25f * Ft, x, height + 4f * Ft, z);
                Deco(plate, "Rocker", _rockerMat, 0.5f, 0.5f, 1.5f, 0f, 0f, 0f);
                var sw = plate.gameObject.AddComponent<SwingLightSwitch>();
                sw.lights.AddRange(lightsOn);
                _switches++;
            }
        }

        /// <summary>Checks the plan's stairs: each walked storey above the ground should have a stair
        /// surface reaching it; logs the storeys that have none.</summary>
        static void AuditStairs(Transform geo, Dictionary<string, object> plan, float apronTop, float story, int floorCount)
        {
            var reached = new HashSet<int>();
            foreach (var s in _stairSurfaces)
                reached.Add(Mathf.FloorToInt((s.riserY - apronTop) / story + FloorTFt));
            var missing = new List<int>();
            foreach (int f in Builder.stops) if (f > 0 && !reached.Contains(f)) missing.Add(f);
            Debug.Log($"[SWING] apartment stairs: {_stairSurfaces.Count} stair surfaces over {reached.Count} storeys"
                + (missing.Count > 0 ? $"; storeys {string.Join("/", missing)} are reached by the lifts only" : ""));
        }

        /// <summary>
        /// Splits his storey into room flats: each openable door of that storey (but his own) opens
        /// a flat, the plan's boxes of the storey on its far side from the corridor; his own rooms
        /// are the plan boxes on the home point's side.
        /// </summary>
        static void PrepareRoomFlats(Dictionary<string, object> plan, List<object> boxes, List<object> doors, float hisBaseY)
        {
            var home = D(plan, "home");
            float hx = F(home, "x", 0f) * Ft, hz = F(home, "z", 0f) * Ft;
            int floor = (int)F(plan, "homeFloor", -1f);
            for (int i = 0; i < boxes.Count; i++)
            {
                var b = boxes[i] as Dictionary<string, object>;
                if (b == null) continue;
                float y = F(b, "y", 0f) * Ft + _apronTop;
                if (y < hisBaseY || y > hisBaseY + Builder.story) continue;
                float x = F(b, "x", 0f) * Ft, z = F(b, "z", 0f) * Ft;
                // A box counts as his when no door of the storey stands between it and the home point.
                bool his = true;
                foreach (var o in doors ?? new List<object>())
                {
                    var d = o as Dictionary<string, object>;
                    if ((S(d, "k") ?? "") != "openable" || (int)F(d, "fi", -1f) != floor) continue;
                    bool alongX = F(d, "h", 0f) > 0.5f;
                    float line = alongX ? F(d, "z", 0f) * Ft : F(d, "x", 0f) * Ft;
                    float homeSide = (alongX ? hz : hx) - line, boxSide = (alongX ? z : x) - line;
                    if (homeSide * boxSide < 0f) { his = false; break; }
                }
                if (his) _hisFlatRooms.Add(i);
            }
            foreach (var o in doors ?? new List<object>())
            {
                var d = o as Dictionary<string, object>;
                if ((S(d, "k") ?? "") != "openable" || (int)F(d, "fi", -1f) != floor) continue;
                var flat = new RoomFlat();
                float x = F(d, "x", 0f) * Ft, z = F(d, "z", 0f) * Ft;
                _flatOpenings.Add(new Vector4(x, hisBaseY, z, F(d, "w", 3.5f) * Ft));
                _roomFlats.Add(flat);
                _flatQueue.Enqueue(flat);
            }
        }

        /// <summary>One step of building the room flats; false when none is left.</summary>
        /// <remarks>A step takes the next flat off the queue and wires its storey's switches for it.</remarks>
        static bool FlatSteps()
        {
            if (_flatQueue.Count == 0) { _flatBuilding = null; return false; }
            _flatBuilding = _flatQueue.Dequeue();
            _flatBuildingFor = _flatBuilding;
            _wireStorey?.Invoke(_wireBaseY, _flatBuilding);
            return _flatQueue.Count > 0;
        }

        /// <summary>The renderers of his own flats, on the storey at homeBase.</summary>
        static List<Renderer> HisFlatsRenderers(Transform geo, float homeBase)
        {
            var list = new List<Renderer>();
            float y0 = (_rootSrc.y + homeBase) / U, y1 = y0 + Builder.story / U;
            foreach (var r in geo.GetComponentsInChildren<Renderer>())
            {
                float y = r.bounds.center.y;
                if (y >= y0 && y <= y1) list.Add(r);
            }
            return list;
        }

        /// <summary>A lobby wall he can't pass, the hall's height, in feet.</summary>
        static void LobbyWall(float w, float d, float x, float z, ref LobbyKit kit)
        {
            LobbySolid("LobbyWall", Plaster, w, kit.H, d, x, 0f, z, ref kit);
        }

        /// <summary>The dark stone face on a lobby wall, to look at, in feet.</summary>
        static void LobbyWallFace(float w, float d, float x, float z, ref LobbyKit kit)
        {
            if (w < 0.01f || d < 0.01f) return;
            LobbyDeco("WallFace", kit.darkStone, w, kit.H - 0.6f, d, x, 0.3f, z, ref kit);
        }

        /// <summary>A downlight in the lobby at x, y, z feet: a fixture of the tower's lights and an
        /// emitter in the baked light, of strength and range.</summary>
        static void LobbyDownlight(float x, float y, float z, float strength, float range, ref LobbyKit kit)
        {
            float wx = x * Ft, wz = z * Ft;
            YawXZ(ref wx, ref wz);
            var at = new Vector3(kit.rootSrc.x + wx, kit.rootSrc.y + kit.apronTop + y * Ft, kit.rootSrc.z + wz);
            SwingLightBake.AddEmitter(at, kit.fixtureCol, strength, range, 1.75f);
            kit.lights?.AddFixture(at / U);
        }

        /// <summary>A lounge in the lobby round x, z feet: a rug, two sofas facing over a low glass table.</summary>
        static void LobbyLounge(float x, float z, ref LobbyKit kit)
        {
            LobbyDeco("LoungeRug", kit.rug, 16f, 0.04f, 12f, x, 0.06f, z, ref kit);
            LobbyDeco("LoungeTable", kit.glassTop, 4f, 0.1f, 2.4f, x, 1.4f, z, ref kit);
            LobbySolid("LoungeTableBase", kit.bronze, 3f, 1.4f, 1.6f, x, 0f, z, ref kit);
            foreach (float side in new[] { -1f, 1f })
            {
                float sz = z + side * 4.2f;
                var seat = LobbySolid("LoungeSofa", kit.leather, 8f, 1.5f, 3f, x, 0f, sz, ref kit);
                LobbySolid("LoungeSofaBack", kit.leatherLt, 8f, 2.8f, 0.8f, x, 0f, sz + side * 1.9f, ref kit);
                seat.gameObject.AddComponent<SwingSeat>().Configure(Vector3.back * side);
            }
        }

        /// <summary>A planter in the lobby at x, z feet: a pot and the leaves over it.</summary>
        static void LobbyPlanter(float x, float z, ref LobbyKit kit)
        {
            LobbySolid("PlanterPot", kit.pot, 2.4f, 2.6f, 2.4f, x, 0f, z, ref kit);
            LobbyDeco("PlanterLeaves", kit.leaf, 3.2f, 3.4f, 3.2f, x, 2.6f, z, ref kit);
        }
    }
}
