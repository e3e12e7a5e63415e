// Stand-in for the Unity engine (headless): the grid that finds which colliders a query may meet.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders by 16 m column of the ground plan. Poses are read again from the transforms once
    /// a frame and before each physics step, as the engine syncs transforms; colliders that were
    /// just made, resized or placed through a Rigidbody are read again at every query until then.
    /// </summary>
    internal static class Broad
    {
        const float Cell = 16f;
        const int BigCells = 256;                   // wider than this goes on the list every query reads
        static readonly Dictionary<long, List<Collider>> _cells = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> _big = new List<Collider>();
        internal static readonly List<Collider> fresh = new List<Collider>();
        static int _stamp, _syncFrame = int.MinValue;
        static int _minX = int.MaxValue, _minZ = int.MaxValue, _maxX = int.MinValue, _maxZ = int.MinValue;

        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;
        static int C(float v) => (int)Math.Floor(Math.Clamp(v, -1e8f, 1e8f) / Cell);

        /// <summary>Files c under the columns its bounds cover now (or none when it is off).</summary>
        internal static void Place(Collider c)
        {
            var s = c.state;
            bool on = c.live && s.ok && !float.IsNaN(s.min.x) && !float.IsNaN(s.max.x);
            int x0 = 0, z0 = 0, x1 = -1, z1 = -1;
            if (on) { x0 = C(s.min.x); z0 = C(s.min.z); x1 = C(s.max.x); z1 = C(s.max.z); }
            if (c.placed && on && x0 == c.cx0 && z0 == c.cz0 && x1 == c.cx1 && z1 == c.cz1) return;
            Remove(c);
            if (!on) return;
            c.placed = true; c.cx0 = x0; c.cz0 = z0; c.cx1 = x1; c.cz1 = z1;
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > BigCells) { c.big = true; _big.Add(c); return; }
            _minX = Math.Min(_minX, x0); _minZ = Math.Min(_minZ, z0); _maxX = Math.Max(_maxX, x1); _maxZ = Math.Max(_maxZ, z1);
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                {
                    if (!_cells.TryGetValue(Key(x, z), out var list)) _cells[Key(x, z)] = list = new List<Collider>();
                    list.Add(c);
                }
        }

        internal static void Remove(Collider c)
        {
            if (!c.placed) return;
            c.placed = false;
            if (c.big) { c.big = false; _big.Remove(c); return; }
            for (int x = c.cx0; x <= c.cx1; x++)
                for (int z = c.cz0; z <= c.cz1; z++)
                    if (_cells.TryGetValue(Key(x, z), out var list)) list.Remove(c);
        }

        /// <summary>Reads every collider's pose again.</summary>
        internal static void Sync()
        {
            var all = Collider.All;
            for (int i = 0; i < all.Count; i++) if (all[i].live) all[i].Current();
            fresh.Clear();
            _syncFrame = Time.frameCount;
        }

        static void Begin()
        {
            if (_syncFrame != Time.frameCount) Sync();
            else for (int i = fresh.Count - 1; i >= 0; i--) if (fresh[i].live) fresh[i].Current();
            _stamp++;
        }

        static void Take(Collider c, List<Collider> into)
        {
            if (c.stamp == _stamp) return;
            c.stamp = _stamp;
            into.Add(c);
        }

        /// <summary>Colliders whose bounds may meet the box.</summary>
        internal static void Near(Vector3 min, Vector3 max, List<Collider> into)
        {
            Begin();
            into.Clear();
            foreach (var c in _big) Take(c, into);
            int x0 = Math.Max(C(min.x), _minX), z0 = Math.Max(C(min.z), _minZ), x1 = Math.Min(C(max.x), _maxX), z1 = Math.Min(C(max.z), _maxZ);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 4096)
            {
                foreach (var c in Collider.All) if (c.placed) Take(c, into);
                return;
            }
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (_cells.TryGetValue(Key(x, z), out var list)) foreach (var c in list) Take(c, into);
        }

        /// <summary>Colliders in the columns a ray crosses within maxDist.</summary>
        internal static void Along(Vector3 o, Vector3 d, float maxDist, List<Collider> into)
        {
            Begin();
            into.Clear();
            foreach (var c in _big) Take(c, into);
            if (_minX > _maxX) return;
            // Clip the ray to the filled columns, then walk the columns it crosses.
            float t0 = 0f, t1 = maxDist;
            float[] lo = { _minX * Cell, _minZ * Cell }, hi = { (_maxX + 1) * Cell, (_maxZ + 1) * Cell };
            float[] oo = { o.x, o.z }, dd = { d.x, d.z };
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(dd[i]) < 1e-12f) { if (oo[i] < lo[i] || oo[i] > hi[i]) return; continue; }
                float ta = (lo[i] - oo[i]) / dd[i], tb = (hi[i] - oo[i]) / dd[i];
                if (ta > tb) (ta, tb) = (tb, ta);
                t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
                if (t0 > t1) return;
            }
            var p = o + d * t0;
            int x = C(p.x), z = C(p.z);
            int ex = C((o + d * t1).x), ez = C((o + d * t1).z);
            int sx = d.x > 0 ? 1 : -1, sz = d.z > 0 ? 1 : -1;
            float nx = Math.Abs(d.x) < 1e-12f ? float.PositiveInfinity : ((sx > 0 ? (x + 1) * Cell : x * Cell) - o.x) / d.x;
            float nz = Math.Abs(d.z) < 1e-12f ? float.PositiveInfinity : ((sz > 0 ? (z + 1) * Cell : z * Cell) - o.z) / d.z;
            float stepX = Math.Abs(d.x) < 1e-12f ? float.PositiveInfinity : Cell / Math.Abs(d.x);
            float stepZ = Math.Abs(d.z) < 1e-12f ? float.PositiveInfinity : Cell / Math.Abs(d.z);
            for (int guard = 0; guard < 100000; guard++)
            {
                if (_cells.TryGetValue(Key(x, z), out var list)) foreach (var c in list) Take(c, into);
                if (x == ex && z == ez) break;
                // A straight up or down ray stays in its one column.
                if (float.IsPositiveInfinity(nx) && float.IsPositiveInfinity(nz)) break;
                if (nx < nz) { if (nx > t1) break; x += sx; nx += stepX; }
                else { if (nz > t1) break; z += sz; nz += stepZ; }
            }
        }
    }
}
