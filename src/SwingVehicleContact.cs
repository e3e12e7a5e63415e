using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Contacts between vehicles and with him: loose cars on each other, on the traffic and the vans,
    /// and on his body.
    /// </summary>
    public static class SwingVehicleContact
    {
        const float U = 6.76f;
        /// <summary>Bounce kept along the contact's normal.</summary>
        const float Restitution = 0.2f;
        /// <summary>A lane car struck harder than this (source units a second, along the normal) is knocked loose.</summary>
        const float KnockLoose = 45f;
        /// <summary>A car meeting him faster than this, m/s, throws him.</summary>
        const float ThrowHim = 4f;
        /// <summary>His body's radius, source units.</summary>
        const float HisR = 0.35f * U;

        /// <summary>How far each lane car is to be pushed along its lane this step.</summary>
        static readonly Dictionary<SwingTraffic.Car, float> _shoves = new Dictionary<SwingTraffic.Car, float>();

        /// <summary>A car's footprint: middle (source units), heading (radians) and half sizes.</summary>
        struct Hull { public Vector2 c, f, r; public float hl, hw; }

        static Hull HullOf(SwingTraffic.Car car)
        {
            Vector2 c;
            float yaw;
            // Lane cars sit at their lane point, heading down it; the rest are where their roots are.
            if (!car.loose && car.cruiser == null && car.truck == null)
            {
                Vector3 w = car.WorldPos;
                c = new Vector2(w.x, w.z);
                yaw = car.alongZ ? (car.dir > 0f ? 0f : Mathf.PI) : (car.dir > 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f);
            }
            else
            {
                Vector3 p = car.root.position * U;
                c = new Vector2(p.x, p.z);
                yaw = car.root.eulerAngles.y * Mathf.Deg2Rad;
            }
            var f = new Vector2(Mathf.Sin(yaw), Mathf.Cos(yaw));
            return new Hull { c = c, f = f, r = new Vector2(f.y, -f.x), hl = car.kind.l * 0.5f, hw = car.kind.w * 0.5f };
        }

        /// <summary>A car's velocity on the ground, source units a second.</summary>
        static Vector2 VelOf(SwingTraffic.Car car)
        {
            if (car.loose && SwingLooseCars.Holds(car))
            {
                SwingLooseCars.ReadState(car, out Vector3 lv, out _);
                return new Vector2(lv.x, lv.z);
            }
            if (car.cruiser != null) return HullOf(car).f * car.cruiser.speed;
            return car.alongZ ? new Vector2(0f, car.vel) : new Vector2(car.vel, 0f);
        }

        /// <summary>How far a hull reaches along an axis from its middle.</summary>
        static float Extent(in Hull h, Vector2 axis) => Mathf.Abs(Vector2.Dot(h.f, axis)) * h.hl + Mathf.Abs(Vector2.Dot(h.r, axis)) * h.hw;

        /// <summary>The overlap of two hulls: false when apart; n points from a to b, depth how far in.</summary>
        static bool Overlap(in Hull a, in Hull b, out Vector2 n, out float depth)
        {
            n = Vector2.zero;
            depth = float.MaxValue;
            Vector2 d = b.c - a.c;
            Vector2[] axes = { a.f, a.r, b.f, b.r };
            foreach (Vector2 ax in axes)
            {
                float o = Extent(a, ax) + Extent(b, ax) - Mathf.Abs(Vector2.Dot(d, ax));
                if (o <= 0f) return false;
                if (o < depth) { depth = o; n = Vector2.Dot(d, ax) >= 0f ? ax : -ax; }
            }
            return true;
        }

        /// <summary>Resolves a contact between two loose cars.</summary>
        public static void CarContact(SwingTraffic.Car a, SwingTraffic.Car b)
        {
            if (a == null || b == null || a == b || a.root == null || b.root == null) return;
            Hull ha = HullOf(a), hb = HullOf(b);
            if (!Overlap(ha, hb, out Vector2 n, out float depth)) return;
            Vector2 va = VelOf(a), vb = VelOf(b);
            float closing = Vector2.Dot(va - vb, n);
            float ma = a.MassRatio, mb = b.MassRatio;
            bool bFree = b.loose && SwingLooseCars.Holds(b);

            if (bFree)
            {
                // Both free: pushed apart by their masses, and the closing speed traded between them.
                float sa = mb / (ma + mb), sb = ma / (ma + mb);
                SwingLooseCars.Displace(a, -n.x * depth * sa, -n.y * depth * sa);
                SwingLooseCars.Displace(b, n.x * depth * sb, n.y * depth * sb);
                if (closing > 0f)
                {
                    float j = (1f + Restitution) * closing / (1f / ma + 1f / mb);
                    SwingLooseCars.ContactImpulse(a, -n.x * j / ma, -n.y * j / ma, Spin(ha, hb.c, n, -j / ma));
                    SwingLooseCars.ContactImpulse(b, n.x * j / mb, n.y * j / mb, Spin(hb, ha.c, -n, j / mb));
                }
                return;
            }

            // The other is held in its lane, or by its crew: the loose body is put out of it.
            SwingLooseCars.Displace(a, -n.x * depth, -n.y * depth);
            if (closing <= 0f) return;
            float share = ma / (ma + mb);
            if (b.cruiser != null)
            {
                // A cruiser struck hard enough is knocked about as if grabbed.
                if (closing > KnockLoose) SwingCopCars.GrabImpulse(b.cruiser, n.x * closing * share, n.y * closing * share, 0f);
            }
            else if (closing > KnockLoose)
            {
                // Struck hard, the lane car leaves its lane with what the blow gave it.
                SwingLooseCars.GoLoose(b, n.x * closing * share, n.y * closing * share, Spin(hb, ha.c, -n, closing * share), 1f, false);
                Debug.Log(string.Format("[SWING] traffic · a {0} is knocked out of its lane at {1:0} a second", b.kind.k, closing));
            }
            else
            {
                // A nudge pushes it along its lane.
                Vector2 lane = b.alongZ ? new Vector2(0f, 1f) : new Vector2(1f, 0f);
                float push = Vector2.Dot(n, lane) * depth;
                _shoves[b] = (_shoves.TryGetValue(b, out float had) ? had : 0f) + push;
            }
            float keep = closing * (1f + Restitution) * (1f - share * 0.5f);
            SwingLooseCars.ContactImpulse(a, -n.x * keep, -n.y * keep, Spin(ha, hb.c, n, -keep));
        }

        /// <summary>The spin a push along n at the contact gives a hull: off its middle, it turns it.</summary>
        static float Spin(in Hull h, Vector2 toward, Vector2 n, float dv)
        {
            Vector2 arm = toward - h.c;
            float cross = arm.x * n.y - arm.y * n.x;
            return Mathf.Clamp(cross * dv / Mathf.Max(1f, h.hl * h.hl) * 0.5f, -6f, 6f);
        }

        /// <summary>Applies the shoves loose cars gave the traffic this step.</summary>
        public static void ApplyTrafficShoves()
        {
            if (_shoves.Count == 0) return;
            foreach (var pair in _shoves)
            {
                SwingTraffic.Car c = pair.Key;
                if (c == null || c.loose || c.root == null) continue;
                c.pos += pair.Value;
                // A car pushed back loses its way; one pushed on is not sped up.
                if (pair.Value * c.dir < 0f) c.speed = Mathf.Max(0f, c.speed - Mathf.Abs(pair.Value) * 4f);
                c.struckT = Mathf.Max(c.struckT, 0.3f);
            }
            _shoves.Clear();
        }

        /// <summary>Resolves loose cars against the vans over dt.</summary>
        public static void ResolveVanContacts(float dt)
        {
            var vans = SwingVanController.AllVans;
            var traffic = SwingTraffic.Instance;
            if (vans.Count == 0 || traffic == null) return;
            var cars = traffic.Cars;
            for (int i = 0; i < cars.Count; i++)
            {
                SwingTraffic.Car c = cars[i];
                if (c == null || !c.loose || c.root == null || !SwingLooseCars.Holds(c)) continue;
                Hull hc = HullOf(c);
                for (int k = 0; k < vans.Count; k++)
                {
                    SwingVan v = vans[k];
                    if (v == null || !v.initialized || v.root == null || v.Shell == c) continue;
                    var f = new Vector2(Mathf.Sin(v.yaw), Mathf.Cos(v.yaw));
                    var hv = new Hull { c = new Vector2(v.pos.x, v.pos.z), f = f, r = new Vector2(f.y, -f.x), hl = v.BoxHalfL, hw = v.BoxHalfW };
                    if (!Overlap(hc, hv, out Vector2 n, out float depth)) continue;
                    // A van is too heavy to shift: the car comes off it.
                    SwingLooseCars.Displace(c, -n.x * depth, -n.y * depth);
                    float closing = Vector2.Dot(VelOf(c), n);
                    if (closing > 0f) SwingLooseCars.ContactImpulse(c, -n.x * closing * (1f + Restitution), -n.y * closing * (1f + Restitution), 0f);
                    hc = HullOf(c);
                }
            }
        }

        /// <summary>Resolves the cars against his body.</summary>
        public static void CollidePlayerCars(Transform him, Rigidbody body, SwingPlayerMotor motor)
        {
            var traffic = SwingTraffic.Instance;
            if (him == null || traffic == null || SwingDriver.Active) return;
            Vector3 p = him.position * U;
            var cars = traffic.Cars;
            for (int i = 0; i < cars.Count; i++)
            {
                SwingTraffic.Car c = cars[i];
                if (c == null || c.root == null || c.parked && !c.loose) continue;
                float baseY = c.root.position.y * U;
                // Over the roof or under the wheels, the car passes him by.
                if (p.y > baseY + c.kind.top || p.y + 1.8f * U < baseY) continue;
                Hull h = HullOf(c);
                var mine = new Hull { c = new Vector2(p.x, p.z), f = new Vector2(0f, 1f), r = new Vector2(1f, 0f), hl = HisR, hw = HisR };
                if (!Overlap(h, mine, out Vector2 n, out float depth)) continue;
                // He is put out of the hull.
                Vector3 to = him.position + new Vector3(n.x, 0f, n.y) * (depth / U);
                if (body != null) body.position = to; else him.position = to;
                p = to * U;
                Vector2 cv = VelOf(c) / U;
                Vector2 hv = body != null ? new Vector2(body.linearVelocity.x, body.linearVelocity.z) : Vector2.zero;
                float closing = Vector2.Dot(cv - hv, n);
                if (closing > ThrowHim)
                {
                    // A car meeting him fast throws him off his feet, along its way and up.
                    if (body != null) body.linearVelocity = new Vector3(cv.x * 0.8f + n.x * closing * 0.4f, 2f + closing * 0.25f, cv.y * 0.8f + n.y * closing * 0.4f);
                    if (motor != null) motor.LeaveGroundForImpulse();
                    Debug.Log(string.Format("[SWING] traffic · a {0} strikes him at {1:0.0} m/s", c.kind.k, closing));
                }
                else if (closing < -ThrowHim && c.loose)
                {
                    // He runs into a loose car: it gives a little.
                    SwingLooseCars.ContactImpulse(c, -n.x * -closing * U * 0.1f / c.MassRatio, -n.y * -closing * U * 0.1f / c.MassRatio, 0f);
                }
            }
        }
    }
}
