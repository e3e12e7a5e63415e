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
            Transform t = car.root;
            // A street car's skin is its body and its glass cabin, as they were built, each a box
            // in its own frame (metres): a round over the bonnet goes on to the windscreen.
            Transform body = t.Find("StreetBody/Body"), cabin = t.Find("StreetBody/Cabin");
            if (body != null && cabin != null)
            {
                bool hitBody = Part(body, from, dir, reach, out float db, out Vector3 nb);
                bool hitCab = Part(cabin, from, dir, reach, out float dc, out Vector3 nc);
                if (!hitBody && !hitCab) return false;
                bool cab = hitCab && (!hitBody || dc < db);
                at = from + dir.normalized * (cab ? dc : db);
                normal = cab ? nc : nb;
                return true;
            }
            // Any other hull is one box in the car's own frame (source units): its width and
            // length about the root, from just over the road to the roof.
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 o = inv * (from - t.position) * U;
            Vector3 d = inv * dir.normalized;
            float top = Mathf.Max(car.kind.h, car.kind.top);
            Vector3 mn = new Vector3(-car.kind.w * 0.5f, 0.5f, -car.kind.l * 0.5f), mx = new Vector3(car.kind.w * 0.5f, top, car.kind.l * 0.5f);
            if (!Slab(o, d, mn, mx, reach * U, out float t0, out Vector3 n)) return false;
            at = from + dir.normalized * (t0 / U);
            normal = t.rotation * n;
            return true;
        }

        /// <summary>True when a round from from along dir meets the box of part's mesh within reach
        /// (metres); dist is how far along, normal the face's.</summary>
        static bool Part(Transform part, Vector3 from, Vector3 dir, float reach, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = -dir;
            var mf = part.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) return false;
            Bounds b = mf.sharedMesh.bounds;
            // In the part's own frame a step along the round stays a step of the same length.
            Vector3 d = part.InverseTransformVector(dir.normalized);
            if (!Slab(part.InverseTransformPoint(from), d, b.min, b.max, reach, out dist, out Vector3 n)) return false;
            normal = part.TransformDirection(n).normalized;
            return true;
        }

        /// <summary>The slab test of a ray from o along d against the box mn..mx, out to reach;
        /// enter is where it enters and n the normal of the face it enters by.</summary>
        static bool Slab(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, float reach, out float enter, out Vector3 n)
        {
            float t0 = 0f, t1 = reach;
            enter = 0f;
            n = Vector3.zero;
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
            enter = t0;
            // A round starting inside the box meets it where it starts.
            if (face >= 0) n[face] = -Mathf.Sign(d[face]);
            else n = -d;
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
