// Stand-in for the Unity engine (headless): the shape geometry under the physics queries and contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One convex piece in world space: a box, a segment with a radius (a sphere when both
    /// ends meet, else a capsule) or a one-sided triangle of a mesh.</summary>
    internal struct Prim
    {
        public const byte Box = 0, Seg = 1, Tri = 2;
        public byte kind;
        public Vector3 c, x, y, z, h;   // box: centre, unit axes, half extents
        public Vector3 a, b, t;         // segment ends; triangle corners a, b, t
        public Vector3 n;               // triangle front normal
        public float r;                 // radius around the core (segment only)

        public void Move(Vector3 d) { c += d; a += d; b += d; t += d; }

        public void Aabb(out Vector3 min, out Vector3 max)
        {
            if (kind == Box)
            {
                var e = new Vector3(
                    Math.Abs(x.x) * h.x + Math.Abs(y.x) * h.y + Math.Abs(z.x) * h.z,
                    Math.Abs(x.y) * h.x + Math.Abs(y.y) * h.y + Math.Abs(z.y) * h.z,
                    Math.Abs(x.z) * h.x + Math.Abs(y.z) * h.y + Math.Abs(z.z) * h.z);
                min = c - e; max = c + e;
            }
            else if (kind == Seg)
            {
                var e = new Vector3(r, r, r);
                min = Vector3.Min(a, b) - e; max = Vector3.Max(a, b) + e;
            }
            else { min = Vector3.Min(Vector3.Min(a, b), t); max = Vector3.Max(Vector3.Max(a, b), t); }
        }

        /// <summary>The point of the core (the box, the segment or the triangle) nearest to p.</summary>
        public Vector3 Core(Vector3 p)
        {
            if (kind == Seg) return Geo.OnSegment(p, a, b);
            if (kind == Tri) return Geo.OnTriangle(p, a, b, t);
            var d = p - c;
            float px = Math.Clamp(Vector3.Dot(d, x), -h.x, h.x);
            float py = Math.Clamp(Vector3.Dot(d, y), -h.y, h.y);
            float pz = Math.Clamp(Vector3.Dot(d, z), -h.z, h.z);
            return c + x * px + y * py + z * pz;
        }

        public float MinThickness => kind == Box ? 2f * Math.Min(h.x, Math.Min(h.y, h.z)) : kind == Seg ? 2f * r : 0f;

        public Vector3[] Corners()
        {
            if (kind == Tri) return new[] { a, b, t };
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++)
                v[i] = c + x * ((i & 1) != 0 ? h.x : -h.x) + y * ((i & 2) != 0 ? h.y : -h.y) + z * ((i & 4) != 0 ? h.z : -h.z);
            return v;
        }
    }

    /// <summary>Closest points, sweeps and penetration between prims.</summary>
    internal static class Geo
    {
        public static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            return a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
        }

        /// <summary>Nearest point of triangle abc to p, by the Voronoi region p falls in.</summary>
        public static Vector3 OnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float inv = 1f / (va + vb + vc);
            return a + ab * (vb * inv) + ac * (vc * inv);
        }

        /// <summary>Closest points between segment pq and the core of prim P.</summary>
        public static float Closest(Vector3 p, Vector3 q, ref Prim P, out Vector3 onQ, out Vector3 onP)
        {
            var pq = q - p;
            if (pq.sqrMagnitude < 1e-12f) { onQ = p; onP = P.Core(p); return (onQ - onP).magnitude; }
            if (P.kind == Prim.Seg) { SegSeg(p, q, P.a, P.b, out onQ, out onP); return (onQ - onP).magnitude; }
            // The distance from a point sliding along the segment to a convex core is convex in
            // its place on the segment, so a ternary search finds the nearest place.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                var a = p + pq * m1; var b = p + pq * m2;
                if ((a - P.Core(a)).sqrMagnitude <= (b - P.Core(b)).sqrMagnitude) hi = m2; else lo = m1;
            }
            onQ = p + pq * ((lo + hi) * 0.5f);
            onP = P.Core(onQ);
            float best = (onQ - onP).magnitude;
            foreach (var e in new[] { p, q })
            {
                var ce = P.Core(e);
                float d = (e - ce).magnitude;
                if (d < best - 1e-6f) { best = d; onQ = e; onP = ce; }
            }
            return best;
        }

        static void SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (e < 1e-12f) { t = 0f; s = Math.Clamp(-Vector3.Dot(d1, r) / a, 0f, 1f); }
            else
            {
                float c = Vector3.Dot(d1, r), b = Vector3.Dot(d1, d2), den = a * e - b * b;
                s = den > 1e-12f ? Math.Clamp((b * f - c * e) / den, 0f, 1f) : 0f;
                t = (b * s + f) / e;
                if (t < 0f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                else if (t > 1f) { t = 1f; s = Math.Clamp((b - c) / a, 0f, 1f); }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
        }

        /// <summary>Ray against a box: the entry distance and face normal; a ray starting inside misses.</summary>
        public static bool RayBox(Vector3 o, Vector3 d, float maxDist, ref Prim B, out float hitT, out Vector3 normal)
        {
            hitT = 0f; normal = Vector3.zero;
            var rel = o - B.c;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                var u = i == 0 ? B.x : i == 1 ? B.y : B.z;
                float e = i == 0 ? B.h.x : i == 1 ? B.h.y : B.h.z;
                float ou = Vector3.Dot(rel, u), du = Vector3.Dot(d, u);
                if (Math.Abs(du) < 1e-12f) { if (Math.Abs(ou) > e) return false; continue; }
                float t1 = (-e - ou) / du, t2 = (e - ou) / du;
                var n1 = -u;
                if (t1 > t2) { (t1, t2) = (t2, t1); n1 = u; }
                if (t1 > tmin) { tmin = t1; normal = n1; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || tmin > maxDist) return false;
            hitT = tmin;
            return true;
        }

        /// <summary>Ray against a triangle's front face.</summary>
        public static bool RayTri(Vector3 o, Vector3 d, float maxDist, Vector3 a, Vector3 b, Vector3 c, out float hitT, out Vector3 normal)
        {
            hitT = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            normal = Vector3.Cross(e1, e2);
            if (Vector3.Dot(normal, d) >= 0f) return false;
            var pv = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, pv);
            if (Math.Abs(det) < 1e-14f) return false;
            float inv = 1f / det;
            var tv = o - a;
            float u = Vector3.Dot(tv, pv) * inv;
            if (u < 0f || u > 1f) return false;
            var qv = Vector3.Cross(tv, e1);
            float v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            hitT = Vector3.Dot(e2, qv) * inv;
            if (hitT < 0f || hitT > maxDist) return false;
            normal = normal.normalized;
            return true;
        }

        public enum Sweep { Miss, Hit, Overlap }

        /// <summary>Moves segment pq with radius rq along unit dir up to maxDist and finds where it
        /// first touches prim P.</summary>
        public static Sweep Cast(Vector3 p, Vector3 q, float rq, Vector3 dir, float maxDist, ref Prim P,
                                 out float hitT, out Vector3 point, out Vector3 normal)
        {
            hitT = 0f; point = Vector3.zero; normal = -dir;
            if (P.kind == Prim.Tri && Vector3.Dot(dir, P.n) > 1e-6f) return Sweep.Miss;   // from behind
            float R = rq + P.r;
            var Pc = P;
            float F(float s) => Closest(p + dir * s, q + dir * s, ref Pc, out _, out _) - R;
            if (F(0f) <= 0f) return Sweep.Overlap;
            // Where the moving bounds meet the prim's bounds limits the search.
            P.Aabb(out var pmin, out var pmax);
            var qmin = Vector3.Min(p, q); var qmax = Vector3.Max(p, q);
            float t0 = 0f, t1 = Math.Min(maxDist, 1e6f);
            for (int i = 0; i < 3; i++)
            {
                float lo = qmin[i] - rq, hi = qmax[i] + rq, d = dir[i];
                if (Math.Abs(d) < 1e-12f) { if (hi < pmin[i] || lo > pmax[i]) return Sweep.Miss; continue; }
                float ta = (pmin[i] - hi) / d, tb = (pmax[i] - lo) / d;
                if (ta > tb) (ta, tb) = (tb, ta);
                t0 = Math.Max(t0, ta); t1 = Math.Min(t1, tb);
                if (t0 > t1) return Sweep.Miss;
            }
            // The gap shrinks no faster than the sweep moves, so stepping by the gap never passes
            // the first touch; most sweeps touch or leave within a few steps.
            float at = t0;
            for (int i = 0; i < 24; i++)
            {
                float gapNow = F(at);
                if (gapNow <= 1e-5f) { hitT = at; goto found; }
                at += gapNow;
                if (at > t1) return Sweep.Miss;
            }
            // A grazing sweep: the gap is convex along it, so find its least value, then the first
            // place it closes.
            float a = at, b = t1;
            for (int i = 0; i < 40; i++)
            {
                float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
                if (F(m1) <= F(m2)) b = m2; else a = m1;
            }
            float tm = (a + b) * 0.5f;
            if (F(tm) > 0f) return Sweep.Miss;
            float lo2 = at, hi2 = tm;
            for (int i = 0; i < 40; i++) { float mid = (lo2 + hi2) * 0.5f; if (F(mid) > 0f) lo2 = mid; else hi2 = mid; }
            hitT = lo2;
        found:
            Closest(p + dir * hitT, q + dir * hitT, ref P, out var onQ, out var onP);
            var gap = onQ - onP;
            float len = gap.magnitude;
            normal = len > 1e-7f ? gap / len : (P.kind == Prim.Tri ? P.n : -dir);
            point = onP + normal * P.r;
            return Sweep.Hit;
        }

        /// <summary>Whether segment pq with radius rq touches prim P.</summary>
        public static bool Touches(Vector3 p, Vector3 q, float rq, ref Prim P)
            => Closest(p, q, ref P, out _, out _) <= rq + P.r;

        /// <summary>How far, and which way, A must move to leave B. False when they don't overlap.</summary>
        public static bool Penetrate(ref Prim A, ref Prim B, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.zero; depth = 0f; point = Vector3.zero;
            if (A.kind == Prim.Seg) return SegInto(ref A, ref B, out n, out depth, out point);
            if (A.kind != Prim.Box) return false;
            if (B.kind == Prim.Seg)
            {
                if (!SegInto(ref B, ref A, out n, out depth, out point)) return false;
                n = -n;
                return true;
            }
            return Sat(ref A, ref B, out n, out depth, out point);
        }

        static bool SegInto(ref Prim A, ref Prim B, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.zero; depth = 0f; point = Vector3.zero;
            if (B.kind == Prim.Tri && Vector3.Dot((A.a + A.b) * 0.5f - B.a, B.n) < 0f) return false;   // behind a one-sided face
            float d = Closest(A.a, A.b, ref B, out var p, out var q);
            float R = A.r + B.r;
            if (d > R) return false;
            if (d > 1e-5f)
            {
                n = (p - q) / d; depth = R - d; point = q + n * B.r;
                return depth > 0f;
            }
            if (B.kind == Prim.Box)
            {
                // The core is inside the box: out through the nearest face.
                var l = p - B.c;
                float best = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    var u = i == 0 ? B.x : i == 1 ? B.y : B.z;
                    float e = i == 0 ? B.h.x : i == 1 ? B.h.y : B.h.z;
                    float lu = Vector3.Dot(l, u), exit = e - Math.Abs(lu);
                    if (exit < best) { best = exit; n = lu >= 0f ? u : -u; }
                }
                depth = best + A.r; point = p + n * best;
                return true;
            }
            if (B.kind == Prim.Tri)
            {
                n = B.n;
                depth = A.r + Math.Max(0f, -Math.Min(Vector3.Dot(A.a - B.a, n), Vector3.Dot(A.b - B.a, n)));
                point = p;
                return true;
            }
            var axis = B.b - B.a;
            n = axis.sqrMagnitude > 1e-10f ? Vector3.Cross(axis, Math.Abs(axis.normalized.y) < 0.9f ? Vector3.up : Vector3.right).normalized : Vector3.up;
            depth = R; point = p;
            return true;
        }

        /// <summary>Separating axes between box A and a box or triangle B.</summary>
        static bool Sat(ref Prim A, ref Prim B, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.zero; depth = float.MaxValue; point = Vector3.zero;
            var va = A.Corners();
            var vb = B.Corners();
            var aAx = new[] { A.x, A.y, A.z };
            Vector3[] bEdges = B.kind == Prim.Box ? new[] { B.x, B.y, B.z } : new[] { B.b - B.a, B.t - B.b, B.a - B.t };
            var axes = new List<Vector3>(16);
            axes.AddRange(aAx);
            if (B.kind == Prim.Box) axes.AddRange(bEdges); else axes.Add(B.n);
            foreach (var u in aAx) foreach (var e in bEdges) axes.Add(Vector3.Cross(u, e));
            foreach (var raw in axes)
            {
                float len = raw.magnitude;
                if (len < 1e-6f) continue;
                var L = raw / len;
                Span(va, L, out float amin, out float amax);
                Span(vb, L, out float bmin, out float bmax);
                float up = bmax - amin, down = amax - bmin;   // push A along +L, or along -L
                if (up <= 0f || down <= 0f) return false;
                if (B.kind == Prim.Box)
                {
                    if (up < depth) { depth = up; n = L; }
                    if (down < depth) { depth = down; n = -L; }
                }
            }
            if (B.kind == Prim.Tri)
            {
                // A mesh face always pushes out along its front, never sideways at an inner edge.
                if (Vector3.Dot(A.c - B.a, B.n) < 0f) return false;
                n = B.n;
                Span(va, n, out float amin, out _);
                depth = Vector3.Dot(B.a, n) - amin;
                if (depth <= 0f) return false;
            }
            // The contact is where A's deepest corners are, once pushed out.
            Span(va, n, out float lo, out _);
            var sum = Vector3.zero; int cnt = 0;
            foreach (var v in va) if (Vector3.Dot(v, n) <= lo + 0.01f) { sum += v; cnt++; }
            point = sum / Math.Max(1, cnt) + n * depth;
            return true;
        }

        static void Span(Vector3[] v, Vector3 L, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (var p in v) { float d = Vector3.Dot(p, L); if (d < min) min = d; if (d > max) max = d; }
        }

        public static bool AabbOverlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
            => amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;

        /// <summary>Whether a ray meets a box of min/max within maxDist.</summary>
        public static bool RayAabb(Vector3 o, Vector3 d, float maxDist, Vector3 min, Vector3 max)
        {
            float t0 = 0f, t1 = maxDist;
            return Slab(o.x, d.x, min.x, max.x, ref t0, ref t1) && Slab(o.y, d.y, min.y, max.y, ref t0, ref t1)
                && Slab(o.z, d.z, min.z, max.z, ref t0, ref t1);
        }

        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
            float ta = (min - o) / d, tb = (max - o) / d;
            if (ta > tb) (ta, tb) = (tb, ta);
            if (ta > t0) t0 = ta;
            if (tb < t1) t1 = tb;
            return t0 <= t1;
        }
    }

    /// <summary>A mesh collider's triangles in its own space, with a bounding volume tree.</summary>
    internal sealed class MeshShape
    {
        public Vector3[] v;
        public int[] tri;
        public Vector3 min, max;
        struct Node { public Vector3 min, max; public int start, count, left, right; }
        readonly List<Node> _nodes = new List<Node>();
        int[] _order;

        public static MeshShape From(Mesh mesh)
        {
            var s = new MeshShape { v = mesh.vertices, tri = mesh.triangles };
            int n = s.tri.Length / 3;
            s._order = new int[n];
            for (int i = 0; i < n; i++) s._order[i] = i;
            if (s.v.Length > 0)
            {
                s.min = s.v[0]; s.max = s.v[0];
                foreach (var p in s.v) { s.min = Vector3.Min(s.min, p); s.max = Vector3.Max(s.max, p); }
            }
            if (n > 0) s.Build(0, n);
            return s;
        }

        public int Triangles => _order.Length;
        public void Corners(int i, out Vector3 a, out Vector3 b, out Vector3 c) { a = v[tri[i * 3]]; b = v[tri[i * 3 + 1]]; c = v[tri[i * 3 + 2]]; }

        int Build(int start, int count)
        {
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn, cmn = mn, cmx = mx;
            for (int i = start; i < start + count; i++)
            {
                Corners(_order[i], out var a, out var b, out var c);
                mn = Vector3.Min(mn, Vector3.Min(a, Vector3.Min(b, c)));
                mx = Vector3.Max(mx, Vector3.Max(a, Vector3.Max(b, c)));
                var ce = (a + b + c) / 3f;
                cmn = Vector3.Min(cmn, ce); cmx = Vector3.Max(cmx, ce);
            }
            int id = _nodes.Count;
            _nodes.Add(new Node { min = mn, max = mx, start = start, count = count, left = -1, right = -1 });
            if (count <= 6) return id;
            var ext = cmx - cmn;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            var keys = new float[count];
            var ids = new int[count];
            for (int i = 0; i < count; i++)
            {
                ids[i] = _order[start + i];
                Corners(ids[i], out var a, out var b, out var c);
                keys[i] = a[axis] + b[axis] + c[axis];
            }
            Array.Sort(keys, ids);
            Array.Copy(ids, 0, _order, start, count);
            int half = count / 2;
            int l = Build(start, half), r = Build(start + half, count - half);
            var node = _nodes[id]; node.left = l; node.right = r; _nodes[id] = node;
            return id;
        }

        /// <summary>Triangles whose bounds meet the local box.</summary>
        public void Query(Vector3 qmin, Vector3 qmax, List<int> into)
        {
            if (_nodes.Count == 0) return;
            var stack = new Stack<int>(); stack.Push(0);
            while (stack.Count > 0)
            {
                var nd = _nodes[stack.Pop()];
                if (!Geo.AabbOverlap(nd.min, nd.max, qmin, qmax)) continue;
                if (nd.left < 0) { for (int i = nd.start; i < nd.start + nd.count; i++) into.Add(_order[i]); continue; }
                stack.Push(nd.left); stack.Push(nd.right);
            }
        }

        /// <summary>Triangles whose bounds a local ray (o + d·t, t up to maxT) crosses.</summary>
        public void QueryRay(Vector3 o, Vector3 d, float maxT, List<int> into)
        {
            if (_nodes.Count == 0) return;
            var stack = new Stack<int>(); stack.Push(0);
            while (stack.Count > 0)
            {
                var nd = _nodes[stack.Pop()];
                var pad = (nd.max - nd.min) * 1e-4f + new Vector3(1e-5f, 1e-5f, 1e-5f);
                if (!Geo.RayAabb(o, d, maxT, nd.min - pad, nd.max + pad)) continue;
                if (nd.left < 0) { for (int i = nd.start; i < nd.start + nd.count; i++) into.Add(_order[i]); continue; }
                stack.Push(nd.left); stack.Push(nd.right);
            }
        }
    }
}
