using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Builds the city: its blocks, streets and buildings.</summary>
    /// <remarks>
    /// Each block of the grid (cells -CityRadius..CityRadius each way) is a raised slab of sidewalk
    /// with buildings on its lot, every one a plain box with a collider that SwingCityBoxes answers
    /// for. The park's cells, the Times Square plaza and the warehouse yard are laid out by their
    /// own builders. All sizes are source units (SwingCityBoxes), the objects are placed in metres.
    /// </remarks>
    public sealed class SwingCityGenerator : MonoBehaviour
    {
        const float U = 6.76f;
        /// <summary>The sidewalk round a block's lot, and the alley between two buildings, source units.</summary>
        const float Walk = 26f, Alley = 8f;

        /// <summary>Which city: the same seed builds the same one.</summary>
        public int seed = 1;

        /// <summary>The generator that built the city now, if any.</summary>
        public static SwingCityGenerator Instance { get; private set; }
        /// <summary>What the last build made: blocks, buildings, boxes and colliders.</summary>
        public int Blocks { get; private set; }
        public int Buildings { get; private set; }
        public int Colliders { get; private set; }
        /// <summary>The tallest roof, source units.</summary>
        public float Tallest { get; private set; }
        /// <summary>The parent every piece of the city hangs under.</summary>
        public Transform Root { get; private set; }

        readonly List<Mesh> _meshes = new List<Mesh>();
        static Material _street, _walk, _sea, _yard;
        static Material[] _facades;

        void Awake()
        {
            Instance = this;
            Build(seed);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>True for a cell that is a built block on a raised slab: not the park, the plaza or
        /// beyond the city.</summary>
        public static bool IsSlabCell(int gx, int gz)
        {
            int r = SwingCityBoxes.CityRadius;
            return gx >= -r && gx <= r && gz >= -r && gz <= r && !SwingCentralPark.IsParkCell(gx, gz) && !IsPlazaCell(gx, gz);
        }

        /// <summary>The cell his apartment tower stands on.</summary>
        public const int TowerX = 0, TowerZ = 0;

        /// <summary>True for the cell of his apartment tower.</summary>
        public static bool IsTowerCell(int gx, int gz) => gx == TowerX && gz == TowerZ;

        /// <summary>True for the two cells the diagonal boulevard crosses at Times Square: a plaza at street level.</summary>
        public static bool IsPlazaCell(int gx, int gz) => gx == 0 && (gz == -2 || gz == -1);

        /// <summary>Builds the city from seed, throwing away the one built before.</summary>
        public void Build(int citySeed)
        {
            seed = citySeed;
            if (Root) DestroyImmediate(Root.gameObject);
            foreach (var m in _meshes) if (m) Destroy(m);
            _meshes.Clear();
            SwingCityBoxes.Boxes.Clear();
            SwingWalkBlockers.Clear(SwingWalkBlockers.Lots);
            Blocks = Buildings = Colliders = 0;
            Tallest = 0f;
            Materials();

            Root = new GameObject("City").transform;
            Root.SetParent(transform, false);
            var rng = new SwingSeededRng(unchecked((uint)seed * 2654435761u));
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            float sx = SwingCityBoxes.SidewalkX, sz = SwingCityBoxes.SidewalkZ;
            int r = SwingCityBoxes.CityRadius;

            // The land under it all, its top the street, and the sea round it (no collider: the
            // water's own floor holds a swimmer).
            float landX = SwingTraffic.CityHalfX + SwingOcean.Quay, landZ = SwingTraffic.CityHalfZ + SwingOcean.Quay;
            Slab("Streets", 0f, -20f, 0f, landX * 2f, 40f, landZ * 2f, _street, true);
            var sea = Slab("Sea", 0f, SwingOcean.RestY * U, 0f, landX * 6f, 0.1f, landZ * 6f, _sea, false);
            sea.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // The subway first: the blocks and the park are laid round its entrances.
            Subway(cx, cz, sx, sz, r);
            for (int gx = -r; gx <= r; gx++)
                for (int gz = -r; gz <= r; gz++)
                {
                    if (!IsSlabCell(gx, gz)) continue;
                    float bx = gx * cx, bz = gz * cz;
                    Blocks++;
                    var slabMat = SwingWarehouseDistrict.IsWarehouseCell(gx, gz) ? _yard : _walk;
                    var pieces = SwingSubway.SlabPieces(bx, bz, sx, sz);
                    if (pieces == null)
                        Slab($"Block {gx},{gz}", bx, SwingCityBoxes.SidewalkTop * 0.5f, bz, sx, SwingCityBoxes.SidewalkTop, sz, slabMat, true);
                    else
                        foreach (var p in pieces)
                            Slab($"Block {gx},{gz}", (p.x0 + p.x1) * 0.5f, SwingCityBoxes.SidewalkTop * 0.5f, (p.z0 + p.z1) * 0.5f,
                                p.x1 - p.x0, SwingCityBoxes.SidewalkTop, p.z1 - p.z0, slabMat, true);
                    if (SwingWarehouseDistrict.IsWarehouseCell(gx, gz)) Sheds(bx, bz, ref rng);
                    else if (IsTowerCell(gx, gz)) continue;
                    else Lot(gx, gz, bx, bz, sx - Walk * 2f, sz - Walk * 2f, ref rng);
                }

            YardWall();
            SwingCentralPark.Build(Root, seed, cx, cz, sx, sz, SwingCityBoxes.SidewalkTop, _meshes);
            // His apartment tower stands on its own block, on the block's slab.
            SwingApartment.Build(Root, new Vector3(TowerX * cx, 0f, TowerZ * cz), SwingCityBoxes.SidewalkTop);
            var lamps = new GameObject("Street Lamps");
            lamps.transform.SetParent(Root, false);
            lamps.AddComponent<SwingStreetLamps>();
            // Times Square: the boards on the faces round the plaza, and the news they play.
            var times = new GameObject("Times Square");
            times.transform.SetParent(Root, false);
            times.AddComponent<SwingTimesSquareFacade>();
            times.AddComponent<SwingTimesNews>();
            Debug.Log($"[SWING] city built · seed {seed} · {Blocks} blocks · {Buildings} buildings · " +
                      $"{SwingCityBoxes.Boxes.Count} boxes · {Colliders} colliders · tallest {Tallest / U:0} m");
        }

        /// <summary>The avenue the subway line runs under: the one between the second and third columns
        /// of blocks west of the tower, along the park's west side.</summary>
        public const int SubwayAvenue = -2;

        /// <summary>Lays the subway line: a station under the avenue at every other cross street, its
        /// entrance a stair hole in the sidewalk on the corner of the block to the east (in the park
        /// where the park has that corner). Source units.</summary>
        static void Subway(float cx, float cz, float sx, float sz, int r)
        {
            SwingSubway.Origins.Clear();
            SwingSubway.Holes.Clear();
            float avenue = (SubwayAvenue + 0.5f) * cx;
            // The stair: 12 wide, 34 long, set in from the block's edge and clear of the corner.
            const float StairW = 12f, StairL = 34f;
            for (int gz = -r; gz <= r; gz += 2)
            {
                float street = (gz - 0.5f) * cz;
                SwingSubway.Origins.Add(new Vector3(avenue, 0f, street));
                float x0 = (SubwayAvenue + 1) * cx - sx * 0.5f + 7f, z0 = gz * cz - sz * 0.5f + Walk + 4f;
                SwingSubway.Holes.Add(new SwingSubway.Rect2 { x0 = x0, x1 = x0 + StairW, z0 = z0, z1 = z0 + StairL });
            }
            Debug.Log($"[SWING] subway · {SwingSubway.Origins.Count} stations under the avenue at x {avenue / U:0} m");
        }

        /// <summary>Fills a block's lot with buildings: one to three across each way, taller towards the middle of town.</summary>
        void Lot(int gx, int gz, float bx, float bz, float w, float d, ref SwingSeededRng rng)
        {
            int nx = 1 + (int)(rng.Next01() * 2f), nz = 1 + (int)(rng.Next01() * 3f);
            float pw = w / nx, pd = d / nz;
            // Midtown (near the park and the square) stands tallest; the edges fall to low rises.
            float reach = Mathf.Sqrt(gx * gx + (gz - 0.5f) * (gz - 0.5f)) / (SwingCityBoxes.CityRadius + 1f);
            float tall = Mathf.Lerp(900f, 160f, reach);
            for (int i = 0; i < nx; i++)
                for (int k = 0; k < nz; k++)
                {
                    float x = bx - w * 0.5f + (i + 0.5f) * pw, z = bz - d * 0.5f + (k + 0.5f) * pd;
                    float h = Mathf.Lerp(0.35f, 1.25f, rng.Next01()) * tall + 60f;
                    Building(x, z, pw - Alley, pd - Alley, h, ref rng);
                }
        }

        /// <summary>One building: a box, perhaps with a set-back tier, perhaps with a pole on its roof.</summary>
        void Building(float x, float z, float w, float d, float h, ref SwingSeededRng rng)
        {
            Buildings++;
            var mat = _facades[(int)(rng.Next01() * _facades.Length) % _facades.Length];
            float roll = rng.Next01();
            if (h > 320f && roll < 0.4f)
            {
                // A set-back tier: the base to 55-70% of the height, a narrower shaft above it.
                float baseTop = h * Mathf.Lerp(0.55f, 0.7f, rng.Next01());
                Solid(x, z, w, d, baseTop, 0f, mat);
                float k = Mathf.Lerp(0.55f, 0.75f, rng.Next01());
                Solid(x, z, w * k, d * k, h, baseTop, mat);
            }
            else Solid(x, z, w, d, h, 0f, mat);
            // The tallest roofs carry a mast to perch on.
            if (h > 600f && rng.Next01() < 0.5f) Solid(x, z, 4f, 4f, h + 90f + rng.Next01() * 60f, h, mat);
        }

        /// <summary>The warehouse yard's block: low sheds, nothing to swing from.</summary>
        void Sheds(float bx, float bz, ref SwingSeededRng rng)
        {
            float w = SwingCityBoxes.SidewalkX - Walk * 2f, d = SwingCityBoxes.SidewalkZ - Walk * 2f;
            for (int k = 0; k < 2; k++)
            {
                float z = bz - d * 0.25f + k * d * 0.5f;
                Buildings++;
                Solid(bx, z, w * 0.8f, d * 0.38f, 55f + rng.Next01() * 30f, 0f, _yard);
            }
        }

        /// <summary>The warehouse yard's wall round its bounds, with a gate in the middle of its west side.</summary>
        void YardWall()
        {
            const float H = 40f, T = 4f, Gate = 60f;
            SwingWarehouseDistrict.GetWorldBounds(out float x0, out float x1, out float z0, out float z1);
            float mz = (z0 + z1) * 0.5f;
            Solid((x0 + x1) * 0.5f, z0 + T * 0.5f, x1 - x0, T, H, 0f, _yard);
            Solid((x0 + x1) * 0.5f, z1 - T * 0.5f, x1 - x0, T, H, 0f, _yard);
            Solid(x1 - T * 0.5f, mz, T, z1 - z0, H, 0f, _yard);
            Solid(x0 + T * 0.5f, (z0 + mz - Gate * 0.5f) * 0.5f, T, mz - Gate * 0.5f - z0, H, 0f, _yard);
            Solid(x0 + T * 0.5f, (mz + Gate * 0.5f + z1) * 0.5f, T, z1 - mz - Gate * 0.5f, H, 0f, _yard);
        }

        /// <summary>A box of the city: registered with SwingCityBoxes and given a collider.</summary>
        void Solid(float x, float z, float w, float d, float top, float baseY, Material mat)
        {
            float from = baseY > 0f ? baseY : SwingCityBoxes.SidewalkTop;
            SwingCityBoxes.Boxes.Add(new SwingCityBoxes.Box { x = x, z = z, w = w, d = d, top = top, baseY = baseY });
            Slab("Building", x, (from + top) * 0.5f, z, w, top - from, d, mat, true);
            if (top > Tallest && w > 6f) Tallest = top;
        }

        /// <summary>A plain cube at x, y, z of w by h by d (source units), with a collider when solid.</summary>
        GameObject Slab(string name, float x, float y, float z, float w, float h, float d, Material mat, bool solid)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.isStatic = true;
            var t = go.transform;
            t.SetParent(Root, false);
            t.localPosition = new Vector3(x, y, z) / U;
            t.localScale = new Vector3(w, h, d) / U;
            go.GetComponent<Renderer>().sharedMaterial = mat;
            if (solid) Colliders++;
            else Destroy(go.GetComponent<Collider>());
            return go;
        }

        /// <summary>The city's plain materials, made once.</summary>
        static void Materials()
        {
            if (_street) return;
            Material M(string n, Color c) => new Material(Shader.Find("Standard")) { name = n, color = c };
            // The ground takes the paving grain, the roofs (the tops of the boxes) the gravel.
            _street = SwingSurfaceGrain.Paving(M("Street", new Color(0.2f, 0.2f, 0.21f)));
            _walk = SwingSurfaceGrain.Paving(M("Sidewalk", new Color(0.55f, 0.54f, 0.52f)));
            _yard = M("Warehouse", new Color(0.42f, 0.36f, 0.3f));
            _sea = M("Sea", new Color(0.1f, 0.22f, 0.3f));
            _facades = new[]
            {
                M("Facade Stone", new Color(0.62f, 0.58f, 0.5f)),
                M("Facade Brick", new Color(0.5f, 0.3f, 0.24f)),
                M("Facade Glass", new Color(0.32f, 0.4f, 0.46f)),
                M("Facade Concrete", new Color(0.47f, 0.47f, 0.46f)),
            };
            for (int i = 0; i < _facades.Length; i++) _facades[i] = SwingSurfaceGrain.Roofing(_facades[i]);
        }
    }
}
