using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Gore from cars: what a car leaves when it strikes someone, wet ground and tyre tracks,
    /// and whether a blow at a speed kills.
    /// </summary>
    public sealed class SwingCarGore : MonoBehaviour
    {
        const float U = 6.76f;
        /// <summary>A car blow at this change of speed or more kills, m/s (about 30 mph).</summary>
        const float LethalMps = 13.5f;
        /// <summary>The most marks kept on the ground at once; the oldest go first.</summary>
        const int MostMarks = 96;

        /// <summary>A mark laid on the ground: when it was laid, and when it dries off (never for gore).</summary>
        struct Mark { public GameObject go; public float born, until; }

        static readonly List<Mark> _marks = new List<Mark>();
        static Material _blood, _wet;

        /// <summary>The gore factor a car's cuts scale by: the gore reach, or none with gore off.</summary>
        public static float GoreK => SwingBreakable.GoreOn ? SwingBreakable.GoreForce : 0f;

        static Material Blood => _blood ? _blood : (_blood = new Material(Shader.Find("Standard")) { name = "CarGoreBlood", color = new Color(0.36f, 0.02f, 0.02f, 0.9f) });
        static Material WetMat => _wet ? _wet : (_wet = new Material(Shader.Find("Standard")) { name = "CarGoreWet", color = new Color(0.05f, 0.05f, 0.06f, 0.35f) });

        /// <summary>True when a car blow at this speed change (m/s) kills.</summary>
        public static bool Lethal(float mps) => mps >= LethalMps;

        /// <summary>A flat quad with no collider, lying on the ground at at (metres), of size metres across.</summary>
        static GameObject Flat(string name, Material mat, Vector3 at, float size, float yaw)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = name;
            Destroy(go.GetComponent<Collider>());
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            float ground = SwingCityBoxes.StreetSurfaceHeightAt(at.x * U, at.z * U) / U;
            go.transform.position = new Vector3(at.x, Mathf.Max(ground, at.y - 0.5f) + 0.01f, at.z);
            go.transform.rotation = Quaternion.Euler(90f, yaw, 0f);
            go.transform.localScale = new Vector3(size, size, 1f);
            return go;
        }

        /// <summary>Keeps a mark, dropping the oldest past the most kept and any that have dried.</summary>
        static void Lay(GameObject go, float seconds)
        {
            for (int i = _marks.Count - 1; i >= 0; i--)
            {
                if (_marks[i].go == null || Time.time > _marks[i].until)
                {
                    if (_marks[i].go != null) Destroy(_marks[i].go);
                    _marks.RemoveAt(i);
                }
            }
            while (_marks.Count >= MostMarks)
            {
                if (_marks[0].go != null) Destroy(_marks[0].go);
                _marks.RemoveAt(0);
            }
            _marks.Add(new Mark { go = go, born = Time.time, until = seconds > 0f ? Time.time + seconds : float.PositiveInfinity });
        }

        /// <summary>Stamps blood on the car's nose where it met someone, scaled by the speed.</summary>
        static void StampCar(Transform car, Vector3 vel)
        {
            if (car == null || GoreK <= 0f) return;
            float mps = vel.magnitude;
            if (mps < 3f) return;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "CarGore";
            Destroy(go.GetComponent<Collider>());
            go.GetComponent<MeshRenderer>().sharedMaterial = Blood;
            go.transform.SetParent(car, false);
            // The stain sits on the face that led into the blow, across the body, bigger the faster it struck.
            Vector3 lead = car.InverseTransformDirection(vel.normalized);
            lead.y = 0f;
            Vector3 face = Mathf.Abs(lead.z) >= Mathf.Abs(lead.x) ? new Vector3(0f, 0f, Mathf.Sign(lead.z)) : new Vector3(Mathf.Sign(lead.x), 0f, 0f);
            go.transform.localPosition = new Vector3(face.x * 1.35f, 0.75f, face.z * 3.2f);
            go.transform.localRotation = Quaternion.LookRotation(-face);
            float size = Mathf.Clamp(mps * 0.06f, 0.3f, 1.4f) * Mathf.Min(GoreK, 2f);
            go.transform.localScale = new Vector3(size, size * 0.6f, 1f);
        }

        /// <summary>A car strikes the rival: the car's own gore is stamped.</summary>
        public static void StruckRival(Transform car, Vector3 vel, Vector3 feet, SwingEnemyMesh flesh, Color cloth, Action ruined, Func<Vector3> centre)
        {
            StampCar(car, vel);
            if (GoreK <= 0f || !Lethal(vel.magnitude)) return;
            // A lethal blow leaves him on the ground and his body ruined.
            GroundSplat(centre != null ? centre() : feet, vel, 1.6f, 0.9f);
            ruined?.Invoke();
        }

        /// <summary>A car strikes a bystander.</summary>
        public static void StruckCiv(Transform car, Vector3 vel, SwingBystanders.Civ civ)
        {
            StampCar(car, vel);
            if (civ == null || GoreK <= 0f || !Lethal(vel.magnitude)) return;
            GroundSplat(civ.pos / U, vel, 1.4f * civ.scale, 0.85f);
        }

        /// <summary>A car strikes an opponent.</summary>
        public static void StruckOpp(Transform car, Vector3 vel, SwingOpponent o, SwingOpponentDirector director)
        {
            StampCar(car, vel);
            if (o == null || o.N == null || o.N.Length == 0 || GoreK <= 0f || !Lethal(vel.magnitude)) return;
            GroundSplat(o.N[0].pos / U, vel, 1.4f, 0.85f);
        }

        /// <summary>Cleans the car with this root of its gore.</summary>
        public static void ClearCar(Transform root)
        {
            if (root == null) return;
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == "CarGore") Destroy(t.gameObject);
        }

        /// <summary>A splat on the ground where something lands.</summary>
        public static void GroundSplat(Vector3 at, Vector3 vel, float size, float alpha)
        {
            if (GoreK <= 0f || size <= 0f || alpha <= 0f) return;
            // It smears out along the way it was going.
            float yaw = vel.x * vel.x + vel.z * vel.z > 0.01f ? Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg : UnityEngine.Random.value * 360f;
            GameObject go = Flat("GoreSplat", Blood, at, size * Mathf.Min(GoreK, 2f), yaw);
            go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.y * (1f + Mathf.Min(vel.magnitude * 0.05f, 1f)), 1f);
            var r = go.GetComponent<MeshRenderer>();
            r.material.color = new Color(Blood.color.r, Blood.color.g, Blood.color.b, Mathf.Clamp01(alpha));
            Lay(go, 0f);
        }

        /// <summary>A spatter thrown from at along dir.</summary>
        public static void Spatter(Vector3 at, Vector3 dir, float speed, float size)
        {
            if (GoreK <= 0f || size <= 0f) return;
            // The drops land along the throw: the further the faster it went, a few of them.
            Vector3 way = new Vector3(dir.x, 0f, dir.z);
            way = way.sqrMagnitude > 1e-6f ? way.normalized : Vector3.forward;
            int drops = 3;
            for (int i = 0; i < drops; i++)
            {
                float reach = speed * 0.08f * (i + 1);
                GroundSplat(at + way * reach, way * speed, size * (1f - i * 0.25f), 0.8f);
            }
        }

        /// <summary>Wets the ground at at: radius, wetness and how long it lasts.</summary>
        public static void Wet(Vector3 at, float radius, float wet, float seconds)
        {
            if (radius <= 0f || wet <= 0f || seconds <= 0f) return;
            GameObject go = Flat("WetPatch", WetMat, at, radius * 2f, UnityEngine.Random.value * 360f);
            var r = go.GetComponent<MeshRenderer>();
            r.material.color = new Color(WetMat.color.r, WetMat.color.g, WetMat.color.b, Mathf.Clamp01(wet) * 0.6f);
            Lay(go, seconds);
        }

        /// <summary>Shows the tyre tracks as they were at replay time t.</summary>
        public static void TracksAt(float t)
        {
            // Marks laid after the replay's moment, or dried by then, are not shown.
            foreach (Mark m in _marks)
                if (m.go != null) m.go.SetActive(m.born <= t && t <= m.until);
        }

        /// <summary>Puts the tyre tracks back as they are now, after a replay.</summary>
        public static void TracksLive()
        {
            foreach (Mark m in _marks)
                if (m.go != null) m.go.SetActive(true);
        }
    }
}
