// Stand-in for the Unity engine (headless): Collider and its box, sphere, capsule and mesh kinds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum MeshColliderCookingOptions
    {
        None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16
    }

    /// <summary>A collider's shape at one pose, in world space.</summary>
    internal sealed class ShapeState
    {
        public bool ok;
        public Prim prim;              // the whole shape; for a mesh, its box
        public Vector3 min, max;       // world bounds
        public Matrix4x4 m, inv;       // mesh only: local to world and back
    }

    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    /// <summary>A collider's surface: its friction and how it combines with the other's.</summary>
    public class PhysicsMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }

        /// <summary>The sliding friction between two colliders' surfaces, Unity's way: the higher-ranked
        /// combine mode (Maximum, Multiply, Minimum, Average) of the two wins.</summary>
        internal static float Between(Collider a, Collider b)
        {
            var ma = a.sharedMaterial; var mb = b.sharedMaterial;
            float fa = ma != null ? ma.dynamicFriction : 0.6f, fb = mb != null ? mb.dynamicFriction : 0.6f;
            var ca = ma != null ? ma.frictionCombine : PhysicsMaterialCombine.Average;
            var cb = mb != null ? mb.frictionCombine : PhysicsMaterialCombine.Average;
            switch (Rank(ca) >= Rank(cb) ? ca : cb)
            {
                case PhysicsMaterialCombine.Minimum: return Math.Min(fa, fb);
                case PhysicsMaterialCombine.Multiply: return fa * fb;
                case PhysicsMaterialCombine.Maximum: return Math.Max(fa, fb);
                default: return (fa + fb) * 0.5f;
            }
        }

        static int Rank(PhysicsMaterialCombine c) =>
            c == PhysicsMaterialCombine.Maximum ? 3 : c == PhysicsMaterialCombine.Multiply ? 2 : c == PhysicsMaterialCombine.Minimum ? 1 : 0;
    }

    public class Collider : Component
    {
        /// <summary>Every collider that is attached, live or not.</summary>
        internal static readonly List<Collider> All = new List<Collider>();
        internal int index = -1;
        internal bool live;
        // Broadphase bookkeeping: the grid columns it is filed under, and the last query that took it.
        internal bool placed, big;
        internal int cx0, cz0, cx1, cz1, stamp;
        bool _enabled = true;
        internal ShapeState state = new ShapeState();
        bool _dirty = true;
        // The pose the state was built from: each transform up the chain with its local values.
        Transform[] _chain = new Transform[4];
        Vector3[] _lp = new Vector3[4], _ls = new Vector3[4];
        Quaternion[] _lr = new Quaternion[4];
        int _chainLen;

        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Relive(); }
        }
        public bool isTrigger { get; set; }
        /// <summary>Its surface: the friction a body sliding on it meets; none set is the default.</summary>
        public PhysicsMaterial sharedMaterial { get; set; }
        /// <summary>
        /// In Unity, reading material first gives the collider its own copy of a shared material.
        /// This stub just passes the shared one through, so changing friction via material changes
        /// every collider that shares it.
        /// </summary>
        public PhysicsMaterial material { get => sharedMaterial; set => sharedMaterial = value; }

        /// <summary>The nearest Rigidbody on this object or above it.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; (object)t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if ((object)rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>
        /// Unity gives an empty box for a disabled collider or an inactive object. This stub builds
        /// the box from Current() whether or not the collider is live, so a disabled collider still
        /// reports its shape's bounds. It falls back to a zero-size box at the transform position
        /// only when the shape could not be built.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var s = Current();
                var b = new Bounds();
                if (s.ok) b.SetMinMax(s.min, s.max); else b.center = transform.position;
                return b;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!live) return false;
            return Physics.RayCollider(this, ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        internal override void EngineAdded()
        {
            state = new ShapeState(); _chain = new Transform[4]; _lp = new Vector3[4]; _ls = new Vector3[4]; _lr = new Quaternion[4];
            _chainLen = 0; _dirty = true; index = -1; placed = big = false;
            Fit();
            index = All.Count; All.Add(this);
            Relive();
            Broad.fresh.Add(this);
        }

        internal override void EngineRemoved()
        {
            if (index >= 0 && index < All.Count && ReferenceEquals(All[index], this))
            {
                var last = All[All.Count - 1];
                All[index] = last; last.index = index;
                All.RemoveAt(All.Count - 1);
            }
            index = -1;
            Broad.Remove(this);
            if (live) { live = false; Rigidbody.WakeAll(); }
        }

        internal override void EngineActiveChanged() => Relive();

        void Relive()
        {
            bool now = _enabled && index >= 0 && !destroyed && gameObject.activeInHierarchy;
            if (now == live) return;
            live = now;
            _dirty = true;
            if (now) Broad.fresh.Add(this);
            else { Broad.Remove(this); Rigidbody.WakeAll(); }
        }

        /// <summary>Sizes a new collider to the object's mesh, as the engine does.</summary>
        internal virtual void Fit() { }

        internal void Dirty() { _dirty = true; if (live) Broad.fresh.Add(this); }

        /// <summary>The shape at the transform's pose now, rebuilt when the pose or a size changed.</summary>
        internal ShapeState Current()
        {
            if (!_dirty && SamePose()) return state;
            _dirty = false;
            _chainLen = 0;
            for (var t = transform; (object)t != null; t = t.parent)
            {
                if (_chainLen == _chain.Length)
                {
                    Array.Resize(ref _chain, _chainLen * 2); Array.Resize(ref _lp, _chainLen * 2);
                    Array.Resize(ref _ls, _chainLen * 2); Array.Resize(ref _lr, _chainLen * 2);
                }
                _chain[_chainLen] = t; _lp[_chainLen] = t.localPosition; _lr[_chainLen] = t.localRotation; _ls[_chainLen] = t.localScale;
                _chainLen++;
            }
            var tr = transform;
            Build(tr.position, tr.rotation, tr.lossyScale, state);
            Broad.Place(this);
            return state;
        }

        bool SamePose()
        {
            int i = 0;
            for (var t = transform; (object)t != null; t = t.parent, i++)
            {
                if (i >= _chainLen || !ReferenceEquals(_chain[i], t)) return false;
                var p = t.localPosition; var q = t.localRotation; var s = t.localScale;
                var p0 = _lp[i]; var q0 = _lr[i]; var s0 = _ls[i];
                if (p.x != p0.x || p.y != p0.y || p.z != p0.z || s.x != s0.x || s.y != s0.y || s.z != s0.z
                    || q.x != q0.x || q.y != q0.y || q.z != q0.z || q.w != q0.w) return false;
            }
            return i == _chainLen;
        }

        /// <summary>Fills s with the shape at the given world pose of this collider's transform.</summary>
        internal virtual void Build(Vector3 pos, Quaternion rot, Vector3 scale, ShapeState s) { s.ok = false; }

        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        internal static void BoxPrim(Vector3 pos, Quaternion rot, Vector3 scale, Vector3 center, Vector3 size, ShapeState s)
        {
            s.prim = new Prim
            {
                kind = Prim.Box,
                c = pos + rot * Vector3.Scale(center, scale),
                x = rot * Vector3.right, y = rot * Vector3.up, z = rot * Vector3.forward,
                h = Abs(Vector3.Scale(size, scale)) * 0.5f,
            };
            s.prim.Aabb(out s.min, out s.max);
            s.ok = true;
        }

        /// <summary>The mesh filter's mesh on this object, if any.</summary>
        internal Mesh OwnMesh()
        {
            var mf = gameObject.GetComponent<MeshFilter>();
            return (object)mf != null ? mf.sharedMesh : null;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 _center, _size = Vector3.one;
        public Vector3 center { get => _center; set { _center = value; Dirty(); } }
        public Vector3 size { get => _size; set { _size = value; Dirty(); } }

        internal override void Fit()
        {
            var mesh = OwnMesh();
            if ((object)mesh != null) { _center = mesh.bounds.center; _size = mesh.bounds.size; }
        }

        internal override void Build(Vector3 pos, Quaternion rot, Vector3 scale, ShapeState s)
            => BoxPrim(pos, rot, scale, _center, _size, s);
    }

    public class SphereCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f;
        public Vector3 center { get => _center; set { _center = value; Dirty(); } }
        public float radius { get => _radius; set { _radius = value; Dirty(); } }

        internal override void Fit()
        {
            var mesh = OwnMesh();
            if ((object)mesh == null) return;
            var e = mesh.bounds.extents;
            _center = mesh.bounds.center; _radius = Math.Max(e.x, Math.Max(e.y, e.z));
        }

        internal override void Build(Vector3 pos, Quaternion rot, Vector3 scale, ShapeState s)
        {
            var a = Abs(scale);
            var c = pos + rot * Vector3.Scale(_center, scale);
            s.prim = new Prim { kind = Prim.Seg, a = c, b = c, c = c, r = Math.Abs(_radius) * Math.Max(a.x, Math.Max(a.y, a.z)) };
            s.prim.Aabb(out s.min, out s.max);
            s.ok = true;
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 _center;
        float _radius = 0.5f, _height = 2f;
        int _direction = 1;
        public Vector3 center { get => _center; set { _center = value; Dirty(); } }
        public float radius { get => _radius; set { _radius = value; Dirty(); } }
        public float height { get => _height; set { _height = value; Dirty(); } }
        /// <summary>The axis the capsule runs along: 0 x, 1 y, 2 z.</summary>
        public int direction { get => _direction; set { _direction = value; Dirty(); } }

        internal override void Fit()
        {
            var mesh = OwnMesh();
            if ((object)mesh == null) return;
            var e = mesh.bounds.extents;
            _direction = e.x > e.y && e.x > e.z ? 0 : e.z > e.y ? 2 : 1;
            _center = mesh.bounds.center;
            _height = e[_direction] * 2f;
            _radius = Math.Max(e[(_direction + 1) % 3], e[(_direction + 2) % 3]);
        }

        internal override void Build(Vector3 pos, Quaternion rot, Vector3 scale, ShapeState s)
        {
            var a = Abs(scale);
            int d = Math.Clamp(_direction, 0, 2);
            float along = a[d], across = Math.Max(a[(d + 1) % 3], a[(d + 2) % 3]);
            float r = Math.Abs(_radius) * across;
            float half = Math.Max(0f, Math.Abs(_height) * along * 0.5f - r);
            var axis = rot * (d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward);
            var c = pos + rot * Vector3.Scale(_center, scale);
            s.prim = new Prim { kind = Prim.Seg, a = c - axis * half, b = c + axis * half, c = c, r = r };
            s.prim.Aabb(out s.min, out s.max);
            s.ok = true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh _mesh;
        internal MeshShape shape;
        /// <summary>
        /// convex is only stored. Build and Tris here treat the mesh as its triangles and its box
        /// either way, whereas Unity uses the mesh's convex hull when convex is set.
        /// </summary>
        public bool convex { get; set; }
        /// <summary>
        /// The defaults match Unity's, but in this stub the options are only stored. The sharedMesh
        /// setter hands the mesh to MeshShape.From without them, so changing them alters nothing
        /// about how the mesh is read.
        /// </summary>
        public MeshColliderCookingOptions cookingOptions { get; set; } =
            MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning
            | MeshColliderCookingOptions.WeldColocatedVertices | MeshColliderCookingOptions.UseFastMidphase;

        /// <summary>The mesh is taken as it is when assigned; later edits need it assigned again.</summary>
        public Mesh sharedMesh
        {
            get => _mesh;
            set { _mesh = value; shape = (object)value != null ? MeshShape.From(value) : null; Dirty(); }
        }

        internal override void Fit()
        {
            var mesh = OwnMesh();
            if ((object)mesh != null && (object)_mesh == null) sharedMesh = mesh;
        }

        internal override void Build(Vector3 pos, Quaternion rot, Vector3 scale, ShapeState s)
        {
            s.ok = shape != null && shape.Triangles > 0;
            if (!s.ok) return;
            s.m = Matrix4x4.TRS(pos, rot, scale);
            s.inv = s.m.inverse;
            // The mesh's box stands for it where a body's own shape is needed.
            var c = s.m.MultiplyPoint3x4((shape.min + shape.max) * 0.5f);
            var ex = s.m.MultiplyVector(Vector3.right); var ey = s.m.MultiplyVector(Vector3.up); var ez = s.m.MultiplyVector(Vector3.forward);
            var e = (shape.max - shape.min) * 0.5f;
            s.prim = new Prim
            {
                kind = Prim.Box, c = c,
                x = ex.normalized, y = ey.normalized, z = ez.normalized,
                h = new Vector3(e.x * ex.magnitude, e.y * ey.magnitude, e.z * ez.magnitude),
            };
            s.prim.Aabb(out s.min, out s.max);
        }

        /// <summary>The world triangles of state s whose bounds meet the world box.</summary>
        internal void Tris(ShapeState s, Vector3 wmin, Vector3 wmax, List<Prim> into)
        {
            if (!s.ok) return;
            Vector3 lmin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), lmax = -lmin;
            for (int i = 0; i < 8; i++)
            {
                var w = new Vector3((i & 1) != 0 ? wmax.x : wmin.x, (i & 2) != 0 ? wmax.y : wmin.y, (i & 4) != 0 ? wmax.z : wmin.z);
                var l = s.inv.MultiplyPoint3x4(w);
                lmin = Vector3.Min(lmin, l); lmax = Vector3.Max(lmax, l);
            }
            var ids = new List<int>();
            shape.Query(lmin, lmax, ids);
            foreach (int id in ids)
            {
                var p = TriPrim(s, id, out bool good);
                if (good) into.Add(p);
            }
        }

        internal Prim TriPrim(ShapeState s, int id, out bool good)
        {
            shape.Corners(id, out var a, out var b, out var c);
            a = s.m.MultiplyPoint3x4(a); b = s.m.MultiplyPoint3x4(b); c = s.m.MultiplyPoint3x4(c);
            var n = Vector3.Cross(b - a, c - a);
            float len = n.magnitude;
            good = len > 1e-10f;
            return new Prim { kind = Prim.Tri, a = a, b = b, t = c, c = (a + b + c) / 3f, n = good ? n / len : Vector3.up };
        }
    }
}
