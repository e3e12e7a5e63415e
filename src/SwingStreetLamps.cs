using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's street lamps: their light, its reach, the pools on the road and the shafts under them.
    /// </summary>
    /// <remarks>
    /// A lamp stands at each corner of every built block. The posts are one batched mesh and the
    /// heads another, lit by the night; every lamp (the park's after the streets') has a bulb number,
    /// and a knocked-down lamp's bulb goes dark.
    /// </remarks>
    public sealed class SwingStreetLamps : MonoBehaviour
    {
        /// <summary>How much the far lamps glow outdoors and in the hall, 0 to 1.</summary>
        public static float FarGlow = 1f;

        /// <summary>Light ×, 1 for as authored.</summary>
        public float lightScale = 1f;
        /// <summary>Light reach ×.</summary>
        public float reachScale = 1f;
        /// <summary>Road pool decal ×.</summary>
        public float poolScale = 1f;
        /// <summary>Light shaft decal ×.</summary>
        public float shaftScale = 1f;

        const float U = 6.76f;
        /// <summary>A post's height, radius and how far in from the slab's corner it stands, source units.</summary>
        const float PostH = 30f, PostR = 0.8f, Inset = 8f;

        static readonly List<Vector3> _bulbs = new List<Vector3>();
        static readonly HashSet<int> _dark = new HashSet<int>();
        static int _streetCount;
        Material _head;
        float _glowSet = -1f;

        /// <summary>How many bulbs there are, the street's and the park's.</summary>
        public static int BulbCount => _bulbs.Count;
        /// <summary>True while bulb is lit (its lamp standing).</summary>
        public static bool Lit(int bulb) => bulb >= 0 && bulb < _bulbs.Count && !_dark.Contains(bulb);

        /// <summary>Where bulb hangs, source units.</summary>
        public static Vector3 BulbAt(int bulb) => _bulbs[bulb];

        /// <summary>The bulb number of park lamp k.</summary>
        public static int ParkBulb(int k) => _streetCount + k;

        /// <summary>Puts a bulb out, or lights it again.</summary>
        public static void SetDark(int bulb, bool dark)
        {
            if (dark) _dark.Add(bulb); else _dark.Remove(bulb);
        }

        void Awake()
        {
            _bulbs.Clear();
            _dark.Clear();
            var postV = new List<Vector3>();
            var postT = new List<int>();
            var headV = new List<Vector3>();
            var headT = new List<int>();
            float top = SwingCityBoxes.SidewalkTop;
            float hx = SwingCityBoxes.SidewalkX * 0.5f - Inset, hz = SwingCityBoxes.SidewalkZ * 0.5f - Inset;
            int r = SwingCityBoxes.CityRadius;
            for (int gx = -r; gx <= r; gx++)
                for (int gz = -r; gz <= r; gz++)
                {
                    if (!SwingCityGenerator.IsSlabCell(gx, gz) || SwingWarehouseDistrict.IsWarehouseCell(gx, gz)) continue;
                    for (int c = 0; c < 4; c++)
                    {
                        float x = gx * SwingCityBoxes.CellX + ((c & 1) == 0 ? -hx : hx);
                        float z = gz * SwingCityBoxes.CellZ + ((c & 2) == 0 ? -hz : hz);
                        SwingCentralPark.AddTaper(postV, postT, new Vector3(x, top, z) / U, new Vector3(x, top + PostH, z) / U, PostR / U, PostR * 0.7f / U, 6);
                        SwingCentralPark.AddIco(headV, headT, new Vector3(x, top + PostH + 1.2f, z) / U, 1.6f / U, 0.7f, 0f);
                        _bulbs.Add(new Vector3(x, top + PostH, z));
                    }
                }
            _streetCount = _bulbs.Count;
            foreach (var p in SwingCentralPark.LampPositions)
                _bulbs.Add(new Vector3(p.x, SwingCentralPark.SurfaceTop + 18.2f, p.y));
            var iron = new Material(Shader.Find("Standard")) { name = "Street Lamp Post", color = new Color(0.13f, 0.15f, 0.16f) };
            _head = new Material(Shader.Find("Standard")) { name = "Street Lamp Head", color = new Color(1f, 0.9f, 0.7f) };
            _head.EnableKeyword("_EMISSION");
            Batch("Street Lamp Posts", postV, postT, iron);
            Batch("Street Lamp Heads", headV, headT, _head);
            Debug.Log($"[SWING] street lamps · {_streetCount} on the streets, {_bulbs.Count - _streetCount} in the park");
        }

        /// <summary>The heads glow as the night comes on, by lightScale and FarGlow.</summary>
        void Update()
        {
            float k = SwingTimeOfDay.LampNight * lightScale * FarGlow;
            if (Mathf.Abs(k - _glowSet) < 0.01f) return;
            _glowSet = k;
            _head.SetColor("_EmissionColor", new Color(1f, 0.8f, 0.5f) * (k * 2f));
        }

        void Batch(string name, List<Vector3> v, List<int> t, Material mat)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(transform, false);
            var m = new Mesh { name = name };
            m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(v);
            m.SetTriangles(t, 0);
            m.RecalculateNormals();
            m.RecalculateBounds();
            go.GetComponent<MeshFilter>().sharedMesh = m;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }
    }
}
