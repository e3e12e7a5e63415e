using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Blows on vehicles and props: a burst at a point shoves and dents what is near.
    /// </summary>
    public static class SwingVehicleImpact
    {
        /// <summary>How hard his blows hit vehicles, 1 for full. Default from SwingSettingsDialed
        /// "game.super strength" (100 percent).</summary>
        public static float SuperStrength = 1f;

        /// <summary>Source units to a metre.</summary>
        const float U = 6.76f;

        static readonly Collider[] _near = new Collider[64];
        static readonly HashSet<Rigidbody> _struck = new HashSet<Rigidbody>();

        /// <summary>A blow at at within radius from source with force and up; damage and spin; and
        /// whether it hits cars, props, bodies and him. Returns how many things it hit.</summary>
        public static int ApplyAt(Vector3 at, float radius, Vector3 source, float force, float up, float damage, float spin,
            bool cars, bool props, bool bodies, bool him)
        {
            int hits = 0;
            float k = SuperStrength;
            if (k <= 0f || radius <= 0f) return 0;

            // Cars in the burst: let loose from their lanes and thrown away from the source, the
            // nearer the harder, the heavier the less.
            var traffic = SwingTraffic.Instance;
            if (cars && traffic != null && traffic.Cars != null)
            {
                var list = new List<SwingTraffic.Car>(traffic.Cars);
                foreach (var car in list)
                {
                    if (car == null || car.root == null || !car.root.gameObject.activeInHierarchy) continue;
                    Vector3 p = car.root.position * U;
                    float d = Vector3.Distance(p, at);
                    if (d > radius) continue;
                    Vector3 away = p - source;
                    away.y = 0f;
                    if (away.sqrMagnitude < 1e-4f) continue;
                    away.Normalize();
                    float near = 1f - d / radius;
                    float mass = Mathf.Max(0.25f, car.MassRatio);
                    if (!car.loose) traffic.MakeDriverless(car);
                    SwingLooseCars.MarkTouched(car);
                    SwingLooseCars.ContactImpulse(car, away.x * force * near * k / mass, away.z * force * near * k / mass, spin * near);
                    SwingLooseCars.AddLift(car, up * near * k / mass);
                    hits++;
                }
            }

            // Loose bodies in the burst (props, and bodies when asked): shoved the same way.
            if (props || bodies || him)
            {
                _struck.Clear();
                int n = Physics.OverlapSphereNonAlloc(at / U, radius / U, _near, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < n; i++)
                {
                    var rb = _near[i] != null ? _near[i].attachedRigidbody : null;
                    if (rb == null || rb.isKinematic || !_struck.Add(rb)) continue;
                    bool isHim = rb.GetComponent<SwingPlayerMotor>() != null;
                    if (isHim ? !him : !(props || bodies)) continue;
                    Vector3 away = rb.position * U - source;
                    away.y = 0f;
                    away = away.sqrMagnitude > 1e-4f ? away.normalized : Vector3.zero;
                    float near = 1f - Mathf.Min(1f, Vector3.Distance(rb.position * U, at) / radius);
                    rb.AddForce((away * force + Vector3.up * up) * (near * k / U), ForceMode.VelocityChange);
                    hits++;
                }
            }
            return hits;
        }
    }
}
