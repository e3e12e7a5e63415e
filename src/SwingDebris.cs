/*
 * Drives flying debris, blood drops, growing pools and a loop of cars on one slanted street.
 * SwingDebris runs the pieces: FixedUpdate switches fast bodies to continuous collision and adds
 * drag, Shot and Shove push them, OnCollisionEnter plays landing sounds or flattens a drop into a
 * stain, and Update turns a sleeping body back to cheap settings. SwingDrop stretches a drop along
 * its velocity until the stain freezes it. SwingPoolSpread eases a pool's width up after a delay.
 * SwingBroadwayCars moves car shells along a wrapping line, slowing each one for the nearest car
 * ahead in its direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed class SwingDebris : MonoBehaviour
    {
        public SwingBreakable.Stuff stuff;
        public enum Lands { Plain, CarPart, Panel, Wheel, Drop }
        public Lands lands;
        /// <summary>
        /// Set on the first Plain landing sound or Drop splat, so each happens at most once per
        /// piece.
        /// </summary>
        bool _landed;
        /// <summary>
        /// _bounces and _heardAt limit how often Arrive plays a sound: at least 0.12 s apart, with
        /// a cap on the count.
        /// </summary>
        int _bounces;
        float _heardAt;
        Rigidbody _rb;
        void Awake()
        {
            _rb = GetComponent<Rigidbody>();
        }
        void Start()
        {
            SwingReplay.Adopt(gameObject);
        }
        /// <summary>
        /// Hysteresis: fast mode starts above 40 m/s and ends only below 20 m/s, so speeds in
        /// between don't flip the mode every step.
        /// </summary>
        const float FastIn = 40f;   // m/s
        const float FastOut = 20f;  // m/s
        bool _fast;
        /// <summary>
        /// Mode the body had before fast mode began; it is put back when the body slows below
        /// FastOut.
        /// </summary>
        CollisionDetectionMode _ownMode;
        /// <summary>
        /// Drag coefficient; zero or less means no drag, and drag only acts while in fast mode.
        /// </summary>
        public float air;
        void FixedUpdate()
        {
            if (_rb == null || _rb.isKinematic) return;
            float v2 = _rb.linearVelocity.sqrMagnitude;
            if (!_fast)
            {
                if (v2 <= FastIn * FastIn) return;
                _fast = true;
                _ownMode = _rb.collisionDetectionMode;
            }
            else if (v2 < FastOut * FastOut)
            {
                _fast = false;
                _rb.collisionDetectionMode = _ownMode;
                return;
            }
            // In fast mode, continuous dynamic detection is set and quadratic drag added. For
            // example, air 0.01 at 50 m/s gives 0.01·50·50 = 25 m/s² of slowing.
            if (_rb.collisionDetectionMode != CollisionDetectionMode.ContinuousDynamic) _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            // Quadratic drag: F = c·|v|·v against the direction of flight.
            if (air > 0f)
                _rb.AddForce(_rb.linearVelocity * (-Mathf.Sqrt(v2) * air), ForceMode.Acceleration);
        }
        /// <summary>
        /// Splits the piece through SwingBreakable.ShootDebris when destruction is on, a collider
        /// is given and force is positive; the rigidbody is fetched here if it isn't cached yet.
        /// </summary>
        public void Shot(Collider col, Vector3 at, Vector3 dir, float force)
        {
            if (!SwingBreakable.Destruction || col == null || force <= 0f) return;
            if (_rb == null) _rb = GetComponent<Rigidbody>();
            if (_rb == null) return;
            SwingBreakable.ShootDebris(this, _rb, col, at, dir, force);
        }
        /// <summary>
        /// Wakes the body with speculative collision and interpolation, and enables this component
        /// so Update can restore cheap settings once it sleeps again.
        /// </summary>
        public void Shove(Vector3 at, Vector3 dir, float force)
        {
            if (_rb == null) _rb = GetComponent<Rigidbody>();
            if (_rb == null || _rb.isKinematic) return;
            SwingReplay.Touch(transform);
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            _rb.WakeUp();
            enabled = true;
            if (force <= 0f) return;
            // Speed change is clamped force ×1.2 / mass, capped at 6 m/s. For example, force 3 on
            // mass 2 gives 1.8 m/s, but on mass 0.1 gives 36, capped at 6. The impulse multiplies
            // back by mass.
            float speed = Mathf.Min(Mathf.Clamp(force, 0.2f, 6f) * 1.2f / Mathf.Max(0.02f, _rb.mass), 6f);
            _rb.AddForceAtPosition(dir * (speed * _rb.mass), at, ForceMode.Impulse);
        }
        // A drop that lands flattens into a stain on the surface it hit.
        void Splat(ContactPoint ct, Vector3 rel)
        {
            // A near-zero contact normal falls back to straight up.
            Vector3 n = ct.normal.sqrMagnitude > 0.5f ? ct.normal.normalized : Vector3.up;
            Vector3 skid = Vector3.ProjectOnPlane(rel, n);
            float skidLen = skid.magnitude;
            // The stain is stretched along the skid direction, or along a random surface direction
            // when the drop hit almost straight on.
            Vector3 along = skidLen > 0.05f ? skid / skidLen
                          : Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, n);
            // If the random vector lay almost along the normal, a tangent from a cross product is
            // used instead.
            if (along.sqrMagnitude < 0.0001f)
                along = Vector3.Cross(n, Mathf.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right);
            SwingDrop drop = GetComponent<SwingDrop>();
            float size = drop != null ? drop.size : Mathf.Max(transform.localScale.x, transform.localScale.z);
            if (drop != null) drop.enabled = false;
            // Freezing the body and disabling collisions keeps the stain in place.
            if (_rb != null) { _rb.isKinematic = true; _rb.detectCollisions = false; }
            Collider selfCol = GetComponent<Collider>();
            if (selfCol != null) selfCol.enabled = false;
            float radius = size * UnityEngine.Random.Range(1.7f, 2.6f);
            // Lifted 2.5 mm off the surface; local Z points along the skid and local Y along the
            // normal.
            transform.SetPositionAndRotation(ct.point + n * 0.0025f, Quaternion.LookRotation(along.normalized, n));
            // For example, size 0.015 with factor 2 gives radius 0.03; a skid of 5 m/s lengthens Z
            // by 1.6× to 0.048. The stretch caps at 2.8× from 15 m/s.
            transform.localScale = new Vector3(radius, 0.0012f, radius * (1f + Mathf.Min(skidLen * 0.12f, 1.8f)));
            // Only surfaces facing mostly upward (normal y above 0.6) are wetted.
            if (n.y > 0.6f) SwingCarGore.Wet(ct.point, radius, 0.5f, 60f);
        }
        void OnCollisionEnter(Collision c)
        {
            // Drops splat only on their first contact with a collider that has no rigidbody; other
            // contacts are ignored. Drops never reach the sound code below.
            if (lands == Lands.Drop) { if (!_landed && c.contactCount > 0 && c.rigidbody == null) { _landed = true; Splat(c.GetContact(0), c.relativeVelocity); } return; }
            // CarPart, Panel and Wheel pieces use repeated bounce sounds instead of the one-time
            // Plain sound.
            if (lands != Lands.Plain) { Arrive(c); return; }
            // 4.84 is 2.2², so a Plain piece needs 2.2 m/s of relative speed to make its one
            // sound.
            if (_landed || c.relativeVelocity.sqrMagnitude < 4.84f) return;
            _landed = true;
            switch (stuff)
            {
                case SwingBreakable.Stuff.Metal:
                case SwingBreakable.Stuff.Appliance: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.SheetMetal, 0.35f); break;
                case SwingBreakable.Stuff.Stone: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.Ceramic, 0.3f); break;
                case SwingBreakable.Stuff.Screen: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.Plastic, 0.3f); break;
                case SwingBreakable.Stuff.Flesh: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.Body, 0.25f); break;
                case SwingBreakable.Stuff.Bone: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.Ceramic, 0.2f); break;
                // Soft and Foliage land silently but still count as landed.
                case SwingBreakable.Stuff.Soft: case SwingBreakable.Stuff.Foliage: break;
                default: SwingSfx.BulletImpact(transform.position, SwingSfx.Surface.Wood, 0.3f); break;
            }
        }
        // A few audible bounces per piece; a hard panel hit may splinter it once.
        void Arrive(Collision c)
        {
            float impact = c.relativeVelocity.magnitude;
            if (impact < 1.8f || c.contactCount == 0) return;
            float now = Time.time;
            if (now - _heardAt < 0.12f) return;
            // Past the bounce cap (3, or 6 for wheels) only hits of 5 m/s or more still sound, and
            // they still raise the count.
            if (_bounces >= (lands == Lands.Wheel ? 6 : 3) && impact < 5f) return;
            _heardAt = now;
            _bounces++;
            ContactPoint ct = c.GetContact(0);
            // Volume rises linearly from 1.8 to 14 m/s. For example, 7.9 m/s gives (7.9−1.8)/12.2
            // = 0.5.
            float vol = Mathf.InverseLerp(1.8f, 14f, impact);
            switch (lands)
            {
                case Lands.CarPart: SwingSfx.DebrisMetal(ct.point, vol); break;
                case Lands.Wheel: SwingSfx.WheelBounce(ct.point, vol); break;
                default:
                    SwingSfx.PanelSmash(ct.point, vol);
                    // Only Panel reaches this default. A static hit above 8 m/s switches the piece
                    // to Plain, so it can shatter once. Force is impact/4 clamped to 1.5–4, so 10
                    // m/s gives 2.5.
                    if (impact > 8f && SwingBreakable.Destruction && ct.thisCollider != null && _rb != null && c.rigidbody == null)
                    {
                        lands = Lands.Plain; // one-shot
                        SwingBreakable.ShootDebris(this, _rb, ct.thisCollider, ct.point, -ct.normal, Mathf.Clamp(impact * 0.25f, 1.5f, 4f));
                    }
                    break;
            }
        }
        /// <summary>
        /// Once the body sleeps, collision and interpolation drop to their cheapest settings and
        /// the component disables itself until Shove enables it again.
        /// </summary>
        void Update()
        {
            if (_rb == null) { enabled = false; return; }
            if (!_rb.IsSleeping()) return;
            _rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            _rb.interpolation = RigidbodyInterpolation.None;
            _rb.sleepThreshold = 0.08f;
            enabled = false;
        }
    }
    // Stretches a flying drop along its velocity.
    public sealed class SwingDrop : MonoBehaviour
    {
        public float size = 0.015f;
        Rigidbody _rb;
        void Awake() { _rb = GetComponent<Rigidbody>(); }
        void LateUpdate()
        {
            if (_rb == null || _rb.isKinematic) { enabled = false; return; }
            Vector3 v = _rb.linearVelocity;
            float s = v.magnitude;
            // Below 0.3 m/s the drop keeps its resting shape, slightly flattened in Y.
            if (s < 0.3f) { transform.localScale = new Vector3(size, size * 0.85f, size); return; }
            // Stretch grows 0.12 per m/s up to 3.2; the sides shrink by 1/√stretch so volume stays
            // the same. At 10 m/s: stretch 2.2, sides 0.674.
            float stretch = Mathf.Clamp(1f + s * 0.12f, 1f, 3.2f);
            float pinch = 1f / Mathf.Sqrt(stretch);
            transform.rotation = Quaternion.LookRotation(v / s);
            transform.localScale = new Vector3(size * pinch, size * pinch, size * stretch);
        }
    }
    // Grows a pool from nothing to full size after a delay, then removes itself.
    public sealed class SwingPoolSpread : MonoBehaviour
    {
        public Vector3 full = Vector3.one;
        /// <summary>
        /// wait is the delay before growth; spread is its length, floored at 0.05 s.
        /// </summary>
        public float wait, spread = 2.5f;
        float _t;
        void Update()
        {
            _t += Time.deltaTime;
            float a = (_t - wait) / Mathf.Max(0.05f, spread);
            if (a <= 0f) { transform.localScale = full * 0.001f; return; }
            if (a >= 1f) { transform.localScale = full; Destroy(this); return; }
            // Cubic ease-out on X and Z from 0.2 to 1 of full; Y stays full. At a = 0.5, k = 0.2 +
            // 0.8·0.875 = 0.9.
            float t = 1f - a;
            float k = Mathf.Lerp(0.2f, 1f, 1f - t * t * t);
            transform.localScale = new Vector3(full.x * k, full.y, full.z * k);
        }
    }
    // A row of cars driving both ways along the diagonal boulevard, wrapping at the ends.
    public sealed class SwingBroadwayCars : MonoBehaviour
    {
        SwingTraffic _traffic;
        /// <summary>
        /// Street coordinates are divided by U when written to transforms.
        /// </summary>
        const float U = 6.76f;
        const float TimesX = 0f;
        const float TimesZ = -950f;
        /// <summary>
        /// Heading angle in radians from +Z; the line runs along (sin, cos) in XZ, and (cos, −sin)
        /// is its sideways normal.
        /// </summary>
        const float Ang = 0.34f;
        const int Gz0 = -2, Gz1 = -1;
        const int CarN = 6;
        const float LaneOff = 35f;
        const float StopGap = 8f;
        const float CarLen = 43.68f;
        const float FollowSec = 1f;
        static float Sin { get { return Mathf.Sin(Ang); } } static float Cos { get { return Mathf.Cos(Ang); } }
        static float DirX { get { return Sin; } } static float DirZ { get { return Cos; } }
        static float NX { get { return  Cos; } } static float NZ { get { return -Sin; } }
        /// <summary>
        /// S0 and S1 are path lengths where the line's Z reaches the outer edges of cell rows Gz0
        /// and Gz1; dividing the Z span by Cos turns it into distance along the slant.
        /// </summary>
        static float S0 { get { return ((Gz0 - 0.5f) * SwingCityBoxes.CellZ - TimesZ) / Cos; } }
        static float S1 { get { return ((Gz1 + 0.5f) * SwingCityBoxes.CellZ - TimesZ) / Cos; } }
        static void Point(float s, out float x, out float z) { x = TimesX + s * DirX; z = TimesZ + s * DirZ; }
        void Start()
        {
            _traffic = SwingTraffic.Instance;
            if (_traffic == null) return;
            float sa = S0, sb = S1;
            // Cars are spaced evenly along the span and alternate direction; forward cars sit +35
            // to the side, backward cars −35.
            for (int i = 0; i < CarN; i++)
            {
                var c = _traffic.SpawnShell();
                if (c == null) continue;
                c.bway = true;
                Bw b = new Bw { car = c, dir = (i % 2 == 0) ? 1f : -1f,
                                s = sa + (i / (float)CarN) * (sb - sa),
                                cruise = UnityEngine.Random.Range(80f, 150f) };
                b.lane = (b.dir > 0f ? LaneOff : -LaneOff);
                b.speed = b.cruise;
                c.alongZ = true; c.dir = b.dir;
                _bw.Add(b);
                Write(b);
            }
        }
        void Update()
        {
            if (_bw.Count == 0) return;
            // dt is capped at 0.033 s so a long frame can't jump cars far.
            float dt = Mathf.Min(Time.deltaTime, 0.033f);
            float s0 = S0, s1 = S1, len = s1 - s0;
            if (len <= 1f) return;
            for (int me = 0; me < _bw.Count; me++)
            {
                Bw m = _bw[me];
                if (m.car == null || m.car.loose) continue;
                // Nearest car ahead in the same direction.
                float ahead = float.PositiveInfinity;
                for (int o = 0; o < _bw.Count; o++)
                {
                    Bw n = _bw[o];
                    if (ReferenceEquals(n, m) || n.car == null || n.car.loose) continue;
                    if (n.dir != m.dir) continue;
                    // Gap with wrap-around: with len 1000, m at 900 going +1 and n at 100, the gap
                    // is −800+1000 = 200, minus one car length.
                    float gap = (n.s - m.s) * m.dir;
                    if (gap < 0f) gap += len;
                    gap -= CarLen;
                    if (gap < ahead) ahead = gap;
                }
                // Wanted spacing is 8 plus one second of travel; with less room, target speed
                // falls linearly to zero at StopGap. At speed 100 and 58 ahead: want 108, target
                // 0.5·cruise.
                float want = StopGap + m.speed * FollowSec;
                float target = (ahead >= want) ? m.cruise
                             : m.cruise * Mathf.Clamp01((ahead - StopGap) / Mathf.Max(1f, want - StopGap));
                // Speed eases toward the target, braking at rate 4.5 and speeding up at 1.6 per
                // second.
                m.speed += (target - m.speed) * Mathf.Min(1f, dt * (target < m.speed ? 4.5f : 1.6f));
                m.s += m.speed * m.dir * dt;
                // Leaving either end wraps the car to the other end.
                if (m.s > s1) m.s -= len;
                else if (m.s < s0) m.s += len;
                m.car.speed = m.speed;
                m.car.vel = m.speed * m.dir;
                Write(m);
            }
        }
        /// <summary>
        /// Places the car on the line, offset sideways by its lane, at street height, then divides
        /// by U. The yaw uses the negated heading, so the root's local +Z points opposite the
        /// direction of travel.
        /// </summary>
        void Write(Bw u)
        {
            if (u.car == null || u.car.root == null) return;
            Point(u.s, out float cx0, out float cz0);
            float wx = cx0 + u.lane * NX;
            float wz = cz0 + u.lane * NZ;
            float y = SwingCityBoxes.StreetSurfaceHeightAt(wx, wz);
            u.car.root.position = new Vector3(wx, y, wz) / U;
            float hx = u.dir * DirX, hz = u.dir * DirZ;
            u.car.root.rotation = Quaternion.Euler(0f, Mathf.Atan2(-hx, -hz) * Mathf.Rad2Deg, 0f);
        }
        readonly List<Bw> _bw = new List<Bw>(CarN);

        sealed class Bw
        {
            public SwingTraffic.Car car;
            public float s;       // position along the boulevard
            public float lane;    // sideways offset from the centre line
            /// <summary>
            /// +1 or −1: direction of travel along the line.
            /// </summary>
            public float dir;
            /// <summary>
            /// Free-road speed, picked at random from 80 to 150.
            /// </summary>
            public float cruise;
            public float speed;
        }
    }
}
