using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's lit signs and billboards, some of them the Times screens the news plays on.
    /// </summary>
    public sealed class SwingSignage : MonoBehaviour
    {
        /// <summary>Goes up each time the signs are built anew.</summary>
        public static int Built { get; private set; }
        /// <summary>How many boards there are.</summary>
        public static int BoardCount => _boards.Count;
        /// <summary>The look of a screen showing a picture.</summary>
        public static Material ScreenLook
        {
            get
            {
                if (_screenLook == null)
                    _screenLook = new Material(Shader.Find("Swing/Sign")) { name = "Screen Look", color = Color.white };
                return _screenLook;
            }
        }

        /// <summary>Sign glow ×, 1 for as authored.</summary>
        public float glowScale = 1f;
        /// <summary>Sign edge spill ×.</summary>
        public float spillScale = 1f;
        /// <summary>Sign light reach ×.</summary>
        public float reachScale = 1f;

        /// <summary>One board: its face (world metres), its size and whether it is a Times screen.</summary>
        struct Board
        {
            public Transform t;
            public Vector3 centre, right, normal;
            public float w, h;
            public bool times;
            public Material mat;
            public Color glow;
        }

        static readonly List<Board> _boards = new List<Board>();
        static Material _screenLook;
        float _glowSet = -1f, _nightSet = -1f;

        /// <summary>Forgets every board; the next ones are built anew.</summary>
        public static void Clear() { _boards.Clear(); }

        /// <summary>The boards are all in: those who pick from them pick again.</summary>
        public static void Done()
        {
            Built++;
            Debug.Log($"[SWING] signage · {_boards.Count} boards, {_boards.FindAll(b => b.times).Count} of them Times screens");
        }

        /// <summary>Hangs a board of w by h (metres) with its face centred at centre, facing normal,
        /// under parent; a Times screen when times. Returns its number.</summary>
        public static int AddBoard(Transform parent, Vector3 centre, Vector3 normal, float w, float h, bool times, Color colour)
        {
            normal = normal.normalized;
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = times ? "Times Screen" : "Sign";
            Destroy(go.GetComponent<Collider>());
            var t = go.transform;
            t.SetParent(parent, true);
            // A thin slab whose front face is the board's face.
            const float Depth = 0.3f;
            t.SetPositionAndRotation(centre - normal * Depth * 0.5f, Quaternion.LookRotation(normal, Vector3.up));
            t.localScale = new Vector3(w, h, Depth);
            var mat = new Material(Shader.Find("Standard")) { name = go.name, color = colour * 0.3f };
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", colour);
            go.GetComponent<Renderer>().sharedMaterial = mat;
            _boards.Add(new Board
            {
                t = t, centre = centre, normal = normal, right = Vector3.Cross(normal, Vector3.up).normalized,
                w = w, h = h, times = times, mat = mat, glow = colour,
            });
            return _boards.Count - 1;
        }

        /// <summary>The boards glow by glowScale, brighter as night falls.</summary>
        void Update()
        {
            float night = SwingTimeOfDay.LampNight;
            if (Mathf.Abs(glowScale - _glowSet) < 0.001f && Mathf.Abs(night - _nightSet) < 0.01f) return;
            _glowSet = glowScale;
            _nightSet = night;
            float k = glowScale * Mathf.Lerp(0.6f, 1.4f, night);
            foreach (var b in _boards)
                if (b.mat) b.mat.SetColor("_EmissionColor", b.glow * k);
        }

        /// <summary>True when board is a Times screen: its centre, right and facing, width and height.</summary>
        public static bool TimesScreen(int board, out Vector3 centre, out Vector3 right, out Vector3 normal, out float width, out float height)
        {
            bool ok = board >= 0 && board < _boards.Count && _boards[board].times;
            var b = ok ? _boards[board] : default;
            centre = b.centre; right = b.right; normal = b.normal; width = b.w; height = b.h;
            return ok;
        }

        /// <summary>True while board is unbroken.</summary>
        public static bool BoardWhole(int board)
            => board >= 0 && board < _boards.Count && _boards[board].t && _boards[board].t.gameObject.activeInHierarchy;
    }
}
