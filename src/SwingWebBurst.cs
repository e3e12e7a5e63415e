using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The burst of web where a line catches.
    /// </summary>
    public sealed class SwingWebBurst : MonoBehaviour
    {
        /// <summary>The pool of bursts, or null before there is one.</summary>
        public static SwingWebBurst Instance { get; private set; }

        /// <summary>How long a burst shows, in seconds, and how many show at once.</summary>
        const float Life = 0.35f;
        const int Most = 8;
        /// <summary>Source units to a metre.</summary>
        const float U = 6.76f;

        readonly List<(GameObject go, float born, float size)> _live = new List<(GameObject, float, float)>();
        Material _mat;

        /// <summary>A burst at at, facing normal, of size.</summary>
        public void Spawn(Vector3 at, Vector3 normal, float size)
        {
            if (_live.Count >= Most) { Destroy(_live[0].go); _live.RemoveAt(0); }
            if (_mat == null) _mat = new Material(Shader.Find("Sprites/Default")) { color = new Color(0.95f, 0.97f, 1f, 0.9f) };
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "WebBurst";
            // Only a picture: the aim and the feet pass through it.
            DestroyImmediate(go.GetComponent<Collider>());
            go.GetComponent<Renderer>().sharedMaterial = _mat;
            go.transform.SetParent(transform, false);
            Vector3 n = normal.sqrMagnitude > 1e-6f ? normal.normalized : Vector3.up;
            go.transform.position = at + n * 0.02f;
            go.transform.rotation = Quaternion.LookRotation(-n);
            go.transform.localScale = Vector3.one * 0.01f;
            _live.Add((go, Time.time, size / U));
        }

        void Update()
        {
            for (int i = _live.Count - 1; i >= 0; i--)
            {
                var (go, born, size) = _live[i];
                float k = (Time.time - born) / Life;
                if (go == null || k >= 1f) { if (go) Destroy(go); _live.RemoveAt(i); continue; }
                // It opens fast and out to its full size.
                go.transform.localScale = Vector3.one * (size * (1f - (1f - k) * (1f - k)));
            }
        }

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
