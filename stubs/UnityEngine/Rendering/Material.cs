// Stand-in for the Unity engine (headless): Shader, Material and MaterialPropertyBlock, holding the
// values the game sets by property name or id so that it can read them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Values set by name or id are kept in plain tables keyed by the ids PropertyToID hands out,
    /// and are read back exactly as set; unlike Unity, no shader is compiled and nothing reaches a
    /// GPU.
    /// </summary>
    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

        // The properties of the built-in shaders the game names; any other shader is taken to have
        // whatever property is asked for.
        static readonly Dictionary<string, string[]> _known = new Dictionary<string, string[]>
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_Metallic", "_MetallicGlossMap", "_BumpScale", "_BumpMap", "_OcclusionStrength", "_OcclusionMap", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite" },
            ["Unlit/Color"] = new[] { "_Color" },
            ["Unlit/Texture"] = new[] { "_MainTex" },
            ["Sprites/Default"] = new[] { "_MainTex", "_Color", "_RendererColor", "_Flip" },
        };

        readonly string[] _props;

        Shader(string name) { this.name = name; _known.TryGetValue(name, out _props); }

        /// <summary>Every name finds a shader; the same name finds the same one.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Unlike Unity, whose Shader.Find returns null for a name it cannot find, this creates
            // and caches a shader for any non-null name.
            if (!_byName.TryGetValue(name, out var s) || s == null) _byName[name] = s = new Shader(name);
            return s;
        }

        /// <summary>
        /// Always true here; in Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            name ??= "";
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        internal bool Declares(int id)
        {
            // A shader outside the known list claims every property, so HasProperty is true for
            // any name, where Unity answers false for properties the shader lacks.
            if (_props == null) return true;
            foreach (var p in _props) if (PropertyToID(p) == id) return true;
            return false;
        }

        public static void SetGlobalFloat(string name, float value) => _globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => _globals[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => _globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => _globals[nameID] = value;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => _globals[PropertyToID(name)] = (Vector4[])values.Clone();
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => _globals[PropertyToID(name)] = values.ToArray();
        public static void SetGlobalTexture(string name, Texture value) => _globals[PropertyToID(name)] = value;
    }

    /// <summary>Values by property id; shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class PropertyTable
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal void Set(int id, object v) => values[id] = v;
        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        internal void CopyFrom(PropertyTable other)
        {
            values.Clear();
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        static readonly int ColorId = Shader.PropertyToID("_Color");
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        static readonly int MainTexStId = Shader.PropertyToID("_MainTex_ST");

        readonly PropertyTable _props = new PropertyTable();
        readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy of the source: shader, values, keywords and queue.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            _props.CopyFrom(source._props);
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Color color { get => _props.Get(ColorId, Color.white); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => _props.Get<Texture>(MainTexId, null); set => _props.Set(MainTexId, value); }
        public Vector2 mainTextureScale
        {
            get { var st = _props.Get(MainTexStId, new Vector4(1f, 1f, 0f, 0f)); return new Vector2(st.x, st.y); }
            set { var st = _props.Get(MainTexStId, new Vector4(1f, 1f, 0f, 0f)); _props.Set(MainTexStId, new Vector4(value.x, value.y, st.z, st.w)); }
        }
        public Vector2 mainTextureOffset
        {
            get { var st = _props.Get(MainTexStId, new Vector4(1f, 1f, 0f, 0f)); return new Vector2(st.z, st.w); }
            set { var st = _props.Get(MainTexStId, new Vector4(1f, 1f, 0f, 0f)); _props.Set(MainTexStId, new Vector4(st.x, st.y, value.x, value.y)); }
        }

        public bool HasProperty(string name)
        {
            int id = Shader.PropertyToID(name);
            // A value set on the material also counts here, even one the shader does not declare;
            // Unity's HasProperty looks at the shader alone.
            return _props.values.ContainsKey(id) || shader == null || shader.Declares(id);
        }

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        public void SetColor(string name, Color value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _props.Set(nameID, value);
        public Color GetColor(string name) => _props.Get(Shader.PropertyToID(name), default(Color));
        public void SetFloat(string name, float value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _props.Set(nameID, value);
        public float GetFloat(int nameID) => _props.Get(nameID, 0f);
        public void SetVector(string name, Vector4 value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetMatrix(string name, Matrix4x4 value) => _props.Set(Shader.PropertyToID(name), value);
        public void SetTexture(string name, Texture value) => _props.Set(Shader.PropertyToID(name), value);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyTable table = new PropertyTable();

        public void Clear() => table.values.Clear();
        public void SetColor(string name, Color value) => table.Set(Shader.PropertyToID(name), value);
        public void SetFloat(string name, float value) => table.Set(Shader.PropertyToID(name), value);
        public void SetVector(string name, Vector4 value) => table.Set(Shader.PropertyToID(name), value);
        public void SetVectorArray(string name, Vector4[] values) => table.Set(Shader.PropertyToID(name), (Vector4[])values.Clone());
        public void SetVectorArray(string name, List<Vector4> values) => table.Set(Shader.PropertyToID(name), values.ToArray());
    }
}
