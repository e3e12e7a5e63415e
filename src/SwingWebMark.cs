using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The mark a line leaves where it caught, on the wall for a while after.
    /// </summary>
    public sealed class SwingWebMark : MonoBehaviour
    {
        /// <summary>The pool of marks, or null before there is one.</summary>
        public static SwingWebMark Instance { get; private set; }

        /// <summary>How long a mark stays, in seconds, and how many stay at once (the oldest goes first).</summary>
        const float Life = 20f;
        const int Most = 24;
        /// <summary>Source units to a metre; a mark is this part of the size it is given.</summary>
        const float U = 6.76f, Part = 0.6f;

        readonly List<(GameObject go, float born)> _live = new List<(GameObject, float)>();
        Material _mat;

        /// <summary>How many marks are on the walls.</summary>
        public int Count => _live.Count;

        /// <summary>A mark at at, facing normal, of size.</summary>
        public void Spawn(Vector3 at, Vector3 normal, float size)
        {
            if (_live.Count >= Most) { Destroy(_live[0].go); _live.RemoveAt(0); }
            if (_mat == null) _mat = new Material(Shader.Find("Sprites/Default")) { color = new Color(0.9f, 0.92f, 0.95f, 0.8f) };
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "WebMark";
            DestroyImmediate(go.GetComponent<Collider>());
            go.GetComponent<Renderer>().sharedMaterial = _mat;
            go.transform.SetParent(transform, false);
            Vector3 n = normal.sqrMagnitude > 1e-6f ? normal.normalized : Vector3.up;
            go.transform.position = at + n * 0.01f;
            go.transform.rotation = Quaternion.LookRotation(-n);
            go.transform.localScale = Vector3.one * (size / U * Part);
            _live.Add((go, Time.time));
        }

        void Update()
        {
            while (_live.Count > 0 && (_live[0].go == null || Time.time - _live[0].born > Life))
            {
                if (_live[0].go) Destroy(_live[0].go);
                _live.RemoveAt(0);
            }
        }

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
