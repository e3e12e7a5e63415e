using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Bullet holes on car bodies: finds where a round meets a car's skin and marks it.</summary>
    public sealed class SwingBulletMark : MonoBehaviour
    {
        static SwingBulletMark _instance;

        /// <summary>The one marker, made on first use.</summary>
        public static SwingBulletMark Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("SwingBulletMark");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<SwingBulletMark>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True when a round from from along dir meets the car's skin within reach; at is where and
        /// normal the skin's normal there.
        /// </summary>
        public bool TryHitCar(SwingTraffic.Car car, Vector3 from, Vector3 dir, float reach, out Vector3 at, out Vector3 normal)
        {
            at = from;
            normal = -dir;
            if (car == null || car.root == null || dir.sqrMagnitude < 1e-8f) return false;
            // The hull is a box in the car's own frame (source units): its width and length about
            // the root, from just over the road to the roof.
            Transform t = car.root;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = inv * (from - t.position) * U;
            Vector3 d = inv * dir.normalized;
            float top = Mathf.Max(car.kind.h, car.kind.top);
            Vector3 mn = new Vector3(-car.kind.w * 0.5f, 0.5f, -car.kind.l * 0.5f), mx = new Vector3(car.kind.w * 0.5f, top, car.kind.l * 0.5f);
            float t0 = 0f, t1 = reach * U;
            int face = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-6f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
                float ta = (mn[i] - o[i]) / d[i], tb = (mx[i] - o[i]) / d[i];
                if (ta > tb) { float s = ta; ta = tb; tb = s; }
                if (ta > t0) { t0 = ta; face = i; }
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            // A round starting inside the hull meets it where it starts.
            Vector3 n = Vector3.zero;
            if (face >= 0) n[face] = -Mathf.Sign(d[face]);
            else n = -d;
            at = from + dir.normalized * (t0 / U);
            normal = t.rotation * n;
            return true;
        }

        /// <summary>Leaves a hole of the given size at at, pushed in by depth.</summary>
        public void HitCar(SwingTraffic.Car car, Vector3 at, Vector3 dir, float depth, float hole)
        {
            if (car == null || car.root == null) return;
            // The hole goes where the round meets the skin, looking on from at.
            if (!TryHitCar(car, at, dir, depth, out Vector3 skin, out Vector3 n)) return;
            if (_mat == null) _mat = new Material(Shader.Find("Unlit/Color")) { name = "CarHole", color = new Color(0.05f, 0.05f, 0.05f) };
            if (!_holes.TryGetValue(car.root, out var list)) { list = new List<Transform>(); _holes[car.root] = list; }
            // The oldest hole on a car is reused past the most it keeps.
            Transform m;
            if (list.Count >= HolesACar) { m = list[0]; list.RemoveAt(0); }
            else m = SwingPrimitives.Create(null, "CarHole", PrimitiveType.Quad, _mat);
            if (m == null) return;
            m.SetParent(null, false);
            m.position = skin + n * 0.004f;
            m.rotation = Quaternion.LookRotation(-n);
            m.localScale = Vector3.one * 0.035f * Mathf.Max(0.5f, hole);
            m.SetParent(car.root, true);
            list.Add(m);
        }

        /// <summary>Forgets the holes on the car with this root.</summary>
        public static void ClearFor(Transform root)
        {
            if (_instance == null || root == null || !_instance._holes.TryGetValue(root, out var list)) return;
            foreach (var m in list) if (m != null) Destroy(m.gameObject);
            _instance._holes.Remove(root);
        }

        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;
        /// <summary>The most holes a car keeps.</summary>
        const int HolesACar = 24;
        readonly Dictionary<Transform, List<Transform>> _holes = new Dictionary<Transform, List<Transform>>();
        Material _mat;
    }
}
