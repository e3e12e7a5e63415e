/*
 * Builds a procedural park inside a fixed block of grid cells and answers questions about it at
 * run time. Build works out the park rectangle from the grid pitch and sidewalk sizes and gathers
 * the subway holes that overlap it. It then lays ground, paths, pond, lawns, a 2 m surface raster,
 * wall, trees, furniture, lamps and a station apron in that order, because later steps read static
 * fields that earlier ones fill: the openings, the raster paths, the lawns and the pond. Geometry
 * is computed in place-frame metres and divided by U when written to meshes and transforms. After
 * Build, the height and pond queries read that static state. SetNight and SetWet recolour the
 * registered ground and leaf materials, and the lamp methods cut single posts and globes out of
 * their batched meshes and put them back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The central park: ground, paths (loop, crosswalks, mall, footpaths), pond,
    /// lawns, boundary wall, trees, benches, bins and lamp posts, laid out inside
    /// the park's grid cells.
    /// </summary>
    public static class SwingCentralPark
    {
        /// <summary>
        /// Scale between place-frame metres and scene units: every vertex, position and scale is
        /// divided by U, and EmitMesh multiplies it back out to compute world-metre UVs.
        /// </summary>
        private const float U = 6.76f;
        /// <summary>
        /// Park rectangle edges, centre, width, depth and top surface height, all in place-frame
        /// metres and all written by Build.
        /// </summary>
        private static float _x0, _x1, _z0, _z1, _cx, _cz, _w, _d, _top;
        /// <summary>
        /// Stays false until Build runs; IsParkWorld, SurfaceHeightAt and IsInPond return defaults
        /// until then.
        /// </summary>
        private static bool _ready;
        /// <summary>
        /// Pond centre, base radius and water height, copied in by BuildPond for IsInPond,
        /// PondEscape and PondWaterY.
        /// </summary>
        private static float _pondX, _pondZ, _pondR, _pondY;
        /// <summary>
        /// Last clamped night factor, kept so SetWet can reapply the night tint with the new
        /// wetness.
        /// </summary>
        private static float _night;
        /// <summary>
        /// Row-major surface codes, indexed cz * _surfW + cx, with cell (0,0) at the park's (_x0,
        /// _z0) corner.
        /// </summary>
        private static byte[] _surf;
        private static int _surfW, _surfH;
        /// <summary>
        /// Lawns kept from BuildLawns so BuildSurfaceRaster can stamp them.
        /// </summary>
        private static List<Lawn> _rasterLawns;
        /// <summary>
        /// Wetness in 0..1; SetNight uses it to darken colour and raise glossiness.
        /// </summary>
        private static float _wet;
        /// <summary>
        /// Lamp sizes in metres; LampGlobeY + LampGlobeR is the top height passed to the
        /// lamp-impact registration and to the falling piece.
        /// </summary>
        private const float LampPostH = 17f;
        private const float LampPostR = 0.75f;
        private const float LampPostTopR = 0.55f;
        private const float LampGlobeY = 18.2f;
        private const float LampGlobeR = 1.7f;
        /// <summary>
        /// Group id for every walk blocker the park adds; Build clears this group before trees,
        /// benches and bins register new ones.
        /// </summary>
        private const int FurnitureBlocker = 4;
        /// <summary>
        /// Heights above _top of the lawn and path surfaces; SurfaceHeightAt maps raster codes 1
        /// and 2 to these same offsets, so the query matches the meshes.
        /// </summary>
        private const float LawnAbove = 1f, PathAbove = 1.6f;
        /// <summary>
        /// Metres per texture repeat; EmitMesh UVs and Box tiling both divide world metres by it,
        /// so textures line up across separate meshes.
        /// </summary>
        private const float UvTileSource = 54f;
        private const int TexSize = 128;
        /// <summary>
        /// Cached textures, each built once on first request and reused by later builds.
        /// </summary>
        private static Texture2D _grass, _mown, _gravel, _pond;

        /// <summary>The parent every park piece hangs under.</summary>
        public static Transform Root { get; private set; }

        /// <summary>
        /// Inclusive cell range, 3 by 3 cells, used by IsParkCell and by Build to place the
        /// rectangle.
        /// </summary>
        public const int GX0 = -1, GX1 = 1, GZ0 = 2, GZ1 = 4;

        /// <summary>True for the grid cells the park covers.</summary>
        public static bool IsParkCell(int gx, int gz) =>
            gx >= GX0 && gx <= GX1 && gz >= GZ0 && gz <= GZ1;

        /// <summary>The park seen from a world position rather than a cell.</summary>
        public static bool IsParkWorld(float x, float z) =>
            _ready && x >= _x0 && x <= _x1 && z >= _z0 && z <= _z1;

        /// <summary>The park's top surface (the sidewalk thickness).</summary>
        public static float SurfaceTop => _top;

        /// <summary>The height of the surface a walker's foot is on: the path
        /// height on a path, the lawn height on a lawn, the park top elsewhere.</summary>
        public static float SurfaceHeightAt(float x, float z)
        {
            // _top is zero until Build sets it.
            if (!_ready) return _top;
            if (_surf != null)
            {
                // Integer casts truncate toward zero, so a point up to 2 m west or south of the
                // park edge still lands in cell 0 instead of being rejected.
                int cx = (int)((x - _x0) / RasterCell), cz = (int)((z - _z0) / RasterCell);
                if (cx >= 0 && cz >= 0 && cx < _surfW && cz < _surfH)
                {
                    byte v = _surf[cz * _surfW + cx];
                    // Example: code 2 gives _top + 1.6, code 1 gives _top + 1, any other value
                    // gives _top.
                    return _top + (v == 2 ? PathAbove : v == 1 ? LawnAbove : 0f);
                }
            }
            // Points off the raster, or any point when the raster is absent, report the plain park
            // top.
            return _top;
        }

        /// <summary>The surface raster at 2 m: 0 = the park ground, 1 = a lawn,
        /// 2 = a walking path.</summary>
        private const float RasterCell = 2f;
        /// <summary>
        /// Fills _surf from _rasterLawns and _rasterPaths, so it must run after BuildPaths and
        /// BuildLawns. Paths are stamped after lawns, so a cell covered by both ends up as path.
        /// The +1 covers the partial last cell: a 101 m wide park gives CeilToInt(50.5) + 1 = 52
        /// columns.
        /// </summary>
        private static void BuildSurfaceRaster()
        {
            _surfW = Mathf.CeilToInt(_w / RasterCell) + 1;
            _surfH = Mathf.CeilToInt(_d / RasterCell) + 1;
            _surf = new byte[_surfW * _surfH];
            if (_rasterLawns != null)
                foreach (Lawn L in _rasterLawns)
                {
                    // The wavy outline reaches at most 1 + 0.22 + 0.13 = 1.35 half-extents, so a
                    // box 1.5 half-extents wide around the lawn centre holds every cell that could
                    // be inside.
                    float hx = L.w * 0.5f * 1.5f, hz = L.d * 0.5f * 1.5f;
                    int jLo = Mathf.Max(0, (int)((L.x - hx - _x0) / RasterCell)),
                        jHi = Mathf.Min(_surfW - 1, (int)((L.x + hx - _x0) / RasterCell)),
                        kLo = Mathf.Max(0, (int)((L.z - hz - _z0) / RasterCell)),
                        kHi = Mathf.Min(_surfH - 1, (int)((L.z + hz - _z0) / RasterCell));
                    for (int k = kLo; k <= kHi; k++)
                        for (int j = jLo; j <= jHi; j++)
                        {
                            // Tests the cell centre, so a cell counts as lawn only when its middle
                            // lies inside the outline.
                            float px = _x0 + (j + 0.5f) * RasterCell, pz = _z0 + (k + 0.5f) * RasterCell;
                            float dx = (px - L.x) / (L.w * 0.5f), dz = (pz - L.z) / (L.d * 0.5f);
                            // Same normalised-ellipse test as Lawn.Contains. Cells inside a subway
                            // opening (pad 0) stay at 0, matching the collider, which also leaves
                            // out triangles over an opening.
                            if (Mathf.Sqrt(dx * dx + dz * dz) <= L.R(Mathf.Atan2(dz, dx)) && !NearOpening(px, pz, 0f))
                                _surf[k * _surfW + j] = 1;
                        }
                }
            // Written after the lawns so path codes override lawn codes wherever they overlap.
            if (_rasterPaths != null)
                foreach (Path P in _rasterPaths)
                {
                    float hw = P.width * 0.5f;
                    // Search radius in cells around each sample; for a 22 m loop, hw = 11 gives a
                    // reach of 6 cells.
                    int reach = Mathf.CeilToInt(hw / RasterCell);
                    for (int i = 0; i + 1 < P.pts.Count; i++)
                    {
                        Vector2 a = P.pts[i], b = P.pts[i + 1];
                        // Skips exactly the segments that BuildPaths leaves out of the gravel
                        // mesh, so the raster never reports a path where no path surface was
                        // drawn.
                        if (SegmentOverOpening(a, b, hw)) continue;
                        float len = Vector2.Distance(a, b);
                        // Samples the segment at most 2 m apart, both ends included, so the
                        // stamped discs join into a continuous band.
                        int steps = Mathf.Max(1, Mathf.CeilToInt(len / RasterCell));
                        for (int s = 0; s <= steps; s++)
                        {
                            Vector2 p = Vector2.Lerp(a, b, s / (float)steps);
                            int cx0 = (int)((p.x - _x0) / RasterCell), cz0 = (int)((p.y - _z0) / RasterCell);
                            for (int oz = -reach; oz <= reach; oz++)
                                for (int ox = -reach; ox <= reach; ox++)
                                {
                                    int cx = cx0 + ox, cz = cz0 + oz;
                                    if (cx < 0 || cz < 0 || cx >= _surfW || cz >= _surfH) continue;
                                    float px = _x0 + (cx + 0.5f) * RasterCell, pz = _z0 + (cz + 0.5f) * RasterCell;
                                    // Marks cells whose centre lies within the path half-width of
                                    // the sample point, so the band is as wide as the path.
                                    if ((px - p.x) * (px - p.x) + (pz - p.y) * (pz - p.y) <= hw * hw)
                                        _surf[cz * _surfW + cx] = 2;
                                }
                        }
                    }
                }
        }

        /// <summary>The pond's water height.</summary>
        public static float PondWaterY => _pondY;

        /// <summary>
        /// Undoes the 1.55 x stretch so the shoreline becomes a wavy circle, then compares the
        /// distance with the bulging radius at that bearing. Returns false before Build or when the
        /// radius is zero.
        /// </summary>
        public static bool IsInPond(float x, float z)
        {
            if (!_ready || _pondR <= 0f) return false;
            float ex = (x - _pondX) / PondRx, ez = z - _pondZ;
            return Mathf.Sqrt(ex * ex + ez * ez) < PondRadiusAt(_pondR, Mathf.Atan2(ez, ex));
        }

        /// <summary>A position over the pond comes out on its bank, along the ray
        /// from the pond centre through it, 14 m past the shore.</summary>
        public static Vector2 PondEscape(float x, float z)
        {
            // Uses the same normalisation as IsInPond. A point at the exact centre has no bearing,
            // so it is sent along bearing 0, toward +x.
            float ex = (x - _pondX) / PondRx, ez = z - _pondZ;
            float bearing = Mathf.Sqrt(ex * ex + ez * ez) < 1e-4f ? 0f : Mathf.Atan2(ez, ex);
            // The 14 is added in normalised units, so after scaling the escape point lies 14 m
            // beyond the shore along z but up to 14 × 1.55 = 21.7 m beyond it along x.
            float reach = PondRadiusAt(_pondR, bearing) + 14f;
            return new Vector2(_pondX + Mathf.Cos(bearing) * reach * PondRx,
                _pondZ + Mathf.Sin(bearing) * reach);
        }

        /// <summary>The park rectangle in place-frame metres — the scene reads
        /// this to corral its pedestrian and scooter targets inside the park.</summary>
        public static void Bounds(out float x0, out float x1, out float z0, out float z1)
        {
            // Until Build runs, all four outputs are zero.
            x0 = _x0;
            x1 = _x1;
            z0 = _z0;
            z1 = _z1;
        }

        /// <summary>Build the park from the grid's cell pitch and sidewalk sizes.</summary>
        public static void Build(Transform parent, int seed,
            float cellXSource, float cellZSource,
            float sidewalkXSource, float sidewalkZSource, float sidewalkTopSource,
            List<Mesh> ownedMeshes)
        {
            // The rectangle runs from the outer half-sidewalk of the first cell to that of the
            // last. Example: a cell pitch of 200 and a sidewalk of 20 give x0 = -1 × 200 - 10 =
            // -210 and x1 = 210.
            _x0 = (float)GX0 * cellXSource - sidewalkXSource * 0.5f;
            _x1 = (float)GX1 * cellXSource + sidewalkXSource * 0.5f;
            _z0 = (float)GZ0 * cellZSource - sidewalkZSource * 0.5f;
            _z1 = (float)GZ1 * cellZSource + sidewalkZSource * 0.5f;
            _cx = (_x0 + _x1) * 0.5f;
            _cz = (_z0 + _z1) * 0.5f;
            _w = _x1 - _x0;
            _d = _z1 - _z0;
            _top = sidewalkTopSource;
            // Set right after the rectangle is known, so the query methods use the new bounds from
            // here on.
            _ready = true;

            // Removes the previous build's tree, bench and bin blockers before new ones are added
            // under the same group.
            SwingWalkBlockers.Clear(FurnitureBlocker);
            // Runs before trees and furniture, which consult SwingAlleyCourse.ParkKeepClear when
            // choosing spots.
            SwingAlleyCourse.PlanParkLeg(_x0, _x1, _z0, _z1, _top, cellXSource, sidewalkXSource);
            // Openings must be known before the paths, lawns, raster, trees, furniture and apron,
            // all of which read _openings.
            CollectOpenings();
            // Empties the tint registry so SetNight only recolours materials made by this build.
            _nightGreens.Clear();
            Transform root = new GameObject("CentralPark").transform;
            Root = root;
            root.SetParent(parent, false);
            // The seed is mixed with a constant and the generator is passed by ref through the
            // builders in a fixed order, so reordering the builders changes which random draws
            // each one receives and therefore the layout.
            SwingSeededRng rng = new SwingSeededRng(unchecked((uint)(seed ^ 0x43706172)));
            float lawnY = _top + LawnAbove;
            float pathY = _top + PathAbove;
            // Water sits 2.2 m above the park top, above the 1.6 m path surface.
            float waterY = _top + 2.2f;

            // The ground material is registered for night tinting at full strength.
            Material grass = NightGreen(Textured(Mat("ParkGround", 0x4F7A3D, 1f, 0f),
                GrassTexture()), 0x4F7A3D, 1f);
            // The ground is laid around any subway cover.
            var apron = SwingSubway.SlabPieces(_cx, _cz, _w, _d);
            // With no subway cover the ground is one box. Otherwise one box is made per rectangle
            // that SwingSubway.SlabPieces returns, leaving the cover uncovered. The boxes are half
            // as tall as _top and centred at half _top, so their top face is at the park top.
            if (apron == null)
                Box(root, "ParkGround", _cx, _top * 0.5f, _cz, _w, _top, _d, grass, true, true);
            else
                for (int i = 0; i < apron.Count; i++)
                {
                    SwingSubway.Rect2 a = apron[i];
                    Box(root, $"ParkGround_{i}", (a.x0 + a.x1) * 0.5f, _top * 0.5f,
                        (a.z0 + a.z1) * 0.5f, a.x1 - a.x0, _top, a.z1 - a.z0, grass, true, true);
                }

            // Besides the gravel mesh, returns every path point (for tree clearance), the mall
            // line (for its tree rows) and the path objects (for furniture).
            BuildPaths(root, ref rng, pathY, ownedMeshes, out var paths, out float mallX,
                out float mallZ0, out float mallZ1, out var pathList);
            BuildPond(root, ref rng, waterY, ownedMeshes, out float pondX, out float pondZ, out float pondR);
            var lawns = BuildLawns(root, lawnY, ref rng, ownedMeshes);
            // Needs _rasterPaths and _rasterLawns, which the two calls above have just filled.
            BuildSurfaceRaster();
            BuildWall(root, ownedMeshes);
            BuildTrees(root, ref rng, paths, lawns, pondX, pondZ, pondR, mallX, mallZ0, mallZ1, ownedMeshes);
            BuildFurniture(root, ref rng, pathList, pondX, pondZ, pondR, ownedMeshes);
            BuildStationApron(root, pathY, ownedMeshes);
            // When a time-of-day component exists, its lamp-night value and park settings are
            // applied. Otherwise the last stored values are reapplied, which start as night 0, dim
            // 0.45 and desaturate 0.7.
            SwingTimeOfDay night = Object.FindAnyObjectByType<SwingTimeOfDay>();
            if (night)
                SetNight(SwingTimeOfDay.LampNight, night.parkNightDim, night.parkNightDesaturate);
            else
                SetNight(_night, _nightDim, _nightDesat);
        }

        // ---------- Subway openings inside the park ----------
        private static readonly List<SwingSubway.Rect2> _openings = new List<SwingSubway.Rect2>(4);
        /// <summary>
        /// Materials recoloured by SetNight, each with its day colour and tint strength.
        /// </summary>
        private static readonly List<NightSurface> _nightGreens = new List<NightSurface>(8);
        private static float _nightDim = 0.45f, _nightDesat = 0.7f;

        /// <summary>Collects the subway holes that overlap the park rectangle.</summary>
        private static void CollectOpenings()
        {
            // Strict comparisons, so a hole that only touches the park edge is not collected.
            _openings.Clear();
            var all = SwingSubway.Holes;
            foreach (SwingSubway.Rect2 r in all)
                if (r.x1 > _x0 && r.x0 < _x1 && r.z1 > _z0 && r.z0 < _z1)
                    _openings.Add(r);
        }

        /// <summary>
        /// True when the point is strictly inside any collected opening grown by pad metres on
        /// every side; pad 0 tests the opening itself.
        /// </summary>
        private static bool NearOpening(float x, float z, float pad)
        {
            for (int i = 0; i < _openings.Count; i++)
            {
                SwingSubway.Rect2 r = _openings[i];
                if (x > r.x0 - pad && x < r.x1 + pad && z > r.z0 - pad && z < r.z1 + pad) return true;
            }
            return false;
        }

        /// <summary>
        /// Conservative test: the segment's bounding box, widened by the half-width, is checked
        /// against each opening. A diagonal segment can therefore be flagged even when its actual
        /// band passes beside the opening.
        /// </summary>
        private static bool SegmentOverOpening(Vector2 a, Vector2 b, float halfWidth)
        {
            if (_openings.Count == 0) return false;
            float ax = Mathf.Min(a.x, b.x) - halfWidth, bx = Mathf.Max(a.x, b.x) + halfWidth;
            float az = Mathf.Min(a.y, b.y) - halfWidth, bz = Mathf.Max(a.y, b.y) + halfWidth;
            for (int i = 0; i < _openings.Count; i++)
            {
                SwingSubway.Rect2 r = _openings[i];
                if (r.x1 > ax && r.x0 < bx && r.z1 > az && r.z0 < bz) return true;
            }
            return false;
        }

        /// <summary>
        /// Lays a flat gravel ring 26 m wide around each subway opening as one mesh without a
        /// collider, just below the path surface, clipped to the park rectangle. Nothing is built
        /// when there are no openings.
        /// </summary>
        private static void BuildStationApron(Transform root, float pathY, List<Mesh> owned)
        {
            if (_openings.Count == 0) return;
            float y = pathY - 0.015f;   // just under the path surface
            var V = new List<Vector3>(); var I = new List<int>();
            void Quad(float x0, float x1, float z0, float z1)
            {
                // Clips the quad to the park; anything narrower than 1 cm after clipping is
                // dropped.
                x0 = Mathf.Max(x0, _x0);
                x1 = Mathf.Min(x1, _x1);
                z0 = Mathf.Max(z0, _z0);
                z1 = Mathf.Min(z1, _z1);
                if (x1 - x0 < 1e-2f || z1 - z0 < 1e-2f) return;
                int b = V.Count;
                V.Add(new Vector3(x0, y, z0) / U);
                V.Add(new Vector3(x1, y, z0) / U);
                V.Add(new Vector3(x0, y, z1) / U);
                V.Add(new Vector3(x1, y, z1) / U);
                // Corners are ordered (x0,z0), (x1,z0), (x0,z1), (x1,z1), and both triangles wind
                // clockwise seen from above, so in Unity the faces point up.
                I.Add(b); I.Add(b + 2); I.Add(b + 1);
                I.Add(b + 1); I.Add(b + 2); I.Add(b + 3);
            }
            for (int i = 0; i < _openings.Count; i++)
            {
                SwingSubway.Rect2 r = _openings[i];
                // A 26 m ring around each opening.
                float x0 = r.x0 - 26f, x1 = r.x1 + 26f, z0 = r.z0 - 26f, z1 = r.z1 + 26f;
                // The south and north strips span the full ring width and the west and east strips
                // only the opening's depth, so the four quads never overlap.
                Quad(x0, x1, z0, r.z0);
                Quad(x0, x1, r.z1, z1);
                Quad(x0, r.x0, r.z0, r.z1);
                Quad(r.x1, x1, r.z0, r.z1);
            }
            EmitMesh(root, "ParkStationApron", V, I, Textured(Mat("ParkApron", 0xB8AA91, 0.98f, 0f), GravelTexture()), owned, false);
            Debug.Log($"[SWING] park · {_openings.Count} subway opening(s) inside the park · " +
                "ground punched, paths clipped, apron laid");
        }

        /// <summary>
        /// Registers a material with its day colour and strength for SetNight and returns it
        /// unchanged; a null material is passed through without being registered.
        /// </summary>
        private static Material NightGreen(Material m, int dayRgb, float strength)
        {
            if (m) _nightGreens.Add(new NightSurface { m = m, day = Rgb(dayRgb), k = strength });
            return m;
        }

        /// <summary>Wet ground gets darker and glossier.</summary>
        public static void SetWet(float wet)
        {
            // Changes under 0.01 are ignored; other values are clamped to 0..1 and the current
            // night tint is reapplied with the new wetness.
            if (Mathf.Abs(wet - _wet) < 0.01f) return;
            _wet = Mathf.Clamp01(wet);
            SetNight(_night, _nightDim, _nightDesat);
        }

        /// <summary>
        /// Stores clamped values and rewrites the colour and glossiness of every registered
        /// material from its stored day colour, so repeated calls never compound.
        /// </summary>
        public static void SetNight(float night, float dim, float desaturate)
        {
            _night = Mathf.Clamp01(night);
            _nightDim = Mathf.Clamp01(dim);
            _nightDesat = Mathf.Clamp01(desaturate);
            for (int i = 0; i < _nightGreens.Count; i++)
            {
                NightSurface g = _nightGreens[i];
                if (!g.m) continue;
                // Per-material amount; leaves registered at 0.5 shift half as far as the ground.
                float amount = _night * g.k;
                Color day = g.day;
                // Rec. 709 luma weights; the colour is pulled toward its own grey by desaturate ×
                // amount.
                float luma = day.r * 0.2126f + day.g * 0.7152f + day.b * 0.0722f;
                Color color = Color.Lerp(day, new Color(luma, luma, luma), _nightDesat * amount);
                // Example: night 1, dim 0.45, dry gives light 0.55; fully wet multiplies that by
                // 0.72, giving 0.396.
                float light = Mathf.Lerp(1f, 1f - _nightDim, amount) * Mathf.Lerp(1f, 0.72f, _wet);
                color = new Color(color.r * light, color.g * light, color.b * light, 1f);
                // Glossiness runs from 0 dry to 0.5 fully wet, replacing the value Mat set from
                // roughness.
                if (g.m.HasProperty("_Glossiness")) g.m.SetFloat("_Glossiness", 0.5f * _wet);
                if (g.m.HasProperty("_Color")) g.m.SetColor("_Color", color);
                if (g.m.HasProperty("_BaseColor")) g.m.SetColor("_BaseColor", color);
            }
        }

        // ---------- Paths: loop + sinuous crosswalks + mall ----------
        /// <summary>One park path: its width, kind and polyline.</summary>
        private sealed class Path
        {
            /// <summary>
            /// Full width in metres; half of it sets the ribbon offset, the raster reach and the
            /// pond clearance.
            /// </summary>
            public float width;
            /// <summary>"loop", "mall", "cross", "foot" — drives the per-kind gaps.</summary>
            public string tag;
            /// <summary>
            /// Polyline in place-frame metres, with x in Vector2.x and z in Vector2.y.
            /// </summary>
            public List<Vector2> pts = new List<Vector2>();
        }

        /// <summary>
        /// Path list kept after BuildPaths for BuildSurfaceRaster.
        /// </summary>
        private static readonly List<Path> _rasterPaths = new List<Path>();

        /// <summary>
        /// Full widths in metres for the loop, the crosswalks and the mall.
        /// </summary>
        private const float LoopWidth = 22f, CrossWidth = 17f, GuideWidth = 34f;

        /// <summary>
        /// A lawn: centre, full width and depth in metres, and two random phases that shift its
        /// outline wobble.
        /// </summary>
        private struct Lawn
        {
            public float x, z, w, d, p1, p2;

            /// <summary>
            /// Radius multiplier at angle a in normalised space, between 0.65 and 1.35.
            /// </summary>
            public float R(float a) =>
                1f + 0.22f * Mathf.Sin(a * 2f + p1) + 0.13f * Mathf.Sin(a * 3f - p2);

            /// <summary>Whether a point lies inside the lawn's wavy outline.</summary>
            public bool Contains(float px, float pz)
            {
                float dx = (px - x) / (w * 0.5f), dz = (pz - z) / (d * 0.5f);
                float dist = Mathf.Sqrt(dx * dx + dz * dz);
                // The exact centre is accepted directly because Atan2 has no bearing there.
                if (dist < 1e-4f) return true;
                return dist < R(Mathf.Atan2(dz, dx));
            }
        }

        /// <summary>
        /// A registered material with its day colour and tint strength k.
        /// </summary>
        private struct NightSurface
        {
            public Material m;
            public Color day;
            public float k;
        }

        /// <summary>
        /// A tree spot: position, trunk height, size factor and crown kind 0, 1 or 2.
        /// </summary>
        private struct Spot
        {
            public float x, z, h, s;
            public int k;
        }

        public static float PondWaterAboveTop => 0.32544377f;

        /// <summary>
        /// Water material created by BuildPond.
        /// </summary>
        public static Material PondWater { get; private set; }

        /// <summary>
        /// Polylines of every path except footpaths, after the pond detour; replaced on each build.
        /// </summary>
        public static List<List<Vector2>> ParkPaths { get; private set; } = new List<List<Vector2>>();
        /// <summary>
        /// Lamp post positions in place-frame metres, in the same order as the lamp indices used by
        /// FellLamp and the globe ranges.
        /// </summary>
        public static List<Vector2> LampPositions { get; private set; } = new List<Vector2>();

        /// <summary>
        /// Builds the loop, the mall, three crosswalks and five random footpaths, bends each around
        /// the pond, merges them into one gravel mesh with a collider, and hands out the point and
        /// path lists the later builders need.
        /// </summary>
        private static void BuildPaths(Transform root, ref SwingSeededRng rng, float pathY,
            List<Mesh> owned,
            out List<Vector2> allPts, out float mallX, out float mallZ0, out float mallZ1,
            out List<Path> outPaths)
        {
            var paths = new List<Path>();
            // Samples fn at n + 1 evenly spaced t from 0 to 1 inclusive.
            void P(System.Func<float, Vector2> fn, int n, float width, string tag)
            {
                var p = new Path { width = width, tag = tag };
                for (int i = 0; i <= n; i++) p.pts.Add(fn(i / (float)n));
                paths.Add(p);
            }

            // A wobbly ellipse with semi-axes of 0.33 of the width and 0.41 of the depth. t = 0
            // and t = 1 give the same point, so the 97 samples close the loop.
            P(t => { float u = t * Mathf.PI * 2f;
                return new Vector2(_cx + _w * 0.33f * Mathf.Sin(u) * (1f + 0.11f * Mathf.Sin(3f * u + 0.7f)),
                    _cz + _d * 0.41f * Mathf.Cos(u) * (1f + 0.05f * Mathf.Cos(2f * u))); },
                96, LoopWidth, "loop");

            // The mall is a straight north-south line at x = cx - 0.1 w, running from 0.3 d south
            // of centre to 0.04 d south of centre.
            mallZ0 = _cz - _d * 0.3f;
            mallZ1 = _cz - _d * 0.04f;
            mallX = _cx - _w * 0.10f;
            // Out parameters cannot be captured by a lambda, so plain local copies are used inside
            // it.
            float mx = mallX, mz0 = mallZ0, mz1 = mallZ1;
            P(t => new Vector2(mx, Mathf.Lerp(mz0, mz1, t)), 24, GuideWidth, "mall");

            // Sinuous crosswalks.
            foreach ((float D, float amplitude) in new[] { (-0.34f, 26f), (-0.02f, -30f), (0.3f, 22f) })
            {
                float d = D, amp = amplitude;   // closure each iteration
                // Each crosswalk runs from 18 m inside the west edge to 18 m inside the east edge
                // at its own z offset, bowed by sin(πt) × amp, so the full bend is reached halfway
                // across.
                P(t => new Vector2(_x0 + 18f + (_w - 36f) * t, _cz + _d * d + Mathf.Sin(Mathf.PI * t) * amp),
                    28, CrossWidth, "cross");
            }

            // Random footpaths.
            for (int i = 0; i < 5; i++)
            {
                // Three draws per footpath: the start z, which falls between 120 m inside the
                // south edge and 120 m inside the north edge; the length, 220 to 740 m; and the
                // wave. A fourth draw picks north or south.
                float r0 = rng.Next01(), r1 = rng.Next01(), r2 = rng.Next01();
                float amp = _w * (0.14f + r2 * 0.13f);
                float zA = _z0 + 120f + r0 * (_d - 240f), zB = zA + (220f + r1 * 520f) * (rng.Next01() < 0.5f ? -1f : 1f);
                P(t => new Vector2(_cx + Mathf.Sin(t * Mathf.PI * (1.1f + r1) + r0 * 6f) * amp + (r2 - 0.5f) * _w * 0.16f,
                    zA + (zB - zA) * t), 22, 12f, "foot");
            }

            // Path/pond clearance
            foreach (Path p in paths) DetourPond(p.pts, p.width * 0.5f);

            // One gravel mesh for all paths.
            var pv = new List<Vector3>();
            var pi = new List<int>();
            // Turns each polyline into a ribbon of two vertices per point, offset half a width to
            // either side.
            foreach (Path p in paths)
            {
                int b = pv.Count, c = p.pts.Count;
                float hw = p.width * 0.5f;
                for (int i = 0; i < c; i++)
                {
                    Vector2 pt = p.pts[i];
                    // Central-difference tangent from the previous to the next point; at the two
                    // ends it becomes one-sided.
                    Vector2 nt = p.pts[Mathf.Max(0, i - 1)];
                    Vector2 nn = p.pts[Mathf.Min(c - 1, i + 1)] - nt;
                    // A zero-length tangent falls back to +x so the offset stays finite.
                    float l = nn.magnitude; if (l < 1e-5f) nn = Vector2.right; else nn /= l;
                    // (nn.y, -nn.x) is perpendicular to the tangent, so the two vertices sit hw
                    // metres either side of the centreline.
                    pv.Add(new Vector3(pt.x + nn.y * hw, pathY, pt.y - nn.x * hw) / U);
                    pv.Add(new Vector3(pt.x - nn.y * hw, pathY, pt.y + nn.x * hw) / U);
                }
                // Vertices are kept for every point, but triangles over a subway opening are
                // dropped, so the index arithmetic b + i × 2 still holds.
                for (int i = 0; i < c - 1; i++)
                {
                    // No path surface over a subway opening.
                    if (SegmentOverOpening(p.pts[i], p.pts[i + 1], hw)) continue;
                    int b2 = b + i * 2;
                    pi.Add(b2); pi.Add(b2 + 1); pi.Add(b2 + 2);
                    pi.Add(b2 + 1); pi.Add(b2 + 3); pi.Add(b2 + 2);
                }
            }
            // All paths share one mesh and collider; it casts no shadow.
            EmitMesh(root, "ParkPaths", pv, pi, Textured(Mat("ParkPath", 0xB8AA91, 0.98f, 0f), GravelTexture()),
                owned, false, collide: true);
            // Refreshed here because BuildSurfaceRaster reads this list and not the local one.
            _rasterPaths.Clear(); _rasterPaths.AddRange(paths);
            // Every point of every path, used by BuildTrees to keep trees off paths.
            allPts = new List<Vector2>();
            foreach (Path p in paths) allPts.AddRange(p.pts);

            outPaths = paths;
            ParkPaths = new List<List<Vector2>>();
            // Footpaths are left out of the published path list.
            foreach (Path p in paths) if (p.tag != "foot") ParkPaths.Add(p.pts);
        }

        /// <summary>The pond is an ellipse (1.55:1 semi-axes) whose radius bulges
        /// as 1 + 0.30 sin(2t+0.6) + 0.15 sin(3t-1.2).</summary>
        private const float PondRx = 1.55f, PondRz = 1f;

        /// <summary>
        /// Radius at bearing a in normalised space; the multiplier stays within 1 ± 0.45. Example:
        /// a = 0 gives 1 + 0.3 sin 0.6 + 0.15 sin(-1.2) ≈ 1.03 r.
        /// </summary>
        private static float PondRadiusAt(float r, float a) =>
            r * (1f + 0.3f * Mathf.Sin(a * 2f + 0.6f) + 0.15f * Mathf.Sin(a * 3f - 1.2f));

        /// <summary>
        /// Pond placement depends only on the rectangle, so DetourPond and BuildPond compute the
        /// same pond; the base radius is 0.14 of the shorter park side.
        /// </summary>
        private static void PondPlace(out float x, out float z, out float r)
        {
            float d = Mathf.Min(_w, _d);
            x = _cx + _w * 0.19f;
            z = _cz + _d * 0.13f;
            r = d * 0.14f;
        }

        /// <summary>Bends each path around the pond, keeping it clear of the shore.</summary>
        private static void DetourPond(List<Vector2> pts, float halfWidth)
        {
            // Computed again here because BuildPaths runs before BuildPond stores the pond fields.
            PondPlace(out float px, out float pz, out float pr);
            // Clearance in metres from the shore to the path centreline: 4.8 + half width + 8,
            // which is 23.8 m for the 22 m loop.
            float clear = 4.8f + halfWidth + 8f;

            // Converts the metre clearance into normalised units along bearing a. At a = 0 it
            // divides by 1.55, so once x is stretched back the gap is still about clear metres.
            float Keep(float a) => PondRadiusAt(pr, a) + clear / Mathf.Sqrt(
                PondRx * PondRx * Mathf.Cos(a) * Mathf.Cos(a) + PondRz * PondRz * Mathf.Sin(a) * Mathf.Sin(a));
            float Bearing(Vector2 q) => Mathf.Atan2(q.y - pz, (q.x - px) / PondRx);
            bool Wet(Vector2 q)
            {
                float dx = (q.x - px) / PondRx, dz = q.y - pz;
                return Mathf.Sqrt(dx * dx + dz * dz) < Keep(Mathf.Atan2(dz, dx));
            }

            int n = pts.Count;
            var outPts = new List<Vector2>(n + 48);
            bool changed = false;
            // Keeps dry points and replaces each run of consecutive points that are too close to
            // the pond with an arc around it.
            for (int i = 0; i < n; i++)
            {
                if (!Wet(pts[i])) { outPts.Add(pts[i]); continue; }

                int j = i;
                while (j + 1 < n && Wet(pts[j + 1])) j++;
                changed = true;
                // Only runs with a dry point on both sides get an arc. A run touching the first or
                // last point is just dropped, shortening the path at that end.
                if (i > 0 && j < n - 1)
                {
                    float a0 = Bearing(pts[i - 1]), a1 = Bearing(pts[j + 1]);
                    // DeltaAngle gives the signed shortest turn in degrees, within ±180, so the
                    // arc goes around the near side of the pond.
                    float delta = Mathf.DeltaAngle(a0 * Mathf.Rad2Deg, a1 * Mathf.Rad2Deg) * Mathf.Deg2Rad;
                    // About one step per 18 units of arc length, at least two. Example: a quarter
                    // turn with Keep = 60 gives 1.571 × 60 × 1.3 / 18 ≈ 6.8, so 7 steps and 8
                    // points.
                    int steps = Mathf.Max(2, Mathf.CeilToInt(Mathf.Abs(delta) * Keep(a0) * 1.3f / 18f));
                    for (int s = 0; s <= steps; s++)
                    {
                        float a = a0 + delta * s / steps;
                        float r = Keep(a);
                        // Arc points lie exactly on the Keep radius, and Wet uses a strict
                        // comparison, so they count as dry.
                        outPts.Add(new Vector2(px + Mathf.Cos(a) * r * PondRx, pz + Mathf.Sin(a) * r));
                    }
                }
                // Resumes after the run.
                i = j;
            }
            // Lists with no wet point are left as they were.
            if (!changed) return;

            pts.Clear();
            pts.AddRange(outPts);
        }

        /// <summary>
        /// Builds the water surface as one triangle fan and rings it with 54 box stones, recording
        /// the pond for the run-time queries.
        /// </summary>
        private static void BuildPond(Transform root, ref SwingSeededRng rng, float waterY, List<Mesh> owned,
            out float pondX, out float pondZ, out float pondR)
        {
            PondPlace(out pondX, out pondZ, out pondR);
            // Stored before any mesh work, for IsInPond, PondEscape and PondWaterY.
            _pondX = pondX; _pondZ = pondZ; _pondR = pondR; _pondY = waterY;

            // One water face: a fan from the centre.
            var v = new List<Vector3>();
            var t = new List<int>();
            v.Add(new Vector3(pondX, waterY, pondZ) / U);
            for (int i = 0; i <= 54; i++)
            {
                // The loop runs i over 0..54 but divides by 54, so the last rim vertex repeats the
                // first at 2π and closes the fan.
                float u = i / 54f * Mathf.PI * 2f, r = PondRadiusAt(pondR, u);
                v.Add(new Vector3(pondX + Mathf.Cos(u) * r * PondRx, waterY,
                    pondZ + Mathf.Sin(u) * r) / U);
            }
            // Index 0 is the centre and rim vertex i sits at index i + 1, so triangle (0, i + 1,
            // i) joins neighbouring rim points; 54 triangles use indices 1..55.
            for (int i = 1; i <= 54; i++) { t.Add(0); t.Add(i + 1); t.Add(i); }
            PondWater = Textured(Mat("ParkWater", 0x3D7286, 0.24f, 0.16f), PondTexture());
            EmitMesh(root, "ParkPond", v, t, PondWater, owned, false);

            // Boundary: stones of random size around the pond.
            var rv = new List<Vector3>();
            var rt = new List<int>();
            // Stones are spaced evenly around the rim, 1.8 normalised units outside the shore.
            // Size s runs from 2.1 to 4.5. Each box is 1.3 s by 0.62 s by s, unrotated, and
            // centred 0.3 s above the top, so it sinks 0.01 s below it.
            for (int i = 0; i < 54; i++)
            {
                float u = i / 54f * Mathf.PI * 2f;
                float rr = PondRadiusAt(pondR, u) + 1.8f;
                float s = 2.1f + rng.Next01() * 2.4f;
                AddBox(rv, rt, new Vector3(pondX + Mathf.Cos(u) * rr * PondRx, _top + s * 0.3f,
                    pondZ + Mathf.Sin(u) * rr) / U, new Vector3(s * 1.3f, s * 0.62f, s) / U);
            }
            // The rim casts shadows and has a collider.
            EmitMesh(root, "ParkPondRim", rv, rt, Mat("ParkRim", 0x8D8578, 0.95f, 0f), owned, true, true);
        }

        /// <summary>
        /// Creates three lawns at fixed fractions of the park with random outline phases, draws
        /// them as one mesh without a collider, adds a separate collider mesh that leaves out
        /// triangles over subway openings, and keeps the lawns for the raster.
        /// </summary>
        private static List<Lawn> BuildLawns(Transform root, float lawnY, ref SwingSeededRng rng, List<Mesh> owned)
        {
            var lawns = new List<Lawn>
            {
                new Lawn { x = _cx - _w * 0.22f, z = _cz - _d * 0.36f, w = _w * 0.4f, d = _d * 0.16f },
                new Lawn { x = _cx + _w * 0.16f, z = _cz - _d * 0.14f, w = _w * 0.46f, d = _d * 0.19f },
                new Lawn { x = _cx - _w * 0.14f, z = _cz + _d * 0.3f, w = _w * 0.52f, d = _d * 0.2f },
            };
            for (int i = 0; i < lawns.Count; i++)
            {
                // Lawn is a struct, so the edited copy must be written back or the phases would be
                // lost.
                Lawn L = lawns[i];
                L.p1 = rng.Next01() * Mathf.PI * 2f;
                L.p2 = rng.Next01() * Mathf.PI * 2f;
                lawns[i] = L;
            }

            var v = new List<Vector3>();
            var t = new List<int>();
            foreach (Lawn L in lawns)
            {
                int b = v.Count;
                v.Add(new Vector3(L.x, lawnY, L.z) / U);
                // 49 rim vertices per lawn, the last repeating the first, so the 48 fan triangles
                // close the outline.
                for (int k = 0; k <= 48; k++)
                {
                    float a = k / 48f * Mathf.PI * 2f, r = L.R(a);
                    v.Add(new Vector3(L.x + Mathf.Cos(a) * L.w * 0.5f * r, lawnY,
                        L.z + Mathf.Sin(a) * L.d * 0.5f * r) / U);
                }
                for (int k = 1; k <= 48; k++) { t.Add(b); t.Add(b + k + 1); t.Add(b + k); }
            }
            EmitMesh(root, "ParkLawns", v, t, NightGreen(Textured(Mat("ParkLawn", 0x6A9A4C, 1f, 0f), MownTexture()),
                0x6A9A4C, 1f), owned, false, false);

            // The lawn collider leaves out every triangle over a subway opening.
            var solid = new List<int>(t.Count);
            // Bounding-box test per triangle in metres; any triangle whose box overlaps an opening
            // is left out of the collider.
            for (int i = 0; i < t.Count; i += 3)
            {
                // Vertices were stored in scene units, so they are multiplied by U to compare them
                // with the metre-based openings.
                Vector3 pa = v[t[i]] * U, pb = v[t[i + 1]] * U, pc = v[t[i + 2]] * U;
                float minX = Mathf.Min(pa.x, Mathf.Min(pb.x, pc.x)), maxX = Mathf.Max(pa.x, Mathf.Max(pb.x, pc.x));
                float minZ = Mathf.Min(pa.z, Mathf.Min(pb.z, pc.z)), maxZ = Mathf.Max(pa.z, Mathf.Max(pb.z, pc.z));
                bool over = false;
                for (int o = 0; o < _openings.Count && !over; o++)
                {
                    SwingSubway.Rect2 r = _openings[o];
                    over = r.x1 > minX && r.x0 < maxX && r.z1 > minZ && r.z0 < maxZ;
                }
                if (!over) { solid.Add(t[i]); solid.Add(t[i + 1]); solid.Add(t[i + 2]); }
            }
            // The collider mesh reuses the full vertex list with only the kept triangles and has
            // no renderer. No collider is made when every triangle was removed.
            if (solid.Count > 0)
            {
                var mesh = new Mesh { name = "ParkLawnsCollider", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                mesh.SetVertices(v);
                mesh.SetTriangles(solid, 0);
                mesh.RecalculateBounds();
                owned?.Add(mesh);
                var go = new GameObject("ParkLawnsCollider");
                go.transform.SetParent(root, false);
                go.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            // The raster reads this list later, so it must be set before BuildSurfaceRaster.
            _rasterLawns = lawns;
            return lawns;
        }

        /// <summary>
        /// Rings the park 2 m inside its edges with wall segments of about 46 m, adding a taller
        /// square pier at every fourth segment, all in one shadowed mesh with a collider.
        /// </summary>
        private static void BuildWall(Transform root, List<Mesh> owned)
        {
            const float WallH = 3.4f, CapH = WallH + 2.2f;
            var V = new List<Vector3>();
            var I = new List<int>();
            var caps = new List<Vector2>();
            void Run(float ax, float az, float bx, float bz)
            {
                float len = Mathf.Sqrt((bx - ax) * (bx - ax) + (bz - az) * (bz - az));
                // Example: a 400 m run gives RoundToInt(8.7) = 9 segments of 44.4 m.
                int n = Mathf.Max(1, Mathf.RoundToInt(len / 46f));
                for (int s = 0; s < n; s++)
                {
                    float f = (s + 0.5f) / n;
                    float x = ax + (bx - ax) * f, z = az + (bz - az) * f;
                    // Runs are axis-aligned: the box spans one segment along the run and is 3.4 m
                    // thick across it.
                    float sx = Mathf.Abs(bx - ax) > 0.01f ? len / n : 3.4f;
                    float sz = Mathf.Abs(bz - az) > 0.01f ? len / n : 3.4f;
                    // Centred at WallH/2 - 0.4, so each segment sinks 0.4 m below the park top.
                    AddBox(V, I, new Vector3(x, _top + WallH * 0.5f - 0.4f, z) / U, new Vector3(sx, WallH, sz) / U);
                    // Piers go at segments 0, 4, 8 and so on, centred on those segments.
                    if (s % 4 == 0) caps.Add(new Vector2(x, z));
                }
            }
            // South and north runs span the full width; west and east runs overlap them at the
            // corners.
            Run(_x0 + 2f, _z0 + 2f, _x1 - 2f, _z0 + 2f);
            Run(_x0 + 2f, _z1 - 2f, _x1 - 2f, _z1 - 2f);
            Run(_x0 + 2f, _z0 + 2f, _x0 + 2f, _z1 - 2f);
            Run(_x1 - 2f, _z0 + 2f, _x1 - 2f, _z1 - 2f);
            foreach (Vector2 c in caps)
                AddBox(V, I, new Vector3(c.x, _top + CapH * 0.5f - 0.4f, c.y) / U, new Vector3(5.6f, CapH, 5.6f) / U);
            EmitMesh(root, "ParkWall", V, I, Mat("ParkWall", 0x7E7669, 0.96f, 0f), owned, true, true);
        }

        /// <summary>
        /// Scatters trees at random away from paths, the pond, lawns, the edges and keep-clear
        /// areas, adds four rows along the mall, drops any tree near a subway opening, and emits
        /// one trunk mesh plus one crown mesh per crown kind.
        /// </summary>
        private static void BuildTrees(Transform root, ref SwingSeededRng rng, List<Vector2> pathPts,
            List<Lawn> lawns, float pondX, float pondZ, float pondR, float mallX, float mallZ0, float mallZ1,
            List<Mesh> owned)
        {
            // Distance is measured to the path points only, not to the segments between them.
            bool NearPath(float x, float z, float reach)
            {
                float r2 = reach * reach;
                for (int i = 0; i < pathPts.Count; i++)
                {
                    float dx = x - pathPts[i].x, dz = z - pathPts[i].y;
                    if (dx * dx + dz * dz < r2) return true;
                }
                return false;
            }
            // Uses a margin of 9 normalised units beyond the shore.
            bool InPond(float x, float z)
            {
                float ex = (x - pondX) / PondRx, ez = z - pondZ;
                return Mathf.Sqrt(ex * ex + ez * ez) < PondRadiusAt(pondR, Mathf.Atan2(ez, ex)) + 9f;
            }
            bool OnLawn(float x, float z)
            {
                foreach (Lawn L in lawns)
                    if (L.Contains(x, z)) return true;
                return false;
            }

            var spots = new List<Spot>(460);
            // At most 620 attempts, stopping at 430 trees; rejected attempts count toward the
            // limit.
            for (int tries = 0; tries < 620 && spots.Count < 430; tries++)
            {
                float x = _x0 + 30f + rng.Next01() * (_w - 60f);
                float z = _z0 + 30f + rng.Next01() * (_d - 60f);
                if (NearPath(x, z, 17f) || InPond(x, z) || OnLawn(x, z) || SwingAlleyCourse.ParkKeepClear(x, z)) continue;
                if (Mathf.Abs(x - _x0) < 14f || Mathf.Abs(x - _x1) < 14f || Mathf.Abs(z - _z0) < 14f || Mathf.Abs(z - _z1) < 14f) continue;
                spots.Add(new Spot
                {
                    x = x, z = z,
                    h = 30f + rng.Next01() * 26f,
                    s = 0.85f + rng.Next01() * 0.42f,
                    k = (int)(rng.Next01() * 3f) % 3
                });
            }

            // Two rows of trees on each side of the mall.
            foreach (int side in new[] { -1, 1 })
                foreach (float off in new[] { 26f, 44f })
                {
                    // Rows at ±26 m and ±44 m from the mall centreline, each with n + 1 trees
                    // about 46 m apart from mallZ0 to mallZ1, all crown kind 1.
                    int n = Mathf.RoundToInt((mallZ1 - mallZ0) / 46f);
                    for (int i = 0; i <= n; i++)
                    {
                        var spot = new Spot
                        {
                            x = mallX + side * off,
                            z = mallZ0 + (mallZ1 - mallZ0) * (i / (float)n),
                            h = 46f + rng.Next01() * 8f,
                            s = 1.02f + rng.Next01() * 0.14f,
                            k = 1
                        };
                        // Mall rows skip the path, pond and lawn checks; only keep-clear areas
                        // drop a tree.
                        if (!SwingAlleyCourse.ParkKeepClear(spot.x, spot.z)) spots.Add(spot);
                    }
                }

            // Removes every tree within 26 m of an opening, including mall-row trees.
            if (_openings.Count > 0)
                spots.RemoveAll(q => NearOpening(q.x, q.z, 26f));

            var trunkV = new List<Vector3>();
            var trunkT = new List<int>();
            // One crown list per kind, so each kind gets its own leaf material.
            var crownV = new List<List<Vector3>> { new List<Vector3>(), new List<Vector3>(), new List<Vector3>() };
            var crownT = new List<List<int>> { new List<int>(), new List<int>(), new List<int>() };
            foreach (Spot w in spots)
            {
                // Trunks start at height 0, not at _top, and taper from 2.5 s to 1.5 s radius with
                // 6 sides.
                AddTaper(trunkV, trunkT, new Vector3(w.x, 0f, w.z) / U, new Vector3(w.x, w.h, w.z) / U,
                    2.5f * w.s / U, 1.5f * w.s / U, 6);
                SwingWalkBlockers.Round(FurnitureBlocker, w.x, 0f, w.z, 2.5f * w.s, w.h);
                // Example: kind 1, s = 1, h = 50 gives crown radius 11, centre height 50 + 6.05 =
                // 56.05, height 13.64, so AddIco is stretched by 1.24.
                float r = (w.k == 0 ? 15f : w.k == 1 ? 11f : 9f) * w.s;
                float y = w.h + (w.k == 2 ? r * 0.9f : r * 0.55f);
                float tall = w.k == 0 ? r * 0.86f : w.k == 1 ? r * 1.24f : r * 1.5f;
                // One yaw is drawn per tree even though the crown kind decides how it is used, so
                // the random sequence does not depend on the kind.
                float yaw = rng.Next01() * Mathf.PI * 2f;
                if (w.k == 2)
                    AddConifer(crownV[2], crownT[2], new Vector3(w.x, y - tall * 0.5f, w.z) / U, r / U, tall / U, 8, yaw);
                else
                    AddIco(crownV[w.k], crownT[w.k], new Vector3(w.x, y, w.z) / U, r / U, tall / r, yaw);
            }
            // Trunks collide but cast no shadow; crowns cast shadows but do not collide.
            EmitMesh(root, "ParkTrunks", trunkV, trunkT, Mat("ParkTrunk", 0x67513D, 1f, 0f), owned, false, true);
            int[] leaf = { 0x416D3D, 0x4D7A43, 0x5A874A };
            for (int i = 0; i < 3; i++)
                EmitMesh(root, $"ParkCrowns{i}", crownV[i], crownT[i],
                    NightGreen(Mat($"ParkLeaf{i}", leaf[i], 1f, 0f), leaf[i], 0.5f), owned, true, false);
        }

        /// <summary>
        /// Walks each non-footpath at a fixed spacing per kind and places a bench, sometimes a bin,
        /// and sometimes a lamp at each stop. It emits benches and bins through
        /// SwingStreetFurniture and batches lamp posts and globes into meshes that can be cut per
        /// lamp.
        /// </summary>
        private static void BuildFurniture(Transform root, ref SwingSeededRng rng,
            List<Path> paths, float pondX, float pondZ, float pondR, List<Mesh> owned)
        {
            bool InPond(float x, float z)
            {
                float ex = (x - pondX) / PondRx, ez = z - pondZ;
                return Mathf.Sqrt(ex * ex + ez * ez) < PondRadiusAt(pondR, Mathf.Atan2(ez, ex)) + 9f;
            }

            var benches = new List<(Vector2 p, float rot)>();
            var lamps = new List<Vector2>();
            var bins = new List<Vector2>();
            foreach (Path p in paths)
            {
                if (p.tag == "foot") continue;
                // Spacing between stops in metres: 30 on the mall, 58 on the loop, 74 on
                // crosswalks.
                float sp = p.tag == "mall" ? 30f : p.tag == "loop" ? 58f : 74f;
                // Starts huge so the end of the first segment is always a stop.
                float acc = 1e9f;
                for (int i = 1; i < p.pts.Count; i++)
                {
                    Vector2 a = p.pts[i - 1], b = p.pts[i];
                    acc += Vector2.Distance(a, b);
                    if (acc < sp) continue;
                    // Reset after each stop, so distance is counted from that stop's segment end.
                    acc = 0f;

                    Vector2 d = b - a; float l = d.magnitude; if (l < 1e-5f) continue; d /= l;
                    // Mall stops get a bench on both sides; other paths get one side chosen at
                    // random per stop.
                    foreach (float side in p.tag == "mall" ? new[] { -1f, 1f } : new[] { rng.Next01() < 0.5f ? -1f : 1f })
                    {
                        // Benches stand 5.5 m beyond the path edge.
                        float off = p.width * 0.5f + 5.5f;
                        // (d.y, -d.x) is the right-hand normal of the segment direction; side
                        // flips it.
                        float spx = b.x + d.y * off * side, spz = b.y - d.x * off * side;
                        if (InPond(spx, spz)) continue;
                        // Don't stand furniture on a subway opening.
                        if (NearOpening(spx, spz, 14f)) continue;
                        if (SwingAlleyCourse.ParkKeepClear(spx, spz)) continue;
                        // Keeps furniture 12 m inside the park rectangle.
                        if (spx < _x0 + 12f || spx > _x1 - 12f || spz < _z0 + 12f || spz > _z1 - 12f) continue;
                        // Angle that turns the bench to face the path.
                        float rot = Mathf.Atan2(-d.y * side, d.x * side);   // toward the path
                        benches.Add((new Vector2(spx, spz), rot));
                        // A bin beside some benches.
                        if (rng.Next01() < 0.34f)
                        {
                            // The bin stands 7.5 m further along the path direction from its
                            // bench.
                            float bx = spx + d.x * 7.5f, bz = spz + d.y * 7.5f;
                            if (NearOpening(bx, bz, 14f)) continue;
                            if (SwingAlleyCourse.ParkKeepClear(bx, bz)) continue;
                            bins.Add(new Vector2(bx, bz));
                        }
                    }
                    // Lamps
                    if (rng.Next01() < 0.62f)
                    {
                        float side = rng.Next01() < 0.5f ? -1f : 1f;
                        // Lamps stand 3.2 m beyond the path edge, closer to it than benches.
                        float off = p.width * 0.5f + 3.2f;
                        float lx = b.x + d.y * off * side, lz = b.y - d.x * off * side;
                        if (InPond(lx, lz)) continue;
                        if (NearOpening(lx, lz, 14f)) continue;
                        if (SwingAlleyCourse.ParkKeepClear(lx, lz)) continue;
                        lamps.Add(new Vector2(lx, lz));
                    }
                }
            }

            // Benches and bins are recorded between Begin and Emit for the park source.
            SwingStreetFurniture.Begin(SwingStreetFurniture.Source.Park, root);
            Material slat = Mat("ParkSlat", 0x6B4A2F, 0.9f, 0f), iron = Mat("ParkIron", 0x22262A, 0.62f, 0.42f);
            foreach ((Vector2 p, float rot) in benches)
            {
                // L maps bench-local offsets (lx along the seat, lz front to back, ly up) to scene
                // units, rotated by rot and raised from _top.
                float c = Mathf.Cos(rot), sn = Mathf.Sin(rot);
                Vector3 L(float lx, float ly, float lz) => new Vector3(
                    p.x + lx * c + lz * sn, _top + ly, p.y - lx * sn + lz * c) / U;
                float rd = rot * Mathf.Rad2Deg;
                Vector3 food = new Vector3(p.x, _top, p.y) / U;
                SwingStreetFurniture.Spot(SwingStreetFurniture.Source.Park, null, food);
                SwingStreetFurniture.Prop(SwingStreetProp.Kind.Bench, "ParkBench", food, rd, 60f, 0.95f, false);
                SwingStreetFurniture.Burns(SwingBreakable.Stuff.Wood, null);
                // Seat top slab 4.3 m up; the back sits 6.4 m up and 1.9 m behind the seat centre.
                SwingStreetFurniture.Rounded("Seat", slat, L(0f, 4.3f, 0f), new Vector3(13, 0.9f, 4.6f) / U, rd, true);
                SwingStreetFurniture.Rounded("Back", slat, L(0f, 6.4f, -1.9f), new Vector3(13, 4.4f, 0.8f) / U, rd, true);
                SwingStreetFurniture.Rounded("Leg", iron, L(-5.6f, 2.15f, 0f), new Vector3(1.1f, 4.3f, 4.4f) / U, rd, true);
                SwingStreetFurniture.Rounded("Leg", iron, L(5.6f, 2.15f, 0f), new Vector3(1.1f, 4.3f, 4.4f) / U, rd, true);
                // Walking blocker: park bench 13 x 4.6 m.
                SwingWalkBlockers.BoxMetres(FurnitureBlocker, new Vector3(p.x, _top + 4.3f, p.y) / U,
                    new Vector3(13f, 8.6f, 4.6f) / U, rot * Mathf.Rad2Deg);
            }
            foreach (Vector2 p in bins)
            {
                Vector3 food = new Vector3(p.x, _top, p.y) / U;
                SwingStreetFurniture.Spot(SwingStreetFurniture.Source.Park, null, food);
                SwingStreetFurniture.Prop(SwingStreetProp.Kind.TrashCan, "ParkBin", food, 0f, 18f, 0.34023666f, false);
                SwingStreetFurniture.Taper("Bin", iron, food, 0.34023666f, 0.28106508f, 0.9171597f);
                // Bin blocker: radius 2.3 m, height 6.2 m.
                SwingWalkBlockers.Round(FurnitureBlocker, p.x, _top, p.y,
                    2.3f, 6.2f);
            }
            SwingStreetFurniture.Emit(SwingStreetFurniture.Source.Park);

            // Lamp posts and globes, each batched into one mesh with per-lamp vertex ranges.
            var headV = new List<Vector3>();
            var headT = new List<int>();
            // First vertex of each lamp's piece plus a final end entry, so lamp k spans [v0[k],
            // v0[k + 1]).
            var headV0 = new List<int>(lamps.Count + 1);
            var postV = new List<Vector3>(lamps.Count * 14);
            var postT = new List<int>(lamps.Count * 42);
            var postV0 = new List<int>(lamps.Count + 1);
            foreach (Vector2 p in lamps)
            {
                postV0.Add(postV.Count);
                // A 7-sided taper adds 14 vertices and 42 indices, matching the reserved
                // capacities.
                AddTaper(postV, postT, new Vector3(p.x, _top, p.y) / U, new Vector3(p.x, _top + LampPostH, p.y) / U,
                    LampPostR / U, LampPostTopR / U, 7);
                headV0.Add(headV.Count);
                // Globes are unstretched icosahedra centred at LampGlobeY above the park top.
                AddIco(headV, headT, new Vector3(p.x, _top + LampGlobeY, p.y) / U, LampGlobeR / U, 1f, 0f);
            }
            // End entries closing the last lamp's range.
            postV0.Add(postV.Count);
            headV0.Add(headV.Count);

            Transform postHolder = new GameObject("ParkLampPosts~nomerge").transform;
            postHolder.SetParent(root, false);
            // Posts cast shadows and get a collider, which CookPosts later rebuilds as lamps fall
            // and stand.
            EmitMesh(postHolder, "ParkLampPosts", postV, postT, iron, owned, true, true);
            Material glass = Mat("ParkLampGlass", 0xFFE9B4, 0.42f, 0f);
            glass.EnableKeyword("_EMISSION");
            glass.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            glass.SetColor("_EmissionColor", Rgb(0xFFCF72) * 0.6f);
            Transform headHolder = new GameObject("ParkLampHeads~nomerge").transform;
            headHolder.SetParent(root, false);
            EmitMesh(headHolder, "ParkLampHeads", headV, headT, glass, owned, false, false);
            // The dark globe mesh has the same vertices and triangles as the lit one;
            // BindLampHeads hides every globe in it at first.
            EmitMesh(headHolder, "ParkLampHeadsDark", headV, headT, Mat("ParkLampGlassDark", 0xFFE9B4, 0.42f, 0f), owned, false, false);
            // Binding finds the meshes by child name, so those names must match the EmitMesh
            // calls. With no lamps, EmitMesh creates nothing and binding leaves its state cleared.
            BindLampHeads(headHolder, headV0);
            BindLampPosts(postHolder, postV0, lamps);
            LampPositions = lamps;
        }

        private static bool[] _postFelled;
        private static Vector3[] _postFoot;
        private static int _postsStanding;
        private static Mesh _postMesh;
        private static MeshCollider _postCol;
        private static Material _postMat;
        /// <summary>
        /// _postRest holds the original post vertices; _postLive is the edited copy uploaded to the
        /// mesh.
        /// </summary>
        private static Vector3[] _postRest, _postLive;
        private static int[] _postTris, _postV0;
        /// <summary>The globes: one lit and one dark batched mesh; a globe is hidden
        /// in one of them by collapsing its vertices.</summary>
        private static Vector3[] _headRest, _headLitV, _headDarkV;
        private static int[] _headV0;                 // first vertex of each lamp's globe, plus an end
        private static Mesh _headLit;
        private static Mesh _headDark;
        /// <summary>
        /// Saved from the lit mesh and reapplied after every upload, so collapsed globes do not
        /// shrink the bounds.
        /// </summary>
        private static Bounds _headBounds;
        /// <summary>
        /// Set by globe edits; FlushLampHeads uploads once and clears it.
        /// </summary>
        private static bool _headDirty;
        private static bool[] _headFelled;
        private static int[] _headTris;
        private static Material _headDarkMat;

        /// <summary>
        /// Clears all globe state, then binds to the two batched globe meshes, keeps their original
        /// vertices, and hides every globe in the dark mesh so each lamp starts lit.
        /// </summary>
        private static void BindLampHeads(Transform holder, List<int> headV0)
        {
            _headDark = null;
            _headLit = null;
            _headV0 = null;
            _headDirty = false;
            _headTris = null;
            _headDarkMat = null;
            _headFelled = null;
            Transform lit = holder.Find("ParkLampHeads");
            Transform dark = holder.Find("ParkLampHeadsDark");
            // Needs both meshes and at least one lamp, which means two range entries.
            if (lit == null || dark == null || headV0.Count < 2) return;
            _headLit = lit.GetComponent<MeshFilter>().sharedMesh;
            _headDark = dark.GetComponent<MeshFilter>().sharedMesh;
            if (_headLit == null || _headDark == null)
            {
                _headDark = null;
                _headLit = null;
                return;
            }
            _headRest = _headLit.vertices;
            // Separate copies, so each mesh's globes can be hidden independently.
            _headLitV = (Vector3[])_headRest.Clone();
            _headDarkV = (Vector3[])_headRest.Clone();
            _headBounds = _headLit.bounds;
            _headV0 = headV0.ToArray();
            _headTris = _headLit.triangles;
            MeshRenderer darkRenderer = dark.GetComponent<MeshRenderer>();
            _headDarkMat = darkRenderer != null ? darkRenderer.sharedMaterial : null;
            _headFelled = new bool[_headV0.Length - 1];
            for (int k = 0; k + 1 < _headV0.Length; k++) Show(_headDarkV, k, false);
            _headDark.SetVertices(_headDarkV);
            _headDark.bounds = _headBounds;
        }

        /// <summary>
        /// Shows globe k in the dark mesh or the lit mesh and hides it in the other. Several calls
        /// can be batched before one FlushLampHeads. Out-of-range or fallen lamps are ignored.
        /// </summary>
        public static void LampHeadDark(int k, bool dark)
        {
            if (_headV0 == null || k < 0 || k + 1 >= _headV0.Length) return;
            if (_headFelled != null && _headFelled[k]) return;
            Show(_headLitV, k, !dark);
            Show(_headDarkV, k, dark);
            _headDirty = true;
        }

        /// <summary>
        /// Uploads both edited vertex arrays only when something changed, restoring the saved
        /// bounds each time.
        /// </summary>
        public static void FlushLampHeads()
        {
            if (!_headDirty) return;
            _headDirty = false;
            if (_headLit)
            {
                _headLit.SetVertices(_headLitV);
                _headLit.bounds = _headBounds;
            }
            if (_headDark)
            {
                _headDark.SetVertices(_headDarkV);
                _headDark.bounds = _headBounds;
            }
        }

        /// <summary>
        /// Clears park posts from SwingLampImpacts and the local post state, then binds to the
        /// batched post mesh and registers each lamp's foot, index and collider. It stops early
        /// when the mesh is missing or the range count does not match the lamp count.
        /// </summary>
        private static void BindLampPosts(Transform holder, List<int> postV0, List<Vector2> lamps)
        {
            SwingLampImpacts.ClearPosts(SwingLampImpacts.PostKind.Park);
            _postMesh = null;
            _postCol = null;
            _postMat = null;
            _postV0 = null;
            _postFelled = null;
            _postsStanding = 0;
            Transform posts = holder.Find("ParkLampPosts");
            if (posts == null || postV0.Count != lamps.Count + 1) return;
            _postMesh = posts.GetComponent<MeshFilter>().sharedMesh;
            if (_postMesh == null) return;
            _postCol = posts.GetComponent<MeshCollider>();
            MeshRenderer r = posts.GetComponent<MeshRenderer>();
            _postMat = r != null ? r.sharedMaterial : null;
            _postRest = _postMesh.vertices;
            _postLive = (Vector3[])_postRest.Clone();
            _postTris = _postMesh.triangles;
            _postV0 = postV0.ToArray();
            _postFelled = new bool[lamps.Count];
            _postFoot = new Vector3[lamps.Count];
            _postsStanding = lamps.Count;
            for (int k = 0; k < lamps.Count; k++)
            {
                _postFoot[k] = new Vector3(lamps[k].x, _top, lamps[k].y);
                SwingLampImpacts.AddPost(SwingLampImpacts.PostKind.Park, _postFoot[k], 0.95f,
                    LampGlobeY + LampGlobeR, k, _postCol);
            }
        }

        /// <summary>Knocks lamp k down: its column and globe are cut out of the
        /// batched meshes and a falling piece is spawned.</summary>
        public static void FellLamp(int k, float nx, float nz, float speed)
        {
            // Returns early for unbound, out-of-range or already fallen lamps, so a lamp falls at
            // most once until StandLamps.
            if (_postMesh == null || _postFelled == null || k < 0 || k >= _postFelled.Length || _postFelled[k]) return;
            _postFelled[k] = true;  _postsStanding--;

            // Foot position in scene units.
            UnityEngine.Vector3 foot = _postFoot[k] / U;
            int v0 = _postV0[k], v1 = _postV0[k + 1];
            // The falling piece is sliced from the rest vertices, so it has the full column even
            // though the live mesh is about to collapse.
            UnityEngine.Mesh lower = SwingLampImpacts.Slice(_postRest, _postTris, v0, v1 - v0, foot, "FallenParkLamp");

            var fallen = new List<Transform>(1);
            // The globe is handled only when globe binding succeeded and covers lamp k.
            if (_headV0 != null && _headTris != null && _headFelled != null && k + 1 < _headV0.Length)
            {
                int hv0 = _headV0[k], hv1 = _headV0[k + 1];
                var headObj = new GameObject("FallenParkLampGlobe", typeof(MeshFilter), typeof(MeshRenderer));
                headObj.transform.position = foot;
                headObj.GetComponent<MeshFilter>().sharedMesh = SwingLampImpacts.Slice(_headRest, _headTris, hv0, hv1 - hv0, foot, "FallenParkLampGlobe");
                // A fallen globe is drawn dark.
                MeshRenderer hr = headObj.GetComponent<MeshRenderer>();
                if (_headDarkMat != null) hr.sharedMaterial = _headDarkMat;
                hr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                SphereCollider hcol = headObj.AddComponent<SphereCollider>();
                // The object sits at the foot, so the collider centre is raised to the globe
                // height.
                hcol.center = new Vector3(0, LampGlobeY / U, 0); hcol.radius = LampGlobeR / U;
                fallen.Add(headObj.transform);
                _headFelled[k] = true;
                // NoteVerts(..., true) before and (..., false) after each vertex edit; the post
                // edit below follows the same pattern.
                SwingReplay.NoteVerts(_headLit, true); SwingReplay.NoteVerts(_headDark, true);
                Show(_headLitV, k, false); Show(_headDarkV, k, false);
                _headDirty = true; FlushLampHeads();
                SwingReplay.NoteVerts(_headLit, false); SwingReplay.NoteVerts(_headDark, false);
            }

            // Collapse the standing column onto its foot.
            SwingReplay.NoteVerts(_postMesh, true);
            // Collapsing the lamp's vertices onto its foot leaves zero-area triangles, removing it
            // from the batched mesh without rebuilding the index list.
            for (int j = v0; j < v1; j++) _postLive[j] = foot;
            _postMesh.SetVertices(_postLive);
            SwingReplay.NoteVerts(_postMesh, false);
            // Rebuilds the post collider so the fallen column stops blocking.
            CookPosts();
            SwingLampImpacts.DarkenBulb(SwingLampImpacts.PostKind.Park, SwingStreetLamps.ParkBulb(k));
            SwingLampImpacts.SpawnPostFaller(SwingLampImpacts.PostKind.Park, lower, _postMat, foot, LampGlobeY + LampGlobeR, 0.95f, nx, nz, speed, fallen);
        }

        /// <summary>
        /// Disables the collider when no post stands; otherwise sets cooking options and reassigns
        /// the mesh through null so the collider is rebuilt from the edited vertices.
        /// </summary>
        private static void CookPosts()
        {
            if (_postCol == null) return;
            if (_postsStanding <= 0)
            {
                _postCol.enabled = false;
                return;
            }
            _postCol.cookingOptions = MeshColliderCookingOptions.CookForFasterSimulation
                | MeshColliderCookingOptions.EnableMeshCleaning
                | MeshColliderCookingOptions.WeldColocatedVertices
                | MeshColliderCookingOptions.UseFastMidphase;
            _postCol.sharedMesh = null;
            _postCol.sharedMesh = _postMesh;
            _postCol.enabled = true;
        }

        /// <summary>Stands every knocked-down lamp back up and relights its globe.</summary>
        public static int StandLamps()
        {
            // Restores every fallen post from its rest vertices and brings its globe back lit in
            // the lit mesh, whatever the night state. Meshes are uploaded and the collider rebuilt
            // once at the end. Returns how many lamps stood up.
            int stood = 0;
            if (_postMesh != null && _postFelled != null && _postRest != null && _postLive != null && _postV0 != null)
            {
                for (int k = 0; k < _postFelled.Length && k + 1 < _postV0.Length; k++)
                {
                    if (!_postFelled[k]) continue;
                    _postFelled[k] = false;  _postsStanding++;  stood++;
                    int a0 = _postV0[k], a1 = _postV0[k + 1];
                    if (a0 >= 0 && a1 <= _postLive.Length && a1 > a0)
                        System.Array.Copy(_postRest, a0, _postLive, a0, a1 - a0);
                    if (_headFelled != null && _headV0 != null && k < _headFelled.Length && _headFelled[k])
                    {
                        _headFelled[k] = false;
                        Show(_headLitV, k, true);
                        Show(_headDarkV, k, false);
                        _headDirty = true;
                    }
                }
                if (stood > 0)
                {
                    _postMesh.SetVertices(_postLive);
                    CookPosts();
                    FlushLampHeads();
                }
            }
            // Called even when nothing was restored here.
            SwingLampImpacts.StandPosts(SwingLampImpacts.PostKind.Park);
            if (stood > 0) UnityEngine.Debug.Log($"[SWING] park · {stood} knocked-down lamp{(stood == 1 ? "" : "s")} stood up again");
            return stood;
        }

        /// <summary>Restores globe k's vertices, or collapses them onto their centre.</summary>
        private static void Show(Vector3[] v, int k, bool show)
        {
            // Uses the lamp's range in _headV0; an empty or out-of-bounds range is ignored.
            int a = _headV0[k], b = _headV0[k + 1];
            if (a < 0 || b > v.Length || b <= a) return;
            if (show)
            {
                System.Array.Copy(_headRest, a, v, a, b - a);
                return;
            }
            Vector3 centre = Vector3.zero;
            for (int i = a; i < b; i++) centre += _headRest[i];
            // The centre is the average of the rest vertices, so a hidden globe becomes a
            // zero-area point at its middle.
            centre /= (float)(b - a);
            for (int i = a; i < b; i++) v[i] = centre;
        }

        // ---------- Mesh helpers ----------
        private static readonly int[] BoxTris =
        {
            0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4,
            2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5
        };

        /// <summary>
        /// Adds a box of size s centred at c, rotated about the vertical by rot radians. Vertex bit
        /// 0 picks the x side, bit 1 the y side and bit 2 the z side, matching the index order in
        /// BoxTris.
        /// </summary>
        private static void AddBoxAt(List<Vector3> v, List<int> t, Vector3 c, Vector3 s, float rot)
        {
            Vector3 h = s * 0.5f;
            int b = v.Count;
            float cs = Mathf.Cos(rot), sn = Mathf.Sin(rot);
            for (int i = 0; i < 8; i++)
            {
                float x = (i & 1) == 0 ? -h.x : h.x;
                float y = (i & 2) == 0 ? -h.y : h.y;
                float z = (i & 4) == 0 ? -h.z : h.z;
                v.Add(c + new Vector3(x * cs + z * sn, y, -x * sn + z * cs));
            }
            foreach (int i in BoxTris) t.Add(b + i);
        }

        /// <summary>
        /// Builds one mesh and GameObject from scene-unit vertices, with planar UVs of world x and
        /// z over 54 m, so one texture repeat covers 54 m. An empty vertex list creates nothing.
        /// </summary>
        private static void EmitMesh(Transform root, string name, List<Vector3> v, List<int> i, Material mat,
            List<Mesh> owned, bool shadows, bool collide = false)
        {
            if (v.Count == 0) return;
            var mesh = new Mesh { name = name + "_Mesh" };
            // 32-bit indices allow more than 65 535 vertices, which large batches such as the
            // trees can exceed.
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            var uv = new List<Vector2>(v.Count);
            for (int k = 0; k < v.Count; k++)
                uv.Add(new Vector2(v[k].x * U / UvTileSource, v[k].z * U / UvTileSource));
            mesh.SetVertices(v);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(i, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            owned?.Add(mesh);
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(root, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            if (!shadows) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            if (collide) go.AddComponent<MeshCollider>().sharedMesh = mesh;
        }

        /// <summary>
        /// Same as AddBoxAt with no rotation.
        /// </summary>
        private static void AddBox(List<Vector3> v, List<int> t, Vector3 c, Vector3 s)
        {
            Vector3 h = s * 0.5f;
            int b = v.Count;
            for (int i = 0; i < 8; i++)
                v.Add(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
            foreach (int i in BoxTris) t.Add(b + i);
        }

        /// <summary>
        /// Open tube between horizontal rings around a and b, with no end caps; adds 2 × sides
        /// vertices and 6 × sides indices.
        /// </summary>
        public static void AddTaper(List<Vector3> v, List<int> t, Vector3 a, Vector3 b, float rA, float rB, int sides)
        {
            int start = v.Count;
            for (int i = 0; i < sides; i++)
            {
                float ang = i / (float)sides * Mathf.PI * 2f;
                float cs = Mathf.Cos(ang), sn = Mathf.Sin(ang);
                v.Add(a + new Vector3(cs * rA, 0f, sn * rA));
                v.Add(b + new Vector3(cs * rB, 0f, sn * rB));
            }
            for (int i = 0; i < sides; i++)
            {
                int p = start + i * 2;
                // Wraps the last side back to the first ring pair.
                int q = start + (i + 1) % sides * 2;
                t.Add(p); t.Add(p + 1); t.Add(q + 1);
                t.Add(p); t.Add(q + 1); t.Add(q);
            }
        }

        /// <summary>
        /// Cone with an apex, a rim of sides vertices rotated by yaw, and a base centre, giving
        /// sides + 2 vertices. The side triangles and base triangles wind in opposite directions.
        /// </summary>
        private static void AddCone(List<Vector3> v, List<int> t, Vector3 baseC, float r, float h, int sides, float yaw)
        {
            int apex = v.Count;
            v.Add(baseC + Vector3.up * h);
            for (int i = 0; i < sides; i++)
            {
                float ang = i / (float)sides * Mathf.PI * 2f + yaw;
                v.Add(baseC + new Vector3(Mathf.Cos(ang) * r, 0f, Mathf.Sin(ang) * r));
            }
            int centre = v.Count;
            v.Add(baseC);
            for (int i = 0; i < sides; i++)
            {
                int p = apex + 1 + i;
                int q = apex + 1 + (i + 1) % sides;
                t.Add(apex); t.Add(q); t.Add(p);
                t.Add(centre); t.Add(p); t.Add(q);
            }
        }

        /// <summary>
        /// Three overlapping cones that narrow as they rise, each turned a further 0.7 rad; the top
        /// one reaches from 0.6 h to h.
        /// </summary>
        public static void AddConifer(List<Vector3> v, List<int> t, Vector3 baseC, float r, float h, int sides, float yaw)
        {
            AddCone(v, t, baseC, r, h * 0.52f, sides, yaw);
            AddCone(v, t, baseC + Vector3.up * h * 0.3f, r * 0.74f, h * 0.52f, sides, yaw + 0.7f);
            AddCone(v, t, baseC + Vector3.up * h * 0.6f, r * 0.48f, h * 0.4f, sides, yaw + 1.4f);
        }

        /// <summary>A once-subdivided icosahedron, scaled by r and stretched by tall.</summary>
        public static void AddIco(List<Vector3> v, List<int> t, Vector3 c, float r, float tall, float yaw)
        {
            // Golden ratio; the twelve points are the corners of a regular icosahedron.
            const float G = 1.618034f;
            var p = new List<Vector3>
            {
                new Vector3(-1f, G, 0f), new Vector3(1f, G, 0f), new Vector3(-1f, -G, 0f), new Vector3(1f, -G, 0f),
                new Vector3(0f, -1f, G), new Vector3(0f, 1f, G), new Vector3(0f, -1f, -G), new Vector3(0f, 1f, -G),
                new Vector3(G, 0f, -1f), new Vector3(G, 0f, 1f), new Vector3(-G, 0f, -1f), new Vector3(-G, 0f, 1f),
            };
            int[] faces =
            {
                0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11, 1, 5, 9, 5, 11, 4, 11, 10, 2, 10, 7, 6, 7, 1, 8,
                3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9, 4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1
            };
            var tris = new List<int>();
            var mid = new Dictionary<long, int>();
            int Mid(int a, int b)
            {
                // Packs the sorted index pair into one long key so an edge shared by two faces
                // gets a single midpoint.
                long key = a < b ? (long)a << 32 | (uint)b : (long)b << 32 | (uint)a;
                if (mid.TryGetValue(key, out int found)) return found;
                // Midpoints are pushed out onto the unit sphere.
                p.Add(((p[a] + p[b]) * 0.5f).normalized);
                mid[key] = p.Count - 1;
                return p.Count - 1;
            }
            for (int i = 0; i < faces.Length; i += 3)
            {
                int a = faces[i], b = faces[i + 1], d = faces[i + 2];
                int ab = Mid(a, b), bd = Mid(b, d), da = Mid(d, a);
                // Each of the 20 faces splits into 4, giving 80 triangles on 42 vertices.
                tris.AddRange(new[] { a, ab, da, b, bd, ab, d, da, bd, ab, bd, da });
            }
            int start = v.Count;
            float cs = Mathf.Cos(yaw), sn = Mathf.Sin(yaw);
            foreach (Vector3 q in p)
            {
                // Corners are normalised to the unit sphere like the midpoints; y is scaled by r ×
                // tall and x, z are rotated by yaw.
                Vector3 n = q.normalized;
                float x = n.x * r, z = n.z * r;
                v.Add(c + new Vector3(x * cs + z * sn, n.y * r * tall, -x * sn + z * cs));
            }
            foreach (int i in tris) t.Add(start + i);
        }

        /// <summary>
        /// Places a Unity cube primitive at the given metre centre and size. With tileToWorld the
        /// per-renderer texture scale and offset make the top face tile like EmitMesh UVs (world
        /// metres / 54). The collider is removed when not wanted.
        /// </summary>
        private static GameObject Box(Transform parent, string name, float x, float y, float z, float w, float h, float d,
            Material mat, bool collider, bool tileToWorld = false)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(x, y, z) / U;
            go.transform.localScale = new Vector3(w, h, d) / U;
            MeshRenderer r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            if (tileToWorld)
            {
                var block = new MaterialPropertyBlock();
                r.GetPropertyBlock(block);
                block.SetVector("_MainTex_ST", new Vector4(w / UvTileSource, d / UvTileSource,
                    (x - w * 0.5f) / UvTileSource, (z - d * 0.5f) / UvTileSource));
                r.SetPropertyBlock(block);
            }
            if (!collider)
            {
                Collider col = go.GetComponent<Collider>();
                // Object.Destroy takes effect at the end of the frame, not at once.
                if (col) Object.Destroy(col);
            }
            return go;
        }

        // ---------- Procedural textures ----------
        private static float Noise(float x, float y, uint seed)
        {
            // Value noise: H hashes an integer lattice point and seed to 0..1, and the four
            // corners are blended.
            float H(int ix, int iy)
            {
                int j = (ix * 374761393 + iy * 668265263) ^ (int)seed;
                int k = (j ^ (int)((uint)j >> 13)) * 1274126177;
                return ((uint)(k ^ (int)((uint)k >> 16)) & 0xFFFFFFu) / 16777215f;
            }
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            // Smoothstep weights hide the cell seams between lattice points.
            float sx = fx * fx * (3f - 2f * fx), sy = fy * fy * (3f - 2f * fy);
            return Mathf.Lerp(Mathf.Lerp(H(x0, y0), H(x0 + 1, y0), sx),
                Mathf.Lerp(H(x0, y0 + 1), H(x0 + 1, y0 + 1), sx), sy);
        }

        /// <summary>
        /// Fills a 128 × 128 RGBA texture with mipmaps and repeat wrap from f, clamping each
        /// channel to 0..255.
        /// </summary>
        private static Texture2D Build(string name, System.Func<int, int, Color> f)
        {
            var px = new Color32[TexSize * TexSize];
            for (int y = 0; y < TexSize; y++)
                for (int x = 0; x < TexSize; x++)
                {
                    Color c = f(x, y);
                    px[y * TexSize + x] = new Color32((byte)Mathf.Clamp(c.r * 255f, 0f, 255f),
                        (byte)Mathf.Clamp(c.g * 255f, 0f, 255f), (byte)Mathf.Clamp(c.b * 255f, 0f, 255f), 255);
                }
            var tex = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, true) { name = name };
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 4;
            tex.SetPixels32(px);
            tex.Apply();
            return tex;
        }

        private static Texture2D GrassTexture()
        {
            // Built once, then returned from the cache.
            if (_grass) return _grass;
            _grass = Build("ParkGrass", (x, y) =>
            {
                float u = x / (float)TexSize * 8f, v = y / (float)TexSize * 8f;
                float broad = Noise(u, v, 37283u) * 0.6f + Noise(u * 2.7f, v * 2.7f, 8029u) * 0.4f;
                float blades = Noise(u * 26f, v * 34f, 30657u);
                float l = 0.72f + broad * 0.44f + (blades - 0.5f) * 0.2f;
                // Low broad noise turns the grass drier, shifting it toward yellow.
                float dry = Mathf.Clamp01(1f - broad * 1.3f);
                return new Color(l * (0.86f + dry * 0.22f), l, l * (0.6f - dry * 0.12f));
            });
            return _grass;
        }

        private static Texture2D MownTexture()
        {
            if (_mown) return _mown;
            _mown = Build("ParkMown", (x, y) =>
            {
                float u = x / (float)TexSize * 8f, v = y / (float)TexSize * 8f;
                float broad = Noise(u * 3.4f, v * 3.4f, 19246u);
                float fine = Noise(u * 34f, v * 42f, 10985u);
                // A 3% brightness wave that runs 2.7 times across the texture height, giving
                // mowing stripes.
                float stripes = 1f + 0.03f * Mathf.Sin(y / (float)TexSize * Mathf.PI * 2f * 2.7f);
                float l = (0.94f + broad * 0.12f + (fine - 0.5f) * 0.07f) * stripes;
                return new Color(l * 0.86f, l, l * 0.6f);
            });
            return _mown;
        }

        private static Texture2D PondTexture()
        {
            if (_pond) return _pond;
            _pond = Build("ParkPondWater", (x, y) =>
            {
                float u = x / (float)TexSize * 8f, v = y / (float)TexSize * 8f;
                float w1 = Mathf.Sin(u * 7.3f + v * 2.1f);
                float w2 = Mathf.Sin(u * 2.7f - v * 6.4f + 1.3f);
                float n = Noise(u * 1.6f, v * 1.6f, 12497u);
                float l = 0.94f + (w1 * 0.5f + w2 * 0.5f) * 0.045f + (n - 0.5f) * 0.08f;
                return new Color(l * 0.3f, l * 0.58f, l * 0.7f);
            });
            return _pond;
        }

        private static Texture2D GravelTexture()
        {
            if (_gravel) return _gravel;
            _gravel = Build("ParkGravel", (x, y) =>
            {
                float u = x / (float)TexSize * 8f, v = y / (float)TexSize * 8f;
                float grain = Noise(u * 40f, v * 40f, 27953u);
                float pebbles = Noise(u * 9f, v * 9f, 4082u);
                // Pebble noise above 0.78 brightens a patch by 0.12.
                float l = 0.86f + (grain - 0.5f) * 0.26f + (pebbles > 0.78f ? 0.12f : 0f);
                return new Color(l, l * 0.955f, l * 0.86f);
            });
            return _gravel;
        }

        /// <summary>
        /// Sets the texture under both the built-in and URP property names, whichever the shader
        /// has.
        /// </summary>
        private static Material Textured(Material m, Texture2D t)
        {
            if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", t);
            if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", t);
            return m;
        }

        /// <summary>
        /// Splits 0xRRGGBB into 0..1 channels; 0xFF8000 gives (1, 0.502, 0).
        /// </summary>
        private static Color Rgb(int rgb) =>
            new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);

        /// <summary>
        /// A Standard-shader material whose smoothness is 1 - rough, setting whichever colour,
        /// smoothness and metallic properties the shader has.
        /// </summary>
        private static Material Mat(string name, int rgb, float rough, float metal)
        {
            Color c = Rgb(rgb);
            var m = new Material(Shader.Find("Standard")) { name = name };
            if (m.HasProperty("_Color")) m.SetColor("_Color", c);
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
            if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 1f - rough);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 1f - rough);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metal);
            return m;
        }
    }
}
