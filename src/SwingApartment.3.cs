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
        struct mg
        {
            public float clear;
        }

        /// <summary>The lift car a button goes in.</summary>
        struct mi
        {
            public Transform car;
            public SwingApartmentLift lift;
            public bool doorZ;
        }

        /// <summary>The button panel's place and sizes.</summary>
        struct mj
        {
            public float px, pz, plateW, plateH, btnR;
            public Material plateMat;
            public float reach;
        }

        /// <summary>A flat door's material.</summary>
        struct mk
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
        static void BuildPlanBox(object o) => Builder.drr(o);

        /// <summary>Turns the furniture the box pass placed into seats.</summary>
        static void PlaceFurniture(List<(Transform t, float hx, float hz, float topY, float baseY, float cx, float cz)> furn) => Builder.drs(furn);

        /// <summary>Whether a spot on his storey is clear of every obstacle by clear.</summary>
        static bool IsSpawnClear(float x, float z, float clear)
        {
            var a = new mg { clear = clear };
            return Builder.drt(x, z, ref a);
        }

        /// <summary>One floor button in a lift car, with its plate and label.</summary>
        static void CarButton(int stop, float along, float by, Transform car, SwingApartmentLift lift, bool doorZ,
            float px, float pz, float plateW, float plateH, float btnR, Material plateMat, float reach)
        {
            var a = new mi { car = car, lift = lift, doorZ = doorZ };
            var b = new mj { px = px, pz = pz, plateW = plateW, plateH = plateH, btnR = btnR, plateMat = plateMat, reach = reach };
            Builder.dru(stop, along, by, ref a, ref b);
        }

        static lu _builder;

        /// <summary>The builder for the tower being built now: made again for each fresh build.</summary>
        static lu Builder
        {
            get
            {
                if (_builder == null || _builder.geo != _boxParent) _builder = new lu(_boxParent, _rootSrc, _apronTop);
                return _builder;
            }
        }

        /// <summary>The plan box builder. The plan's values are read once, as the build reads them;
        /// everything the build keeps is the class's own state.</summary>
        private sealed partial class lu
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

            internal lu(Transform geo, Vector3 rootSrc, float apronTop)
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
            internal void drq(float x, float y, float z, float w, float h, float d, bool low) { throw new NotImplementedException("gap"); }
        }

        // ---- the rest of the build (the city issue) -------------------------------------------------

        /// <summary>The tower's plan asset, read once; null when there is none.</summary>
        static Dictionary<string, object> Plan => throw new NotImplementedException("gap");
        /// <summary>A glass material that shows the city behind it, or null.</summary>
        static Material RealGlassMat(Vector3 rootSrc) { throw new NotImplementedException("gap"); }
        static void BuildShellPaneMesh(Transform geo, List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> panes, float story) { throw new NotImplementedException("gap"); }
        static void BuildTowerDressing(Transform geo, Dictionary<string, object> plan, float apronTop, float story, int floorCount, float roofBaseY,
            List<(float cx, float cz, float hx, float hz, float baseY, bool x, float xW)> panes) { throw new NotImplementedException("gap"); }
        static void DressHome(Transform geo, float homeX, float homeZ, float homeBase, List<Vector4> obstacles, List<Vector4> walls,
            List<Vector2> furn, SwingApartmentLights lights, Vector3 rootSrc) { throw new NotImplementedException("gap"); }
        /// <summary>Wires the light switches of the storey at a height; flat, when given, is the
        /// room flat being built.</summary>
        static void WireStorey(float height, RoomFlat flat) { throw new NotImplementedException("gap"); }
        static void AuditStairs(Transform geo, Dictionary<string, object> plan, float apronTop, float story, int floorCount) { throw new NotImplementedException("gap"); }
        static void PrepareRoomFlats(Dictionary<string, object> plan, List<object> boxes, List<object> doors, float hisBaseY) { throw new NotImplementedException("gap"); }
        /// <summary>One step of building the room flats; false when none is left.</summary>
        static bool FlatSteps() { throw new NotImplementedException("gap"); }
        /// <summary>The renderers of his own flats, on the storey at homeBase.</summary>
        static List<Renderer> HisFlatsRenderers(Transform geo, float homeBase) { throw new NotImplementedException("gap"); }
        static void LobbyWall(float w, float d, float x, float z, ref LobbyKit kit) { throw new NotImplementedException("gap"); }
        static void LobbyWallFace(float w, float d, float x, float z, ref LobbyKit kit) { throw new NotImplementedException("gap"); }
        static void LobbyDownlight(float x, float y, float z, float strength, float range, ref LobbyKit kit) { throw new NotImplementedException("gap"); }
        static void LobbyLounge(float x, float z, ref LobbyKit kit) { throw new NotImplementedException("gap"); }
        static void LobbyPlanter(float x, float z, ref LobbyKit kit) { throw new NotImplementedException("gap"); }
    }
}
