using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The pool of web shots in flight: strands fired from his wrists at a target.
    /// </summary>
    public sealed class SwingWebShot : MonoBehaviour
    {
        /// <summary>The pool, or null before there is one.</summary>
        public static SwingWebShot Instance { get; private set; }

        /// <summary>How fast a strand's tip flies, in metres a second, and its width.</summary>
        public float shotSpeed = 82.84023f;
        public float lineWidth = 0.05f;
        /// <summary>How long a stuck strand stays after it lands, in seconds; how many fly at once.</summary>
        const float StuckFor = 0.6f;
        const int Most = 12;

        sealed class Strand
        {
            public LineRenderer line;
            public Vector3 from, to, normal;
            public float born, flight;
            public bool stuck, burst;
        }

        readonly List<Strand> _live = new List<Strand>();
        Material _mat;

        /// <summary>How many strands are in the air or stuck.</summary>
        public int Count => _live.Count;

        /// <summary>Fires a strand from from to to, meeting normal; stuck when it holds there; burst
        /// when it is one of a spread.</summary>
        public void Spawn(Vector3 from, Vector3 to, Vector3 normal, bool stuck, bool burst)
        {
            if (_live.Count >= Most) Drop(0);
            if (_mat == null) _mat = new Material(Shader.Find("Sprites/Default"));
            var go = new GameObject("WebShot");
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.widthMultiplier = lineWidth;
            lr.material = _mat;
            lr.SetPosition(0, from);
            lr.SetPosition(1, from);
            _live.Add(new Strand
            {
                line = lr, from = from, to = to, normal = normal, born = Time.time,
                flight = Vector3.Distance(from, to) / Mathf.Max(0.01f, shotSpeed), stuck = stuck, burst = burst
            });
        }

        void Drop(int i)
        {
            if (_live[i].line) Destroy(_live[i].line.gameObject);
            _live.RemoveAt(i);
        }

        void Update()
        {
            for (int i = _live.Count - 1; i >= 0; i--)
            {
                var s = _live[i];
                if (s.line == null) { _live.RemoveAt(i); continue; }
                float age = Time.time - s.born;
                if (age < s.flight)
                {
                    s.line.SetPosition(1, Vector3.Lerp(s.from, s.to, age / s.flight));
                    continue;
                }
                if (s.flight >= 0f)
                {
                    // The tip lands: a spread bursts where it meets, a stuck strand holds there.
                    s.line.SetPosition(1, s.to);
                    if (s.burst && SwingWebBurst.Instance) SwingWebBurst.Instance.Spawn(s.to, s.normal, 4f);
                    s.flight = -1f;
                    s.born = Time.time;
                    if (!s.stuck) { Drop(i); continue; }
                }
                if (Time.time - s.born > StuckFor) Drop(i);
            }
        }

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
