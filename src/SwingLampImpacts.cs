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
        }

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
        public static void StandPosts(PostKind kind) { if (_posts.TryGetValue(kind, out var list) && list.Count > 0) throw new System.NotImplementedException("gap"); }

        /// <summary>Puts out a fallen lamp's bulb.</summary>
        public static void DarkenBulb(PostKind kind, int bulb) => throw new System.NotImplementedException("gap");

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
            float nx, float nz, float speed, List<Transform> fallen) => throw new System.NotImplementedException("gap");

        /// <summary>
        /// Pushes a car body (half width hw, half length hl, height h, heading sin/cos) at pos out
        /// of the posts it met coming from from; true when it met one.
        /// </summary>
        public static bool ResolveBody(Vector3 from, ref Vector3 pos, ref Vector3 vel, float sin, float cos, float hw, float hl, float h)
        {
            bool any = false;
            foreach (var list in _posts.Values) any |= list.Count > 0;
            if (!any) return false;
            throw new System.NotImplementedException("gap");
        }
    }
}
