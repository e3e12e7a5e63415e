using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The free-run course mission: whether it runs, its results, whether the story's run is done,
    /// and the ring markers' parts that other missions borrow (glowing discs, rings and columns).
    /// </summary>
    public sealed class SwingCourseMission : MonoBehaviour
    {
        /// <summary>True while a course run is on.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while it stands in a ring and the Y button is its.</summary>
        public static bool OwnsY { get; private set; }
        /// <summary>True while its results are on screen.</summary>
        public static bool ResultsUp { get; private set; }
        /// <summary>The saved flag of the story's course run, as the range keeps its own.</summary>
        public const string StoryRunKey = "swing.story.course.run";
        /// <summary>True once the story's course run is done.</summary>
        public static bool StoryRunDone => PlayerPrefs.GetInt(StoryRunKey, 0) == 1;

        /// <summary>A texture 1 wide that fades from clear at the bottom to solid at the top.</summary>
        public static Texture2D FadeUp()
        {
            const int H = 64;
            var t = new Texture2D(1, H, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            for (int y = 0; y < H; y++) t.SetPixel(0, y, new Color(1f, 1f, 1f, y / (H - 1f)));
            t.Apply();
            return t;
        }

        /// <summary>An unlit solid material.</summary>
        public static Material Solid(string name, Color c)
        {
            return new Material(Shader.Find("Unlit/Color")) { name = name, color = c };
        }

        /// <summary>An unlit see-through material, faded by tex when given.</summary>
        public static Material Glow(string name, Color c, Texture tex)
        {
            var m = new Material(Shader.Find("Sprites/Default")) { name = name, color = c };
            if (tex != null) m.mainTexture = tex;
            return m;
        }

        /// <summary>A flat disc of the radius, facing up.</summary>
        public static Mesh Disc(float radius, int sides)
        {
            var v = new Vector3[sides + 1];
            var uv = new Vector2[sides + 1];
            var tri = new int[sides * 3];
            v[0] = Vector3.zero; uv[0] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                v[i + 1] = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * radius;
                uv[i + 1] = new Vector2(0.5f + 0.5f * Mathf.Sin(a), 0.5f + 0.5f * Mathf.Cos(a));
                tri[i * 3] = 0; tri[i * 3 + 1] = i + 1; tri[i * 3 + 2] = (i + 1) % sides + 1;
            }
            return Built("Disc", v, uv, tri);
        }

        /// <summary>A flat ring between the two radii, facing up.</summary>
        public static Mesh Ring(float inner, float outer, int sides)
        {
            var v = new Vector3[sides * 2];
            var uv = new Vector2[sides * 2];
            var tri = new int[sides * 6];
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                var d = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a));
                v[i * 2] = d * inner; v[i * 2 + 1] = d * outer;
                uv[i * 2] = new Vector2(i / (float)sides, 0f); uv[i * 2 + 1] = new Vector2(i / (float)sides, 1f);
                int n = (i + 1) % sides, k = i * 6;
                tri[k] = i * 2; tri[k + 1] = i * 2 + 1; tri[k + 2] = n * 2 + 1;
                tri[k + 3] = i * 2; tri[k + 4] = n * 2 + 1; tri[k + 5] = n * 2;
            }
            return Built("Ring", v, uv, tri);
        }

        /// <summary>An open tube of the radius and height, standing on the ground; v runs up it.</summary>
        public static Mesh Tube(float radius, float height, int sides)
        {
            var v = new Vector3[sides * 2];
            var uv = new Vector2[sides * 2];
            var tri = new int[sides * 12];
            for (int i = 0; i < sides; i++)
            {
                float a = i * Mathf.PI * 2f / sides;
                var d = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * radius;
                v[i * 2] = d; v[i * 2 + 1] = d + Vector3.up * height;
                uv[i * 2] = new Vector2(i / (float)sides, 0f); uv[i * 2 + 1] = new Vector2(i / (float)sides, 1f);
                int n = (i + 1) % sides, k = i * 12;
                // Both faces, so it is seen from inside the ring too.
                tri[k] = i * 2; tri[k + 1] = i * 2 + 1; tri[k + 2] = n * 2 + 1;
                tri[k + 3] = i * 2; tri[k + 4] = n * 2 + 1; tri[k + 5] = n * 2;
                tri[k + 6] = i * 2; tri[k + 7] = n * 2 + 1; tri[k + 8] = i * 2 + 1;
                tri[k + 9] = i * 2; tri[k + 10] = n * 2; tri[k + 11] = n * 2 + 1;
            }
            return Built("Tube", v, uv, tri);
        }

        static Mesh Built(string name, Vector3[] v, Vector2[] uv, int[] tri)
        {
            var m = new Mesh { name = name };
            m.vertices = v;
            m.uv = uv;
            m.triangles = tri;
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>Hangs a part of a marker under parent, lifted by y metres; returns it.</summary>
        public static Transform Part(Transform parent, string name, Mesh mesh, Material mat, float y)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, y, 0f);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return go.transform;
        }
    }
}
