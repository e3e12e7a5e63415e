using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Lamp posts that cars and blows knock down: the standing posts of each kind, cutting a
    /// fallen post out of its shared mesh, and the falling piece.
    /// </summary>
    public static class SwingLampImpacts
    {
        /// <summary>Which set of posts: the park's own.</summary>
        public enum PostKind { Park }

        /// <summary>One standing post: its foot (source units), radius and height, its lamp index and shared collider.</summary>
        struct Post
        {
            public Vector3 foot;
            public float radius, top;
            public int index;
            public MeshCollider col;
            /// <summary>True once it has been knocked down.</summary>
            public bool down;
        }

        const float U = 6.76f;
        /// <summary>The least speed (source units a second) that knocks a post down, and the share of its speed a car keeps.</summary>
        const float FellSpeed = 20f, KeepSpeed = 0.8f;

        static readonly Dictionary<PostKind, List<Post>> _posts = new Dictionary<PostKind, List<Post>>();

        /// <summary>Registers a standing post.</summary>
        public static void AddPost(PostKind kind, Vector3 foot, float radius, float top, int index, MeshCollider col)
        {
            if (!_posts.TryGetValue(kind, out var list)) _posts[kind] = list = new List<Post>();
            list.Add(new Post { foot = foot, radius = radius, top = top, index = index, col = col });
        }

        /// <summary>Forgets every post of the kind.</summary>
        public static void ClearPosts(PostKind kind) { if (_posts.TryGetValue(kind, out var list)) list.Clear(); }

        /// <summary>Stands every knocked-down post of the kind up again.</summary>
        public static void StandPosts(PostKind kind)
        {
            if (!_posts.TryGetValue(kind, out var list)) return;
            for (int i = 0; i < list.Count; i++)
            {
                var p = list[i];
                if (!p.down) continue;
                p.down = false;
                list[i] = p;
                SwingStreetLamps.SetDark(Bulb(kind, p.index), false);
            }
        }

        /// <summary>The bulb number of lamp index of the kind.</summary>
        static int Bulb(PostKind kind, int index) => SwingStreetLamps.ParkBulb(index);

        /// <summary>Puts out a fallen lamp's bulb.</summary>
        public static void DarkenBulb(PostKind kind, int bulb) => SwingStreetLamps.SetDark(bulb, true);

        /// <summary>
        /// A mesh of the count vertices from v0 of a shared mesh (and the triangles wholly among
        /// them), moved so foot is its origin.
        /// </summary>
        public static Mesh Slice(Vector3[] verts, int[] tris, int v0, int count, Vector3 foot, string name)
        {
            var v = new Vector3[count];
            for (int i = 0; i < count; i++) v[i] = verts[v0 + i] - foot;
            var t = new List<int>();
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i] - v0, b = tris[i + 1] - v0, c = tris[i + 2] - v0;
                if (a < 0 || b < 0 || c < 0 || a >= count || b >= count || c >= count) continue;
                t.Add(a); t.Add(b); t.Add(c);
            }
            var m = new Mesh { name = name };
            m.vertices = v;
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Drops the cut-out post: it topples along nx, nz at speed; fallen receives it.</summary>
        public static void SpawnPostFaller(PostKind kind, Mesh mesh, Material mat, Vector3 foot, float height, float radius,
            float nx, float nz, float speed, List<Transform> fallen)
        {
            var go = new GameObject("Fallen" + kind + "Lamp", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.position = foot;
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            // A capsule up the post, from its foot to its top.
            var col = go.AddComponent<CapsuleCollider>();
            col.direction = 1;
            col.height = height / U;
            col.radius = radius / U;
            col.center = new Vector3(0f, height * 0.5f / U, 0f);
            if (fallen != null) foreach (var t in fallen) if (t) t.SetParent(go.transform, true);
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = 120f;
            // It topples away along nx, nz: turning about the level axis across that way, pushed at
            // a share of the blow's speed.
            var away = new Vector3(nx, 0f, nz);
            if (away.sqrMagnitude < 1e-6f) away = Vector3.forward;
            away.Normalize();
            rb.linearVelocity = away * (speed / U * 0.5f);
            rb.angularVelocity = Vector3.Cross(Vector3.up, away) * Mathf.Clamp(speed / U * 0.4f, 0.8f, 4f);
            go.AddComponent<SwingLooseLamp>();
        }

        /// <summary>
        /// Pushes a car body (half width hw, half length hl, height h, heading sin/cos) at pos out
        /// of the posts it met coming from from; true when it met one.
        /// </summary>
        public static bool ResolveBody(Vector3 from, ref Vector3 pos, ref Vector3 vel, float sin, float cos, float hw, float hl, float h)
        {
            bool any = false;
            foreach (var list in _posts.Values) any |= list.Count > 0;
            if (!any) return false;
            bool met = false;
            foreach (var pair in _posts)
            {
                var list = pair.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    var p = list[i];
                    if (p.down || pos.y > p.foot.y + p.top || pos.y + h < p.foot.y) continue;
                    // The post's foot in the body's frame: x across it, z along its heading.
                    float dx = p.foot.x - pos.x, dz = p.foot.z - pos.z;
                    float lx = dx * cos - dz * sin, lz = dx * sin + dz * cos;
                    if (Mathf.Abs(lx) > hw + p.radius || Mathf.Abs(lz) > hl + p.radius) continue;
                    met = true;
                    float speed = new Vector2(vel.x, vel.z).magnitude;
                    if (speed >= FellSpeed)
                    {
                        // Hard enough: it goes down away from the body, and the body loses a little way.
                        p.down = true;
                        list[i] = p;
                        if (pair.Key == PostKind.Park) SwingCentralPark.FellLamp(p.index, vel.x / speed, vel.z / speed, speed);
                        vel.x *= KeepSpeed;
                        vel.z *= KeepSpeed;
                        continue;
                    }
                    // Too slow to fell it: the body stops where it was.
                    pos.x = from.x;
                    pos.z = from.z;
                    vel.x = 0f;
                    vel.z = 0f;
                }
            }
            return met;
        }
    }
}
