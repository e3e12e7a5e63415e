// Stand-in for the Unity engine (headless): Physics queries and the physics step, LayerMask, RaycastHit.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };

        // The engine's built-in layers; the rest are unnamed.
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only the engine's built-in layer names are known here, so a layer named in the project's
        /// settings gives "" from LayerToName and -1 from NameToLayer (and adds nothing in
        /// GetMask), unlike Unity, which reads the project's own layer names.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(Names, layerName);
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    /// <summary>
    /// Only point, normal, distance, collider, rigidbody and transform exist on this stub's hit;
    /// Unity's RaycastHit also carries members such as triangleIndex, barycentricCoordinate and
    /// textureCoord.
    /// </summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        /// <summary>The body's transform when the collider is on one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                var rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast (2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        /// <summary>Whether queries that say UseGlobal see trigger colliders.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        const float Far = 1e6f;          // stands for an endless query where a length is needed
        /// <summary>
        /// Angular drag and the angular speed cap are fixed at Unity's defaults (0.05 and 7 rad/s);
        /// Advance never reads a body's own drag or cap settings and applies no linear drag, which
        /// Unity also leaves at zero by default.
        /// </summary>
        const float AngularDrag = 0.05f, MaxAngularSpeed = 7f, SleepAfter = 0.4f;

        // ------------------------------------------------------------------ queries

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Rays(origin, direction, maxDistance, layerMask, queryTriggerInteraction, hits);
            return hits.ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Rays(origin, direction, maxDistance, layerMask, queryTriggerInteraction, hits);
            return Fill(hits, results);
        }

        /// <summary>A sphere that starts out overlapping a collider does not report it.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => NearestSweep(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        /// <summary>Colliders the sphere starts in come back at distance 0, with point zero and
        /// the normal against the sweep.</summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Sweeps(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true, hits);
            return Fill(hits, results);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => NearestSweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlaps(position, position, radius, layerMask, queryTriggerInteraction, results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask = ~0, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlaps(point0, point1, radius, layerMask, queryTriggerInteraction, results);

        /// <summary>The way and distance that collider A, placed at its given pose, must move to
        /// stop overlapping B at its given pose.</summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero; distance = 0f;
            if (colliderA == null || colliderB == null) return false;
            var sa = new ShapeState(); var sb = new ShapeState();
            colliderA.Build(positionA, rotationA, colliderA.transform.lossyScale, sa);
            colliderB.Build(positionB, rotationB, colliderB.transform.lossyScale, sb);
            if (!sa.ok || !sb.ok) return false;
            if (!PushOut(sa.prim, colliderB, sb, out var push, out _)) return false;
            distance = push.magnitude;
            if (distance < 1e-7f) { distance = 0f; return false; }
            direction = push / distance;
            return true;
        }

        static bool SeesTriggers(QueryTriggerInteraction q)
            => q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);

        static bool Passes(Collider c, int mask, bool triggers)
            => c.live && (triggers || !c.isTrigger) && (mask & (1 << (c.gameObject.layer & 31))) != 0;

        /// <summary>
        /// Hits come back sorted nearest first here, and when results is too short the nearest ones
        /// are kept; Unity gives non-alloc hits in no set order.
        /// </summary>
        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static bool Nearest(Vector3 o, Vector3 d, float maxDist, int mask, QueryTriggerInteraction q, out RaycastHit best)
        {
            var hits = new List<RaycastHit>();
            Rays(o, d, maxDist, mask, q, hits);
            best = default;
            if (hits.Count == 0) return false;
            best = hits[0];
            foreach (var h in hits) if (h.m_Distance < best.m_Distance) best = h;
            return true;
        }

        static void Rays(Vector3 o, Vector3 d, float maxDist, int mask, QueryTriggerInteraction q, List<RaycastHit> into)
        {
            if (d.sqrMagnitude < 1e-12f || !(maxDist >= 0f)) return;
            d = d.normalized;
            bool trig = SeesTriggers(q);
            var all = new List<Collider>();
            Broad.Along(o, d, maxDist, all);
            for (int i = 0; i < all.Count; i++)
            {
                var c = all[i];
                if (!Passes(c, mask, trig)) continue;
                var s = c.state;
                if (!s.ok || !Geo.RayAabb(o, d, maxDist, s.min, s.max)) continue;
                if (RayCollider(c, o, d, maxDist, out var hit)) into.Add(hit);
            }
        }

        /// <summary>A ray against one collider; d is a unit vector. A ray that starts inside a
        /// solid shape does not see it.</summary>
        internal static bool RayCollider(Collider c, Vector3 o, Vector3 d, float maxDist, out RaycastHit hit)
        {
            hit = default;
            if (d.sqrMagnitude < 1e-12f) return false;
            d = d.normalized;
            var s = c.Current();
            if (!s.ok) return false;
            float t; Vector3 n, p;
            if (c is MeshCollider mc)
            {
                var lo = s.inv.MultiplyPoint3x4(o); var ld = s.inv.MultiplyVector(d);
                var ids = new List<int>();
                mc.shape.QueryRay(lo, ld, Math.Min(maxDist, Far), ids);
                t = float.MaxValue; n = Vector3.zero;
                foreach (int id in ids)
                {
                    var tri = mc.TriPrim(s, id, out bool good);
                    if (good && Geo.RayTri(o, d, maxDist, tri.a, tri.b, tri.t, out float tt, out var tn) && tt < t) { t = tt; n = tn; }
                }
                if (t == float.MaxValue) return false;
                p = o + d * t;
            }
            else if (s.prim.kind == Prim.Box)
            {
                if (!Geo.RayBox(o, d, maxDist, ref s.prim, out t, out n)) return false;
                p = o + d * t;
            }
            else if (Geo.Cast(o, o, 0f, d, maxDist, ref s.prim, out t, out p, out n) != Geo.Sweep.Hit) return false;
            hit = new RaycastHit { m_Point = p, m_Normal = n, m_Distance = t, m_Collider = c };
            return true;
        }

        static bool NearestSweep(Vector3 p, Vector3 q, float r, Vector3 d, float maxDist, int mask, QueryTriggerInteraction qt, out RaycastHit best)
        {
            var hits = new List<RaycastHit>();
            Sweeps(p, q, r, d, maxDist, mask, qt, false, hits);
            best = default;
            if (hits.Count == 0) return false;
            best = hits[0];
            foreach (var h in hits) if (h.m_Distance < best.m_Distance) best = h;
            return true;
        }

        /// <summary>Segment pq with radius r swept along d. Colliders it starts in are reported at
        /// distance 0 when overlaps is set, and left out otherwise.</summary>
        static void Sweeps(Vector3 p, Vector3 q, float r, Vector3 d, float maxDist, int mask, QueryTriggerInteraction qt,
                           bool overlaps, List<RaycastHit> into)
        {
            if (d.sqrMagnitude < 1e-12f || !(maxDist >= 0f)) return;
            d = d.normalized;
            r = Math.Max(0f, r);
            float reach = Math.Min(maxDist, Far);
            var e = new Vector3(r, r, r);
            var min = Vector3.Min(Vector3.Min(p, q), Vector3.Min(p + d * reach, q + d * reach)) - e;
            var max = Vector3.Max(Vector3.Max(p, q), Vector3.Max(p + d * reach, q + d * reach)) + e;
            bool trig = SeesTriggers(qt);
            var all = new List<Collider>();
            Broad.Near(min, max, all);
            var tris = new List<Prim>();
            for (int i = 0; i < all.Count; i++)
            {
                var c = all[i];
                if (!Passes(c, mask, trig)) continue;
                var s = c.state;
                if (!s.ok || !Geo.AabbOverlap(s.min, s.max, min, max)) continue;
                tris.Clear();
                if (c is MeshCollider mc) mc.Tris(s, min, max, tris); else tris.Add(s.prim);
                bool inside = false, got = false;
                float bestT = float.MaxValue; Vector3 bestP = Vector3.zero, bestN = Vector3.zero;
                for (int k = 0; k < tris.Count; k++)
                {
                    var prim = tris[k];
                    var res = Geo.Cast(p, q, r, d, maxDist, ref prim, out float t, out var hp, out var hn);
                    if (res == Geo.Sweep.Overlap) inside = true;
                    else if (res == Geo.Sweep.Hit && t < bestT) { bestT = t; bestP = hp; bestN = hn; got = true; }
                }
                if (inside && overlaps)
                    into.Add(new RaycastHit { m_Point = Vector3.zero, m_Normal = -d, m_Distance = 0f, m_Collider = c });
                else if (inside && !(c is MeshCollider)) continue;
                else if (got)
                    into.Add(new RaycastHit { m_Point = bestP, m_Normal = bestN, m_Distance = bestT, m_Collider = c });
            }
        }

        static int Overlaps(Vector3 p, Vector3 q, float r, int mask, QueryTriggerInteraction qt, Collider[] results)
        {
            var e = new Vector3(r, r, r);
            var min = Vector3.Min(p, q) - e; var max = Vector3.Max(p, q) + e;
            bool trig = SeesTriggers(qt);
            var all = new List<Collider>();
            Broad.Near(min, max, all);
            var tris = new List<Prim>();
            int n = 0;
            for (int i = 0; i < all.Count && n < results.Length; i++)
            {
                var c = all[i];
                if (!Passes(c, mask, trig)) continue;
                var s = c.state;
                if (!s.ok || !Geo.AabbOverlap(s.min, s.max, min, max)) continue;
                tris.Clear();
                if (c is MeshCollider mc) mc.Tris(s, min, max, tris); else tris.Add(s.prim);
                for (int k = 0; k < tris.Count; k++)
                {
                    var prim = tris[k];
                    if (Geo.Touches(p, q, r, ref prim)) { results[n++] = c; break; }
                }
            }
            return n;
        }

        /// <summary>How far prim A must move to leave collider B (state sb); a mesh's triangles
        /// push one after another.</summary>
        static bool PushOut(Prim A, Collider B, ShapeState sb, out Vector3 push, out Vector3 point)
        {
            push = Vector3.zero; point = Vector3.zero;
            if (B is MeshCollider mc)
            {
                A.Aabb(out var amin, out var amax);
                var tris = new List<Prim>();
                mc.Tris(sb, amin, amax, tris);
                bool any = false;
                for (int k = 0; k < tris.Count; k++)
                {
                    var tri = tris[k];
                    if (!Geo.Penetrate(ref A, ref tri, out var n, out float depth, out var pt)) continue;
                    push += n * depth; A.Move(n * depth); point = pt; any = true;
                }
                return any && push.sqrMagnitude > 0f;
            }
            var bp = sb.prim;
            if (!Geo.Penetrate(ref A, ref bp, out var dir, out float dist, out point)) return false;
            push = dir * dist;
            return dist > 0f;
        }

        // ------------------------------------------------------------------ the step

        sealed class Touch
        {
            public Collider x, y;            // the normal points from y toward x
            public Vector3 relative;         // y's velocity less x's
            public readonly List<ContactPoint> points = new List<ContactPoint>();
            public bool quiet;               // a sleeping body's contact: kept, not reported
        }

        sealed class Same : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) a, (Collider, Collider) b) => ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            public int GetHashCode((Collider, Collider) k) => RuntimeHelpers.GetHashCode(k.Item1) * 31 + RuntimeHelpers.GetHashCode(k.Item2);
        }

        static Dictionary<(Collider, Collider), Touch> _touching = new Dictionary<(Collider, Collider), Touch>(new Same());
        static Dictionary<(Collider, Collider), Touch> _inside = new Dictionary<(Collider, Collider), Touch>(new Same());

        static (Collider, Collider) Key(Collider a, Collider b)
            => RuntimeHelpers.GetHashCode(a) <= RuntimeHelpers.GetHashCode(b) ? (a, b) : (b, a);

        static bool Alive(Rigidbody b) => (object)b != null && !b.destroyed && b.gameObject.activeInHierarchy;

        /// <summary>One physics step: bodies fall and move, are pushed out of what they hit, and
        /// the scripts on both sides hear of contacts and triggers.</summary>
        public static void Simulate(float step)
        {
            // This stub steps whenever it is called, whatever the simulation mode; Unity runs
            // Physics.Simulate only when scripts have been set to drive the simulation.
            if (!(step > 0f)) return;
            Broad.Sync();
            var touching = new Dictionary<(Collider, Collider), Touch>(new Same());
            var inside = new Dictionary<(Collider, Collider), Touch>(new Same());
            var bodies = Rigidbody.All.ToArray();
            var own = new List<Collider>();
            foreach (var b in bodies)
            {
                if (!Alive(b)) continue;
                if (b.hasMove) { b.transform.position = b.movePos; b.hasMove = false; }
                if (b.hasTurn) { b.transform.rotation = b.moveRot; b.hasTurn = false; }
                if (b.isKinematic || b.asleep)
                {
                    b.accel = b.dv = b.angAccel = b.dw = Vector3.zero;
                    if (b.asleep) KeepQuiet(b, own, touching);
                    continue;
                }
                Advance(b, step, own, touching);
            }
            foreach (var b in bodies) if (Alive(b)) Triggers(b, own, inside);
            var wasTouching = _touching; var wasInside = _inside;
            _touching = touching; _inside = inside;
            Report(touching, wasTouching, "OnCollision", false);
            Report(inside, wasInside, "OnTrigger", true);
        }

        static void KeepQuiet(Rigidbody b, List<Collider> own, Dictionary<(Collider, Collider), Touch> touching)
        {
            b.Colliders(own);
            foreach (var kv in _touching)
                if (own.Contains(kv.Value.x) || own.Contains(kv.Value.y))
                {
                    kv.Value.quiet = true;
                    touching[kv.Key] = kv.Value;
                }
        }

        static void Advance(Rigidbody b, float dt, List<Collider> own, Dictionary<(Collider, Collider), Touch> touching)
        {
            var tr = b.transform;
            var v = b.linearVelocity; var w = b.angularVelocity;
            v += ((b.useGravity ? gravity : Vector3.zero) + b.accel) * dt + b.dv;
            w += b.angAccel * dt + b.dw;
            b.accel = b.dv = b.angAccel = b.dw = Vector3.zero;
            w *= Math.Max(0f, 1f - AngularDrag * dt);
            if (w.magnitude > MaxAngularSpeed) w = w.normalized * MaxAngularSpeed;

            own.Clear();
            if (b.detectCollisions)
            {
                b.Colliders(own);
                own.RemoveAll(c => c.isTrigger || !c.Current().ok);
            }
            // Thin bodies take the step in parts so that they can't pass through a wall.
            float thin = 1f;
            foreach (var c in own) thin = Math.Min(thin, Math.Max(0.02f, c.Current().prim.MinThickness));
            int parts = own.Count == 0 ? 1 : Math.Clamp((int)Math.Ceiling(v.magnitude * dt / (0.5f * thin)), 1, 16);
            float h = dt / parts;

            // What the body may meet this step: colliders near its path.
            var near = new List<Collider>();
            if (own.Count > 0)
            {
                Vector3 mn = own[0].Current().min, mx = own[0].Current().max;
                foreach (var c in own) { mn = Vector3.Min(mn, c.Current().min); mx = Vector3.Max(mx, c.Current().max); }
                var pad = new Vector3(0.05f, 0.05f, 0.05f) + Collider.Abs(v * dt) + Vector3.one * (w.magnitude * dt * (mx - mn).magnitude);
                mn -= pad; mx += pad;
                var all = new List<Collider>();
                Broad.Near(mn, mx, all);
                for (int i = 0; i < all.Count; i++)
                {
                    var c = all[i];
                    if (!c.live || c.isTrigger || own.Contains(c)) continue;
                    var s = c.Current();
                    if (!s.ok || !Geo.AabbOverlap(s.min, s.max, mn, mx)) continue;
                    var ob = c.attachedRigidbody;
                    if (ReferenceEquals(ob, b) || ((object)ob != null && !ob.detectCollisions)) continue;
                    near.Add(c);
                }
            }

            for (int part = 0; part < parts; part++)
            {
                tr.position += v * h;
                float turn = w.magnitude * h;
                if (turn > 1e-7f) tr.rotation = Quaternion.AngleAxis(turn * Mathf.Rad2Deg, w.normalized) * tr.rotation;
                if (near.Count > 0) Resolve(b, own, near, ref v, ref w, h, touching);
            }
            b.SetVelocities(v, w);

            // A body that stays this slow for a while goes to sleep.
            if (0.5f * (v.sqrMagnitude + w.sqrMagnitude) < b.sleepThreshold)
            {
                b.still += dt;
                if (b.still >= SleepAfter) { b.asleep = true; b.SetVelocities(Vector3.zero, Vector3.zero); }
            }
            else b.still = 0f;
        }

        static void Resolve(Rigidbody b, List<Collider> own, List<Collider> near, ref Vector3 v, ref Vector3 w, float h,
                            Dictionary<(Collider, Collider), Touch> touching)
        {
            var tr = b.transform;
            for (int pass = 0; pass < 2; pass++)
            {
                bool moved = false;
                foreach (var A in own)
                {
                    foreach (var C in near)
                    {
                        if (!C.live) continue;
                        var sa = A.Current(); var sc = C.Current();
                        if (!sa.ok || !sc.ok) continue;
                        sa.prim.Aabb(out var amin, out var amax);
                        if (!Geo.AabbOverlap(amin, amax, sc.min, sc.max)) continue;
                        if (!PushOut(sa.prim, C, sc, out var push, out var point)) continue;
                        float depth = push.magnitude;
                        if (depth < 1e-6f) continue;
                        var n = push / depth;
                        var ob = C.attachedRigidbody;
                        bool dynamic = Alive(ob) && !ob.isKinematic;
                        var vo = dynamic ? ob.linearVelocity : Vector3.zero;

                        var key = Key(A, C);
                        if (!touching.TryGetValue(key, out var t))
                            touching[key] = t = new Touch { x = A, y = C, relative = vo - v };
                        // At most four contact points are kept per pair here; Unity can report
                        // more per collision.
                        if (ReferenceEquals(t.x, A) && t.points.Count < 4)
                            t.points.Add(new ContactPoint { m_Point = point, m_Normal = n, m_This = A });

                        // The closing speed along the normal is removed in full, and contacts
                        // never change w except by damping, so material bounciness and contact
                        // torque, which Unity applies, play no part in this stub.
                        if (dynamic)
                        {
                            tr.position += push * 0.5f;
                            ob.transform.position -= push * 0.5f;
                            float closing = Vector3.Dot(v - vo, n);
                            if (closing < 0f)
                            {
                                float j = -closing / (1f / b.mass + 1f / ob.mass);
                                v += n * (j / b.mass);
                                ob.linearVelocity = vo - n * (j / ob.mass);
                            }
                        }
                        else
                        {
                            tr.position += push;
                            float into = Vector3.Dot(v, n);
                            if (into < 0f)
                            {
                                v -= n * into;
                                // Friction takes off sliding speed in step with the push.
                                var slide = v - n * Vector3.Dot(v, n);
                                float sl = slide.magnitude, cut = PhysicsMaterial.Between(A, C) * -into;
                                v -= sl <= cut ? slide : slide * (cut / sl);
                            }
                            w *= Math.Max(0f, 1f - 10f * h);
                        }
                        moved = true;
                    }
                }
                if (!moved) break;
            }
        }

        static void Triggers(Rigidbody b, List<Collider> own, Dictionary<(Collider, Collider), Touch> inside)
        {
            b.Colliders(own);
            if (own.Count == 0) return;
            var all = new List<Collider>();
            foreach (var A in own)
            {
                var sa = A.Current();
                if (!sa.ok) continue;
                Broad.Near(sa.min, sa.max, all);
                for (int i = 0; i < all.Count; i++)
                {
                    var C = all[i];
                    if (!C.live || ReferenceEquals(C, A) || !(A.isTrigger || C.isTrigger)) continue;
                    var sc = C.Current();
                    if (!sc.ok || !Geo.AabbOverlap(sa.min, sa.max, sc.min, sc.max)) continue;
                    if (ReferenceEquals(C.attachedRigidbody, b)) continue;
                    var key = Key(A, C);
                    if (inside.ContainsKey(key)) continue;
                    if (Overlap(A, sa, C, sc)) inside[key] = new Touch { x = A, y = C };
                }
            }
        }

        static bool Overlap(Collider A, ShapeState sa, Collider C, ShapeState sc)
        {
            if (A is MeshCollider && !(C is MeshCollider)) return PushOut(sc.prim, A, sa, out _, out _);
            if (PushOut(sa.prim, C, sc, out _, out _)) return true;
            // A core inside the other shape counts too.
            var core = sa.prim.kind == Prim.Box ? sa.prim.c : sa.prim.a;
            var cp = sc.prim;
            return !(C is MeshCollider) && (core - cp.Core(core)).sqrMagnitude < 1e-10f;
        }

        /// <summary>Enter for new pairs, Stay for held ones, Exit for those gone; both sides hear.</summary>
        static void Report(Dictionary<(Collider, Collider), Touch> now, Dictionary<(Collider, Collider), Touch> was, string prefix, bool trigger)
        {
            var sends = new List<(Collider me, Collider other, string method, Touch t, bool first)>();
            foreach (var kv in now)
            {
                if (kv.Value.quiet) continue;
                string m = prefix + (was.ContainsKey(kv.Key) ? "Stay" : "Enter");
                sends.Add((kv.Value.x, kv.Value.y, m, kv.Value, true));
                sends.Add((kv.Value.y, kv.Value.x, m, kv.Value, false));
            }
            foreach (var kv in was)
            {
                if (now.ContainsKey(kv.Key) || !kv.Value.x.live || !kv.Value.y.live) continue;
                sends.Add((kv.Value.x, kv.Value.y, prefix + "Exit", null, true));
                sends.Add((kv.Value.y, kv.Value.x, prefix + "Exit", null, false));
            }
            foreach (var (me, other, method, t, first) in sends)
            {
                if (me == null || other == null) continue;
                object arg = other;
                if (!trigger)
                {
                    var col = new Collision { other = other };
                    if (t != null)
                    {
                        col.m_Relative = first ? t.relative : -t.relative;
                        col.contacts = new ContactPoint[t.points.Count];
                        for (int i = 0; i < t.points.Count; i++)
                        {
                            var cp = t.points[i];
                            col.contacts[i] = first ? cp : new ContactPoint { m_Point = cp.m_Point, m_Normal = -cp.m_Normal, m_This = me };
                        }
                    }
                    arg = col;
                }
                var go = me.gameObject;
                if (go != null) UnityEngine.Headless.Host.Message(go, method, arg);
                var rb = me != null ? me.attachedRigidbody : null;
                if (rb != null && rb.gameObject != go) UnityEngine.Headless.Host.Message(rb.gameObject, method, arg);
            }
        }
    }
}
