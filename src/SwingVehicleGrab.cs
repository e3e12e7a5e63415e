using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His line on a vehicle (a car, a helicopter, a lamp post): finding one along the aim, holding
    /// the point, shoving it and hurling it.
    /// </summary>
    public static class SwingVehicleGrab
    {
        /// <summary>Source units to a metre.</summary>
        const float U = 6.76f;
        /// <summary>How far from the aim ray a vehicle's root may sit before its box is tested, in metres.</summary>
        const float NearRay = 12f;
        /// <summary>A shove's speed toward him, and a hurl's, in source units a second.</summary>
        const float ShoveSpeed = 60f, HurlSpeed = 180f;
        /// <summary>A hurl's lift, and the most a throw may carry, in source units a second.</summary>
        const float HurlLift = 40f, HurlCap = 260f;

        /// <summary>A held vehicle.</summary>
        public sealed class Ref
        {
            /// <summary>The car, when it is one.</summary>
            public SwingTraffic.Car car;
            /// <summary>The helicopter, when it is one.</summary>
            public SwingHeliDamage heli;
            /// <summary>The lamp post, when it is one.</summary>
            public SwingLooseLamp lamp;
            /// <summary>The thing held, as one key whatever its kind.</summary>
            public object Key => car != null ? car : heli != null ? (object)heli : lamp;
            /// <summary>Its root in the scene.</summary>
            public Transform Root => car != null ? car.root : heli != null ? heli.transform : lamp != null ? lamp.transform : null;
            /// <summary>True while the thing is still there to hold.</summary>
            public bool Valid
            {
                get
                {
                    Transform root = Root;
                    if (root == null || !root.gameObject.activeInHierarchy) return false;
                    return heli == null || !heli.IsWreck;
                }
            }
            /// <summary>True when the line tows it rather than holds him to it.</summary>
            public bool Tows => heli != null;
            /// <summary>True when it is a helicopter.</summary>
            public bool IsHeli => heli != null;
            /// <summary>True when it is a lamp post.</summary>
            public bool IsLamp => lamp != null;
        }

        static readonly List<Renderer> _rs = new List<Renderer>(16);

        /// <summary>The box of what is drawn under root, in the world; false when nothing is.</summary>
        static bool BoundsOf(Transform root, out Bounds b)
        {
            b = default;
            _rs.Clear();
            root.GetComponentsInChildren(false, _rs);
            bool any = false;
            foreach (var r in _rs)
            {
                if (r == null || !r.enabled || r is ParticleSystemRenderer) continue;
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
            }
            return any;
        }

        /// <summary>Tests one root against the ray; keeps it when it is nearer than the best so far.</summary>
        static void Test(Ray ray, float range, Transform root, Ref candidate, ref Ref best, ref float bestDist)
        {
            if (root == null || !root.gameObject.activeInHierarchy) return;
            Vector3 to = root.position - ray.origin;
            float along = Vector3.Dot(to, ray.direction);
            if (along < 0f || along > range + NearRay) return;
            if ((to - ray.direction * along).sqrMagnitude > NearRay * NearRay) return;
            if (!BoundsOf(root, out Bounds b) || !b.IntersectRay(ray, out float enter)) return;
            enter = Mathf.Max(0f, enter);
            if (enter > range || enter >= bestDist) return;
            best = candidate;
            bestDist = enter;
        }

        /// <summary>True when a vehicle lies along ray within range: what and the point; cars
        /// only counts cars.</summary>
        public static bool Pick(Ray ray, float range, out Ref grab, out Vector3 at, bool carsOnly)
        {
            grab = null;
            at = default;
            float bestDist = float.MaxValue;
            var traffic = SwingTraffic.Instance;
            if (traffic != null && traffic.Cars != null)
                foreach (var car in traffic.Cars)
                    if (car != null) Test(ray, range, car.root, new Ref { car = car }, ref grab, ref bestDist);
            if (!carsOnly)
            {
                foreach (var h in SwingHeliDamage.All)
                    if (h != null && !h.IsWreck) Test(ray, range, h.transform, new Ref { heli = h }, ref grab, ref bestDist);
                foreach (var l in SwingLooseLamp.All)
                    if (l != null) Test(ray, range, l.transform, new Ref { lamp = l }, ref grab, ref bestDist);
            }
            if (grab == null) return false;
            at = ray.GetPoint(bestDist);
            return true;
        }

        /// <summary>A point on the vehicle (local) in the world.</summary>
        public static Vector3 ToWorld(Ref grab, Vector3 local)
        {
            Transform root = grab != null ? grab.Root : null;
            return root != null ? root.TransformPoint(local) : local;
        }

        /// <summary>A world point in the vehicle's own frame.</summary>
        public static Vector3 ToLocal(Ref grab, Vector3 world)
        {
            Transform root = grab != null ? grab.Root : null;
            return root != null ? root.InverseTransformPoint(world) : world;
        }

        /// <summary>The car of grab, let loose from its lane so it can be thrown; null when it is not a car.</summary>
        static SwingTraffic.Car Loosen(Ref grab)
        {
            if (grab == null || grab.car == null || !grab.Valid) return null;
            if (!grab.car.loose && SwingTraffic.Instance != null) SwingTraffic.Instance.MakeDriverless(grab.car);
            SwingLooseCars.MarkTouched(grab.car);
            return grab.car;
        }

        /// <summary>Pulls the vehicle at host toward him at to.</summary>
        public static void Shove(Ref grab, Vector3 host, Vector3 to)
        {
            var car = Loosen(grab);
            if (car == null) return;
            Vector3 d = to - host;
            d.y = 0f;
            if (d.sqrMagnitude < 0.0001f) return;
            d.Normalize();
            SwingLooseCars.ContactImpulse(car, d.x * ShoveSpeed, d.z * ShoveSpeed, 0f);
            SwingLooseCars.AddLift(car, HurlLift * 0.25f);
            Debug.Log("[SWING] web · shoved a car toward him");
        }

        /// <summary>Hurls it from host along dir: true when it went, at speed, with velocity.</summary>
        public static bool Hurl(Ref grab, Vector3 host, Vector3 dir, out float speed, out Vector3 velocity)
        {
            speed = 0f;
            velocity = Vector3.zero;
            var car = Loosen(grab);
            if (car == null) return false;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) return false;
            dir.Normalize();
            float v = HurlSpeed * SwingVehicleImpact.SuperStrength / Mathf.Max(0.25f, car.MassRatio);
            v = Mathf.Min(v, HurlCap);
            SwingLooseCars.SetContactVelocity(car, dir.x * v, dir.z * v, 0f, HurlCap);
            SwingLooseCars.AddLift(car, HurlLift);
            speed = v;
            velocity = new Vector3(dir.x * v, HurlLift, dir.z * v);
            Debug.Log("[SWING] web · hurled a car at " + (v / U).ToString("0.0") + " m/s");
            return true;
        }

        /// <summary>Hurls it as he jumps, along dx, dz lifted by ly, slung from both hands when sling:
        /// true when it went, with the throw's size and velocity.</summary>
        public static bool HurlOnJump(Ref grab, float dx, float dz, float ly, bool sling, out float size, out Vector3 velocity)
        {
            size = 0f;
            velocity = Vector3.zero;
            var car = Loosen(grab);
            if (car == null) return false;
            float n = Mathf.Sqrt(dx * dx + dz * dz);
            if (n < 0.0001f) return false;
            float v = Mathf.Min(HurlSpeed * (sling ? 1.5f : 1f) * SwingVehicleImpact.SuperStrength / Mathf.Max(0.25f, car.MassRatio), HurlCap);
            SwingLooseCars.SetContactVelocity(car, dx / n * v, dz / n * v, 0f, HurlCap);
            SwingLooseCars.AddLift(car, ly);
            size = car.MassRatio;
            velocity = new Vector3(dx / n * v, ly, dz / n * v);
            return true;
        }
    }
}
