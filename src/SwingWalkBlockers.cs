using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    // The walk map's footprints register here as arithmetic, not colliders.
    public static class SwingWalkBlockers
    {
        private const float U = 6.76f;         // bench inches per unity metre
        private const float Cell = 120f;       // bench inches
        private const float MinHeight = 1.2f;

        // Owners: the world root they came from.
        public const int Lots = 1;
        public const int Plazas = 2;
        public const int Sidewalk = 3;
        public const int Park = 4;
        public const int Course = 5;
        public const int Sites = 6;

        private const float MinFootprint = 2.7040002f; // bench inches

        private struct Rect
        {
            public float x0, x1, z0, z1, bottom, top;
            public int owner;
        }

        private static readonly List<Rect> _rects = new List<Rect>(1024);
        private static readonly Dictionary<long, List<int>> _grid = new Dictionary<long, List<int>>();

        // Found on the first solid probe.
        private static Transform _player;

        public static void BoxMetres(int owner, Vector3 centre, Vector3 size, float yawDeg = 0f)
        {
            // A yawed box is stored as its axis-aligned bounds. A 2 by 1 metre box at yaw 0 gives
            // w 13.52 and d 6.76; at yaw 90 the two swap.
            var g = yawDeg * Mathf.Deg2Rad;
            var cos = Mathf.Abs(Mathf.Cos(g));
            var sin = Mathf.Abs(Mathf.Sin(g));
            // Bench inches, to match the rest of the bookkeeping here.
            var w = (size.x * cos + size.z * sin) * U;
            var d = (size.x * sin + size.z * cos) * U;
            // The footprint size test uses the unrotated size, so the yaw never decides whether a
            // box is dropped.
            if (Mathf.Max(size.x, size.z) * U < MinFootprint) return;
            Box(owner, centre.x * U, centre.y * U, centre.z * U, w, size.y * U, d);
        }

        // Pole and post: a circle registered as its bounding square.
        public static void Round(int owner, float x, float footY, float z, float radius, float height)
        {
            if (radius * 2f < MinFootprint) return;
            // footY is the base, so the centre is lifted by half the height.
            Box(owner, x, footY + height * 0.5f, z, radius * 2f, height, radius * 2f);
        }

        public static void Clear(int owner)
        {
            _rects.RemoveAll(r => r.owner == owner);
            // RemoveAll shifts the indices of the rects that remain, so every bucket is refiled
            // from scratch; the old index lists would point at the wrong rects.
            Rebucket();
        }

        // Bench inches in and stored.
        public static void Box(int owner, float cx, float cy, float cz,
            float w, float h, float d)
        {
            if (h < MinHeight) return;
            float bottom = cy - h * 0.5f;
            float top = cy + h * 0.5f;
            // The street at this spot is the clearance line: a box starting
            // well above it, or ending below head height over it, is skipped.
            float street = SwingCityBoxes.StreetSurfaceHeightAt(cx, cz);
            if (bottom > street + 4f) return;
            if (top < street + MinHeight) return;
            var r = new Rect { x0 = cx - w * 0.5f, x1 = cx + w * 0.5f,
                z0 = cz - d * 0.5f, z1 = cz + d * 0.5f, bottom = bottom, top = top, owner = owner };
            _rects.Add(r);
            File(_rects.Count - 1, r);
        }

        /// <summary>
        /// Shifting gx into the high half and XORing gz as uint keeps a negative gz from
        /// sign-extending over gx, so (-1, 0) and (0, -1) get different keys.
        /// </summary>
        private static long Key(int gx, int gz) => ((long)gx << 32) ^ (uint)gz;

        /// <summary>
        /// A rect is filed under every cell it overlaps, inclusive at both ends. With Cell 120, x
        /// from 100 to 250 covers cells 0 to 2.
        /// </summary>
        private static void File(int i, Rect r)
        {
            int gx0 = Mathf.FloorToInt(r.x0 / Cell), gx1 = Mathf.FloorToInt(r.x1 / Cell);
            int gz0 = Mathf.FloorToInt(r.z0 / Cell), gz1 = Mathf.FloorToInt(r.z1 / Cell);
            for (int gx = gx0; gx <= gx1; gx++)
                for (int gz = gz0; gz <= gz1; gz++)
                {
                    long k = Key(gx, gz);
                    if (!_grid.TryGetValue(k, out var l))
                    {
                        l = new List<int>(8);
                        _grid[k] = l;
                    }
                    l.Add(i);
                }
        }

        private static void Rebucket()
        {
            _grid.Clear();
            for (int i = 0; i < _rects.Count; i++) File(i, _rects[i]);
        }

        // Position in bench inches. `solids` is the caller's question, not a
        // global switch.
        public static bool Blocked(float x, float z, float y, float pad = 1.6f,
            bool solids = true)
        {
            if (Registered(x, z, y, pad)) return true;
            return solids && Solid(x, z, y);
        }

        private static bool Registered(float x, float z, float y, float pad)
        {
            // Only the cell that holds the point is searched.
            if (!_grid.TryGetValue(Key(Mathf.FloorToInt(x / Cell), Mathf.FloorToInt(z / Cell)), out var l))
                return false;
            for (int i = 0; i < l.Count; i++)
            {
                var r = _rects[l[i]];
                // Half a unit of ledge at the top, and six below the bottom.
                if (y > r.top - 0.5f || y < r.bottom - 6f) continue;
                if (x <= r.x0 - pad || x >= r.x1 + pad
                    || z <= r.z0 - pad || z >= r.z1 + pad) continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// At most eight hits are read, so further overlaps in a crowded spot are not seen.
        /// </summary>
        private static readonly Collider[] _hits = new Collider[8];

        private static bool Solid(float x, float z, float y)
        {
            // The probe centre sits 0.62 metres above the foot, with a 0.2 metre radius. The mask
            // leaves out layer 2, and triggers never count.
            int n = Physics.OverlapSphereNonAlloc(
                new Vector3(x / U, y / U + 0.62f, z / U), 0.2f,
                _hits, ~4, QueryTriggerInteraction.Ignore);
            if (n == 0) return false;
            // The player's own hierarchy is skipped, capsule and all.
            if (_player == null)
            {
                // The lookup runs on every probe that hits something until a motor exists, and
                // then the root is cached.
                var m = Object.FindFirstObjectByType<SwingPlayerMotor>();
                if (m != null) _player = m.transform.root;
            }
            for (int i = 0; i < n; i++)
            {
                var c = _hits[i];
                // Colliders on rigidbodies are skipped, and so are any wider than 1.6 metres of
                // half-extent on x or z.
                if (c == null || c.attachedRigidbody != null) continue;
                if (_player != null && c.transform.root == _player) continue;
                var e = c.bounds.extents;
                if (e.x > 1.6f || e.z > 1.6f) continue;
                return true;
            }
            return false;
        }
    }
}
