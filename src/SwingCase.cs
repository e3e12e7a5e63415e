using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The jewel case in the dam's chamber, staged for the signal's scene.</summary>
    public sealed class SwingCase : MonoBehaviour
    {
        /// <summary>The case standing now, or null.</summary>
        public static SwingCase It { get; private set; }

        Transform _stand, _lid;
        Rigidbody _body;
        readonly List<Vector3> _path = new List<Vector3>();
        Vector3 _from;
        float _glideT, _glideLen;

        /// <summary>Stands a case at at, facing yaw (degrees); returns it.</summary>
        public static SwingCase Make(Vector3 at, float yaw)
        {
            Strike();
            var go = new GameObject("Jewel case");
            go.transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
            var c = go.AddComponent<SwingCase>();
            var steel = new Material(Shader.Find("Standard")) { name = "CaseSteel", color = new Color(0.5f, 0.52f, 0.55f) };
            var glass = new Material(Shader.Find("Standard")) { name = "CaseGlass", color = new Color(0.7f, 0.85f, 0.95f, 0.35f) };
            // The stand it rests on, then the box and its lid hinged at the back.
            c._stand = SwingPrimitives.Create(null, "Case stand", PrimitiveType.Cube, steel);
            c._stand.SetPositionAndRotation(at + Vector3.up * 0.45f, go.transform.rotation);
            c._stand.localScale = new Vector3(0.7f, 0.9f, 0.5f);
            var box = SwingPrimitives.Create(go.transform, "Case", PrimitiveType.Cube, steel);
            box.localPosition = new Vector3(0f, 1.05f, 0f);
            box.localScale = new Vector3(0.6f, 0.3f, 0.4f);
            var hinge = new GameObject("Case hinge").transform;
            hinge.SetParent(go.transform, false);
            hinge.localPosition = new Vector3(0f, 1.2f, -0.2f);
            c._lid = hinge;
            var lid = SwingPrimitives.Create(hinge, "Case lid", PrimitiveType.Cube, glass);
            lid.localPosition = new Vector3(0f, 0.02f, 0.2f);
            lid.localScale = new Vector3(0.6f, 0.04f, 0.4f);
            var col = go.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, 1.1f, 0f);
            col.size = new Vector3(0.6f, 0.4f, 0.4f);
            c._body = go.AddComponent<Rigidbody>();
            c._body.isKinematic = true;
            It = c;
            return c;
        }

        /// <summary>Takes the case away.</summary>
        public static void Strike()
        {
            if (It != null) Destroy(It.gameObject);
            It = null;
        }

        /// <summary>Opens the lid to a fraction, 0 shut.</summary>
        public void Open(float amount)
        {
            if (_lid != null) _lid.localRotation = Quaternion.Euler(-100f * Mathf.Clamp01(amount), 0f, 0f);
        }

        /// <summary>Lets it go to physics, or holds it.</summary>
        public void Let(bool loose)
        {
            if (_body == null) return;
            _body.isKinematic = !loose;
            if (loose) _path.Clear();
        }

        /// <summary>Frees it from its stand, at at facing yaw.</summary>
        public void Free(Vector3 at, float yaw)
        {
            if (_stand != null) { Destroy(_stand.gameObject); _stand = null; }
            transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
            _path.Clear();
        }

        /// <summary>Glides it along the points over the seconds.</summary>
        public void Glide(List<Vector3> path, float seconds)
        {
            _path.Clear();
            if (path == null || path.Count == 0) return;
            _path.AddRange(path);
            _from = transform.position;
            _glideT = 0f;
            _glideLen = Mathf.Max(0.01f, seconds);
        }

        void Update()
        {
            if (_path.Count == 0) return;
            _glideT += Time.deltaTime;
            // The points are spread evenly over the time, each leg eased in and out.
            float u = Mathf.Clamp01(_glideT / _glideLen) * _path.Count;
            int leg = Mathf.Min(_path.Count - 1, Mathf.FloorToInt(u));
            Vector3 a = leg == 0 ? _from : _path[leg - 1];
            float f = Mathf.Clamp01(u - leg);
            transform.position = Vector3.Lerp(a, _path[leg], f * f * (3f - 2f * f));
            if (_glideT >= _glideLen) _path.Clear();
        }

        void OnDestroy()
        {
            if (_stand != null) Destroy(_stand.gameObject);
            if (It == this) It = null;
        }
    }
}
