// Stand-in for the Unity engine (headless): Mesh, the vertex data the game builds and reads back,
// with real normals and bounds, and the built-in primitive shapes.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, a mesh here holds one submesh and one UV channel, and the only data check is
    /// on triangle indices: vertices may be set shorter than the triangles need, and a UInt16
    /// indexFormat does not limit the vertex count to 65535. The round primitives are built by
    /// turning rows of points about the Y axis, so their vertex count and layout differ from
    /// Unity's own meshes even where their sizes agree.
    /// </summary>
    public sealed class Mesh : Object
    {
        // Arrays are replaced, never written in place, so a copy made by Instantiate can share them.
        Vector3[] _v = new Vector3[0], _n = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _c = new Color[0];
        Color32[] _c32 = new Color32[0];
        int[] _t = new int[0];

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => _v.Length;

        public Vector3[] vertices { get => (Vector3[])_v.Clone(); set => _v = Copy(value); }
        public Vector3[] normals { get => (Vector3[])_n.Clone(); set => _n = Copy(value); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = Copy(value); }
        public Color32[] colors32
        {
            get
            {
                if (_c32.Length > 0 || _c.Length == 0) return (Color32[])_c32.Clone();
                var r = new Color32[_c.Length];
                for (int i = 0; i < r.Length; i++) r[i] = _c[i];
                return r;
            }
            set { _c32 = Copy(value); _c = new Color[0]; }
        }
        public int[] triangles
        {
            get => (int[])_t.Clone();
            set { if (Valid(value)) { _t = Copy(value); RecalculateBounds(); } }
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        bool Valid(IList<int> tris)
        {
            if (tris == null) return true;
            foreach (int i in tris)
                if (i < 0 || i >= _v.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + tris.Count + ", VertexCount: " + _v.Length);
                    return false;
                }
            return true;
        }

        public void Clear()
        {
            _v = new Vector3[0]; _n = new Vector3[0]; _uv = new Vector2[0];
            _c = new Color[0]; _c32 = new Color32[0]; _t = new int[0];
            bounds = default;
        }

        /// <summary>A hint for the GPU upload; nothing to do headless.</summary>
        public void MarkDynamic() { }

        public void SetVertices(List<Vector3> inVertices) => _v = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => _v = Copy(inVertices);
        public void SetNormals(List<Vector3> inNormals) => _n = inNormals.ToArray();
        public void SetColors(List<Color> inColors) { _c = inColors.ToArray(); _c32 = new Color32[0]; }
        /// <summary>
        /// Channels other than 0 are dropped; Unity keeps UVs in channels 0 to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) _uv = uvs.ToArray(); }
        /// <summary>
        /// The submesh index is ignored and these indices replace the whole mesh's triangles, where
        /// Unity sets only that submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh)
        {
            if (Valid(triangles)) { _t = triangles.ToArray(); RecalculateBounds(); }
        }

        public void RecalculateBounds()
        {
            if (_v.Length == 0) { bounds = default; return; }
            Vector3 lo = _v[0], hi = _v[0];
            foreach (var p in _v) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Each vertex gets the area-weighted sum of the normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_v.Length];
            for (int i = 0; i + 2 < _t.Length; i += 3)
            {
                int a = _t[i], b = _t[i + 1], c = _t[i + 2];
                Vector3 f = Vector3.Cross(_v[b] - _v[a], _v[c] - _v[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _n = n;
        }

        // ---- built-in primitives ----

        /// <summary>The mesh GameObject.CreatePrimitive gives each primitive, at Unity's sizes.</summary>
        internal static Mesh EnginePrimitive(PrimitiveType type)
        {
            var b = new Builder();
            const int Seg = 24;
            switch (type)
            {
                case PrimitiveType.Cube:
                    b.Face(Vector3.right * 0.5f, Vector3.forward, Vector3.up, 1, 1, 1f, 1f);
                    b.Face(Vector3.left * 0.5f, Vector3.back, Vector3.up, 1, 1, 1f, 1f);
                    b.Face(Vector3.up * 0.5f, Vector3.right, Vector3.forward, 1, 1, 1f, 1f);
                    b.Face(Vector3.down * 0.5f, Vector3.right, Vector3.back, 1, 1, 1f, 1f);
                    b.Face(Vector3.forward * 0.5f, Vector3.left, Vector3.up, 1, 1, 1f, 1f);
                    b.Face(Vector3.back * 0.5f, Vector3.right, Vector3.up, 1, 1, 1f, 1f);
                    break;
                case PrimitiveType.Quad:
                    b.Face(Vector3.zero, Vector3.right, Vector3.up, 1, 1, 1f, 1f, Vector3.back);
                    break;
                case PrimitiveType.Plane:
                    b.Face(Vector3.zero, Vector3.right, Vector3.forward, 10, 10, 10f, 10f);
                    break;
                case PrimitiveType.Sphere:
                {
                    var rows = new List<(float y, float r, float nr, float ny)>();
                    // 17 rows of 25 vertices, 425 in all, against 515 in Unity's sphere.
                    for (int i = 0; i <= 16; i++)
                    {
                        double th = Math.PI * i / 16;
                        float s = (float)Math.Sin(th), c = (float)-Math.Cos(th);
                        rows.Add((0.5f * c, 0.5f * s, s, c));
                    }
                    b.Lathe(rows, Seg);
                    break;
                }
                case PrimitiveType.Capsule:
                {
                    var rows = new List<(float y, float r, float nr, float ny)>();
                    for (int i = 0; i <= 8; i++)
                    {
                        double th = Math.PI / 2 * i / 8;
                        float s = (float)Math.Sin(th), c = (float)Math.Cos(th);
                        rows.Add((-0.5f - 0.5f * c, 0.5f * s, s, -c));
                    }
                    for (int i = 0; i <= 8; i++)
                    {
                        double th = Math.PI / 2 * i / 8;
                        float s = (float)Math.Sin(th), c = (float)Math.Cos(th);
                        rows.Add((0.5f + 0.5f * s, 0.5f * c, c, s));
                    }
                    b.Lathe(rows, Seg);
                    break;
                }
                case PrimitiveType.Cylinder:
                    b.Lathe(new List<(float, float, float, float)> { (-1f, 0.5f, 1f, 0f), (1f, 0.5f, 1f, 0f) }, Seg);
                    b.Lathe(new List<(float, float, float, float)> { (1f, 0f, 0f, 1f), (1f, 0.5f, 0f, 1f) }, Seg);
                    b.Lathe(new List<(float, float, float, float)> { (-1f, 0.5f, 0f, -1f), (-1f, 0f, 0f, -1f) }, Seg);
                    break;
            }
            var m = new Mesh { name = type.ToString() };
            m._v = b.v.ToArray(); m._n = b.n.ToArray(); m._uv = b.uv.ToArray(); m._t = b.t.ToArray();
            m.RecalculateBounds();
            return m;
        }

        sealed class Builder
        {
            internal readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            internal readonly List<Vector2> uv = new List<Vector2>();
            internal readonly List<int> t = new List<int>();

            /// <summary>A flat grid of nu by nv cells about the centre, facing along the normal.</summary>
            internal void Face(Vector3 centre, Vector3 uAxis, Vector3 vAxis, int nu, int nv, float sizeU, float sizeV, Vector3? normal = null)
            {
                Vector3 nrm = normal ?? Vector3.Cross(vAxis, uAxis).normalized;
                int start = v.Count;
                for (int j = 0; j <= nv; j++)
                    for (int i = 0; i <= nu; i++)
                    {
                        float fu = (float)i / nu, fv = (float)j / nv;
                        v.Add(centre + uAxis * ((fu - 0.5f) * sizeU) + vAxis * ((fv - 0.5f) * sizeV));
                        n.Add(nrm);
                        uv.Add(new Vector2(fu, fv));
                    }
                Cells(start, nu, nv);
            }

            /// <summary>Rows turned about the Y axis: each row is a height, a radius and the normal's radial and Y parts.</summary>
            internal void Lathe(List<(float y, float r, float nr, float ny)> rows, int seg)
            {
                int start = v.Count;
                for (int j = 0; j < rows.Count; j++)
                    for (int i = 0; i <= seg; i++)
                    {
                        double a = 2 * Math.PI * i / seg;
                        float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
                        var row = rows[j];
                        v.Add(new Vector3(row.r * cos, row.y, row.r * sin));
                        n.Add(new Vector3(row.nr * cos, row.ny, row.nr * sin).normalized);
                        uv.Add(new Vector2((float)i / seg, rows.Count > 1 ? (float)j / (rows.Count - 1) : 0f));
                    }
                Cells(start, seg, rows.Count - 1);
            }

            // Two triangles per grid cell, wound clockwise seen from the side the normals face;
            // cells collapsed to a point (the poles) are left out.
            void Cells(int start, int nu, int nv)
            {
                int w = nu + 1;
                for (int j = 0; j < nv; j++)
                    for (int i = 0; i < nu; i++)
                    {
                        int a = start + j * w + i, b = a + 1, c = a + w, d = c + 1;
                        Tri(a, c, d); Tri(a, d, b);
                    }
            }

            void Tri(int a, int b, int c)
            {
                Vector3 f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (f.sqrMagnitude < 1e-12f) return;
                if (Vector3.Dot(f, n[a] + n[b] + n[c]) < 0f) { int x = b; b = c; c = x; }
                t.Add(a); t.Add(b); t.Add(c);
            }
        }
    }
}
