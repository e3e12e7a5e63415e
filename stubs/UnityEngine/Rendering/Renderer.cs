// Stand-in for the Unity engine (headless): Renderer, MeshRenderer and MeshFilter. Nothing is drawn;
// the materials, switches and property blocks are kept, and bounds come from the mesh and transform.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool[] _own = new bool[0];
        MaterialPropertyBlock _block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        internal override void EngineAdded()
        {
            // A copy made by Instantiate gets its own arrays and block.
            _shared = (Material[])_shared.Clone();
            _own = new bool[_shared.Length];
            var b = new MaterialPropertyBlock();
            b.table.CopyFrom(_block.table);
            _block = b;
        }

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set
            {
                if (_shared.Length == 0) { _shared = new Material[1]; _own = new bool[1]; }
                _shared[0] = value; _own[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_shared.Clone();
            set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); _own = new bool[_shared.Length]; }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_shared.Length == 0 || _shared[0] == null) return null;
                if (!_own[0]) { _shared[0] = new Material(_shared[0]) { name = _shared[0].name + " (Instance)" }; _own[0] = true; }
                return _shared[0];
            }
            set { sharedMaterial = value; if (_own.Length > 0) _own[0] = value != null; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.table.CopyFrom(_block.table);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) _block.table.values.Clear();
            else _block.table.CopyFrom(properties.table);
        }

        /// <summary>World-space box: the local box carried through the transform.</summary>
        public Bounds bounds => EngineBounds();

        /// <summary>A renderer with no shape of its own is an empty box at its position.</summary>
        internal virtual Bounds EngineBounds() => new Bounds(transform.position, Vector3.zero);

        internal Bounds WorldBox(Bounds local)
        {
            var m = transform.localToWorldMatrix;
            Vector3 c = local.center, e = local.extents;
            Vector3 lo = Vector3.positiveInfinity, hi = Vector3.negativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z));
                lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds EngineBounds()
        {
            var mf = GetComponent<MeshFilter>();
            return mf != null && mf.sharedMesh != null ? WorldBox(mf.sharedMesh.bounds) : base.EngineBounds();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
