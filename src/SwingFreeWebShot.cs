using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A web line let go while still in flight: it flies on by itself to where it was aimed.</summary>
    public sealed class SwingFreeWebShot : MonoBehaviour
    {
        /// <summary>The one free-shot flyer, or null.</summary>
        public static SwingFreeWebShot Instance { get; private set; }

        /// <summary>How fast the line's tip flies, in metres a second, and the line's width.</summary>
        public float shotSpeed;
        public float lineWidth;

        /// <summary>How many free lines fly at once; the mark a landed one leaves, in source units.</summary>
        const int Most = 6;
        const float MarkSize = 6f;

        sealed class Line
        {
            public LineRenderer line;
            public Vector3 tip, target, normal;
            public float length, speed;
        }

        readonly List<Line> _live = new List<Line>();
        Material _mat;

        /// <summary>How many free lines are still flying.</summary>
        public int Count => _live.Count;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Sends a free line from tip toward target; it already has the length out, and lands on a surface of that normal.</summary>
        public void Spawn(Vector3 tip, Vector3 target, float length, Vector3 normal)
        {
            if (_live.Count >= Most) Drop(0);
            if (_mat == null) _mat = new Material(Shader.Find("Sprites/Default"));
            var go = new GameObject("FreeWebShot");
            go.transform.SetParent(transform, false);
            var lr = go.AddComponent<LineRenderer>();
            lr.useWorldSpace = true;
            lr.positionCount = 2;
            lr.widthMultiplier = lineWidth > 0f ? lineWidth : 0.05f;
            lr.material = _mat;
            _live.Add(new Line { line = lr, tip = tip, target = target, normal = normal, length = length, speed = shotSpeed > 0f ? shotSpeed : 80f });
            Place(_live[_live.Count - 1]);
        }

        static void Place(Line l)
        {
            Vector3 back = l.target - l.tip;
            Vector3 dir = back.sqrMagnitude > 1e-6f ? back.normalized : Vector3.forward;
            l.line.SetPosition(0, l.tip - dir * l.length);
            l.line.SetPosition(1, l.tip);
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
                var l = _live[i];
                if (l.line == null) { _live.RemoveAt(i); continue; }
                l.tip = Vector3.MoveTowards(l.tip, l.target, l.speed * Time.deltaTime);
                // The tail follows the tip in; once the whole line is on the target it has landed.
                l.length = Mathf.Max(0f, l.length - l.speed * Time.deltaTime * 0.5f);
                Place(l);
                if ((l.tip - l.target).sqrMagnitude > 1e-4f) continue;
                if (SwingWebMark.Instance) SwingWebMark.Instance.Spawn(l.target, l.normal, MarkSize);
                Drop(i);
            }
        }
    }
}
