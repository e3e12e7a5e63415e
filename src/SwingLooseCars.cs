/*
 * Simulates traffic cars that have left their lanes as free bodies in game units, then writes each
 * pose back to the car's root transform. Other systems launch, push, wake, drive or release a car
 * through static helpers that look up its body in the private _loose list by linear search. Each
 * frame Update tops up traffic and drops inactive cruiser bodies. It then steps every awake,
 * undriven body through water or gravity, tyres, lamps, buildings, tumble and pedestrian strikes,
 * and tracks its jolts. Sweeps then hand sunk, far or surplus bodies back to traffic before
 * car-versus-car and player contact run. A body that stays level and still for SleepAfter seconds
 * dozes, and only its clocks advance until something wakes it or the shoreline version changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Swing;

namespace Swing.UnityPort {

    /// <summary>
    /// Free bodies for traffic cars knocked out of their lanes: thrown, driven
    /// or driverless shells fall, tumble, slide on their tyres, hit buildings,
    /// lamps, pedestrians and opponents, sink in the sea, and are handed back to
    /// traffic once they have settled out of sight.
    /// </summary>
    public sealed class SwingLooseCars : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Every static entry point checks it and returns without effect, or with a
        /// neutral value such as false, 0 or the unchanged gap, while it is null.
        /// </summary>
        public static SwingLooseCars Instance { get; private set; }
        /// <summary>
        /// A later instance replaces the reference; nothing in this class clears it.
        /// </summary>
        private void Awake() { Instance = this; }

        /// <summary>
        /// Scale between transform space and the game units the simulation works in. Positions are
        /// read as root.position * U and written back as pos / U, so speeds, sizes and thresholds
        /// in this class are in game units unless they are divided by U.
        /// </summary>
        const float U = 6.76f;

        /// <summary>
        /// Loose tunables. Crashes should look played: cap planar speed, keep
        /// spin readable.
        /// </summary>
        public const int WreckHp = 6;
        /// <summary>
        /// GoLoose scales the horizontal velocity down to this length after adding an impulse. For
        /// example, a planar velocity of (400, 300) has length 500 and is scaled by 320/500 = 0.64
        /// to (256, 192); vertical speed is left alone.
        /// </summary>
        public const float PlanarCap = 320f;
        /// <summary>
        /// Yaw rate limit in radians per second, since yaw advances by spin * dt. GoLoose and
        /// ReleaseDriverless clamp spin to ±20.
        /// </summary>
        public const float SpinCap = 20f;
        /// <summary>
        /// CarCrr is the rolling-drag coefficient in Tyres, and CarSlideMu caps the sideways grip
        /// of every patch once the body is wrecked.
        /// </summary>
        public const float CarCrr = 0.015f, CarScrubMu = 0.85f, CarSlideMu = 0.62f;
        /// <summary>
        /// TerminalV clamps vertical speed both ways in Step and downward in SeaStep. Tyre friction
        /// budgets are mu * TyreG * dt for drag along the heading and half of that per axle for
        /// scrub. TyreMu is normal grip, BrakeMu adds to rolling drag while braking, and
        /// HandbrakeMu caps a locked rear wheel.
        /// </summary>
        public const float TerminalV = 372f, TyreG = 66.315605f,
                           TyreMu = 0.92f, BrakeMu = 0.8f, HandbrakeMu = 0.7f;

        /// <summary>
        /// Looked up lazily from the player motor. Cars it reports through HoldsCar are skipped by
        /// RetireFurthest, SweepSunk, TopUpTraffic and RetireHisFar.
        /// </summary>
        private SwingWebSystem _webs;
        /// <summary>
        /// Kept apart from _motor; Update looks it up again each frame while it is null and uses it
        /// to collide the player with cars.
        /// </summary>
        private SwingPlayerMotor _playerMotor;

        // ── sleeping ────────────────────────────────────────────────────────
        private const float SleepAfter = 0.5f, StillSpeed=0.5f, StillSpin = 0.05f, StirShift=0.01f;

        /// <summary>Sink speed once under water; coast decay of a driverless shell.</summary>
        public const float SinkRate = 4.5f, DriverlessCoast = 0.5f;

        /// <summary>
        /// Filled lazily by the Motor property; its position is the reference point for every
        /// distance test in the retire passes.
        /// </summary>
        private SwingPlayerMotor _motor;

        /// <summary>
        /// RetireHisFar multiplies this by U, so it is a transform-space distance: 250 * 6.76 =
        /// 1690 game units.
        /// </summary>
        public const float FarM = 250f;
        private float _farAt;               // next time the far-retire pass may run

        /// <summary>
        /// Time constant of the shock leak. Update turns it into leak = exp(-dt / 0.10); at dt
        /// 0.033 that is about 0.72, so Jolt's accumulated shock keeps roughly 72% per such frame.
        /// </summary>
        const float CrashPulse = 0.10f;

        /// <summary>
        /// Found lazily in HitBodies; standing or recovering opponents it lists can be run down.
        /// </summary>
        private SwingOpponentDirector _director;

        /// <summary>The pedestrians a fast body can run down.</summary>
        private SwingBystanders _civs;

        /// <summary>
        /// Clearing still matters because sleep needs SleepAfter seconds of uninterrupted stillness
        /// counted again from zero.
        /// </summary>
        static void Wake(Loose L) { L.asleep = false; L.still = 0f; }
        /// <summary>Another system just moved this car: a sleeping loose body
        /// must take part in the next pass again.</summary>
        public static void Wake(SwingTraffic.Car car)
        {
            // A car that is not held here is ignored, as with no instance or a null car.
            var I = Instance; if (I == null || car == null) return;
            // Find is a linear search over _loose.
            var L = I.Find(car); if (L != null) Wake(L);
        }
        /// <summary>Level enough and still enough that holding the pose changes nothing.</summary>
        static bool Settled(Loose L) =>
            L.rollRate == 0f && L.pitchRate == 0f && L.pitch == 0f &&
            (L.roll == 0f || Mathf.Abs(L.roll) == Mathf.PI);

        /// <summary>Dozing: only the clocks advance while a sleeping body stays
        /// put and the shoreline has not changed since it fell asleep.</summary>
        static void Doze(Loose L, float dt)
        {
            // Rest and crash age keep counting while asleep, so the retire sweeps, which want rest
            // above 0.6 and crashAge of 40 or more, still see a dozing body as settled and old.
            L.rest += dt; L.crashAge += dt;
            // Awake bodies have hisT decremented in Jolt, so every undriven body loses dt from it
            // once per pass, asleep or not.
            if (L.hisT > 0f) L.hisT -= dt;
        }

        /// <summary>Water step: the body falls until it meets the sea, then soaks
        /// up its speed and sinks at a fixed rate. True once it is deeper than
        /// <paramref name="depth"/> below the surface.</summary>
        public static bool SeaStep(ref Vector3 pos, ref Vector3 lv, ref float spin,
                                   ref float sinkT, float depth, float dt)
        {
            // Fixed sea surface height in game units; the splash and bubble sounds are placed on
            // it at the body's x and z.
            float seaY = -14f;
            // While sinkT is zero or less the body has not entered the water and falls freely
            // under car gravity, limited to -TerminalV. Once sinkT is positive the water branch is
            // taken even if the body rises back above the surface.
            if (sinkT <= 0f && pos.y > seaY)
            {
                lv.y = Mathf.Max(lv.y - SwingTraffic.CarGravity * dt, -TerminalV);
            }
            else
            {
                // The splash plays only on the first water step, while sinkT has not yet started
                // counting.
                if (sinkT <= 0f) SwingSfx.Sea("splash", new Vector3(pos.x, seaY, pos.z) / U, 1.4f, 40f);
                float before = sinkT;
                sinkT += dt;
                // Bubbles fire once, on the step where sinkT crosses 0.8 s, for example from 0.79
                // to 0.823 with dt 0.033.
                if (before < 0.8f && sinkT >= 0.8f)
                    SwingSfx.Sea("sink_bubbles", new Vector3(pos.x, seaY, pos.z) / U, 0.8f, 30f);
                // Soak, not a brake: the body keeps going over the side fast.
                float soak = Mathf.Exp(-dt * 2.4f);
                // At dt 0.033 the soak factor is exp(-0.079) ≈ 0.924, so horizontal speed and spin
                // lose about 7.6% per such step.
                lv.x *= soak; lv.z *= soak; spin *= soak;
                // Vertical speed eases toward -SinkRate with k = min(1, 8 dt). At dt 0.033, k is
                // 0.264, so a body falling at -100 becomes -100 + 95.5 * 0.264 ≈ -74.8.
                lv.y += (-SinkRate - lv.y) * Mathf.Min(1f, dt * 8f);
            }
            // Velocity is updated first, then position, in both branches.
            pos += lv * dt;
            // Step passes the car's height plus 4 as depth, so the body counts as sunk once it is
            // that far below -14.
            return pos.y < seaY - depth;
        }

        /// <summary>
        /// A body counts as in the sea once it has any water time, or while its root sits below -2
        /// in game units. ContactPass skips such bodies on both sides of a pair.
        /// </summary>
        static bool InSea(Loose L) =>
            L.sinkT > 0f || (L.car != null && L.car.root && L.car.root.position.y * U < -2f);

        // ── hard contact ────────────────────────────────────────────────

        /// <summary>Car rectangle against an axis-aligned building box. Pushes the
        /// body out along the shallowest axis, kills the inward impact with a
        /// little restitution and adds bounded friction spin. <paramref name="slam"/>
        /// is the inward speed that was removed.</summary>
        public static bool BuildingContact(SwingCityBoxes.Box b, ref Vector3 pos, float yaw, float hw, float hl,
                                           float mass, float skin, ref Vector3 lv, ref float spin, out float slam)
        {
            // slam stays zero for a resting or separating contact; only an approach faster than 1
            // gives it a value.
            slam = 0f;
            // Game-frame heading: forward is (sin yaw, cos yaw) and right is (cos yaw, -sin yaw),
            // the same axes Tyres uses.
            float cy = Mathf.Cos(yaw), sy = Mathf.Sin(yaw);
            float bhx = (b.MaxX - b.MinX) * 0.5f, bhz = (b.MaxZ - b.MinZ) * 0.5f;
            // (dx, dz) points from the car's centre to the box centre.
            float dx = (b.MinX + b.MaxX) * 0.5f - pos.x;
            float dz = (b.MinZ + b.MaxZ) * 0.5f - pos.z;
            // Each shape's projection radius is at most the sum of its half-extents, so centres
            // farther apart than this bound cannot overlap on any axis.
            float bound = hw + hl + bhx + bhz;
            if (dx * dx + dz * dz > bound * bound) return false;

            // Separating axes: the box's two and the car's two.
            float depth = float.PositiveInfinity, nx = 0f, nz = 0f;
            // Separating-axis test over box x, box z, car forward and car right. Any positive gap
            // means no contact; otherwise the least penetration picks the push normal. Example:
            // yaw 0, hw 9, hl 22, and a 50 by 50 half-size box centred 70 away along x gives on
            // axis x carR 9, boxR 50 and gap 70 - 59 = 11, so there is no contact.
            for (int a = 0; a < 4; a++)
            {
                float ax, az;
                switch (a)
                {
                    case 0: ax = 1f; az = 0f; break;
                    case 1: ax = 0f; az = 1f; break;
                    case 2: ax = sy; az = cy; break;
                    default: ax = cy; az = -sy; break;
                }
                // The car's half-extent on the axis is |forward·a| * hl + |right·a| * hw.
                float carR = Mathf.Abs(sy * ax + cy * az) * hl + Mathf.Abs(cy * ax - sy * az) * hw;
                float boxR = Mathf.Abs(ax) * bhx + Mathf.Abs(az) * bhz;
                float gap = Mathf.Abs(dx * ax + dz * az) - (carR + boxR);
                if (gap > 0f) return false;
                if (-gap < depth) { depth = -gap; nx = ax; nz = az; }
            }
            // The normal is turned to point from car toward box, so subtracting it below moves the
            // car away.
            if (dx * nx + dz * nz < 0f) { nx = -nx; nz = -nz; }
            // skin pushes the body out beyond bare touching; Step passes 0.
            if (skin > 0f) depth += skin;
            pos.x -= nx * depth;
            pos.z -= nz * depth;

            // The contact arm runs from the centre along the normal, as long as the car's extent
            // on that axis.
            float ext = Mathf.Abs(sy * nx + cy * nz) * hl + Mathf.Abs(cy * nx - sy * nz) * hw;
            float rx = nx * ext, rz = nz * ext;
            // Mass is floored at 1 to keep the inverse mass bounded. invI is the inverse moment of
            // a uniform rectangle: 12 / (m (w² + l²)).
            float m = Mathf.Max(1f, mass);
            float invM = 1f / m;
            float invI = 12f / (m * ((hw * 2f) * (hw * 2f) + (hl * 2f) * (hl * 2f)));
            // Velocity of the contact point is the planar velocity plus spin times the arm, using
            // this class's sign convention for spin.
            float vx = lv.x + spin * rz;
            float vz = lv.z - spin * rx;
            // inward is negative while the contact point moves toward the box; -inward is the
            // approach speed.
            float inward = -(vx * nx + vz * nz);
            float arm = rx * nz - rz * nx;
            float eff = invM + arm * arm * invI;
            // Only an approach faster than 1 gets an impulse; slower contact keeps just the
            // positional push. Example with no turning (eff = invM): an approach of 50 gives j *
            // invM = 60, so normal speed goes from 50 to -10, a 20% bounce, and slam is 50.
            if (inward < -1f && eff > 0f)
            {
                float j = -1.2f * inward / eff;
                lv.x -= nx * j * invM;
                lv.z -= nz * j * invM;
                spin += arm * j * invI;

                // Tangent perpendicular to the normal. The friction impulse opposes sliding of the
                // contact point and is bounded by 45% of the normal impulse.
                float tx = -nz, tz = nx;
                float slide = -(vx * tx + vz * tz);
                float tArm = rx * tz - rz * tx;
                float tEff = invM + tArm * tArm * invI;
                if (tEff > 0f)
                {
                    float lim = j * 0.45f;
                    float jt = Mathf.Clamp(-slide / tEff, -lim, lim);
                    lv.x -= tx * jt * invM;
                    lv.z -= tz * jt * invM;
                    spin += tArm * jt * invI;
                }
                // Reported as the approach speed; Step takes 2 hp for a slam above 70.
                slam = -inward;
            }
            // True whenever the shapes overlap, even with no impulse, because the body was still
            // pushed out.
            return true;
        }

        /// <summary>True while this car is simulated here as a loose body.</summary>
        public static bool Holds(SwingTraffic.Car car) =>
            Instance != null && car != null && Instance.Find(car) != null;

        /// <summary>
        /// True only for a held body whose continuous low-motion time exceeds after.
        /// </summary>
        public static bool Resting(SwingTraffic.Car car, float after)
        {
            var I = Instance; if (I == null || car == null) return false;
            var L = I.Find(car);
            return L != null && L.rest > after;
        }

        /// <summary>
        /// sunk is latched by Step once SeaStep reports the body deep enough; nothing here clears
        /// it.
        /// </summary>
        public static bool Sunk(SwingTraffic.Car car)
        {
            var I = Instance; if (I == null || car == null) return false;
            var L = I.Find(car);
            return L != null && L.sunk;
        }

        /// <summary>
        /// Clears car.loose even when the car was not held here.
        /// </summary>
        public static void Release(SwingTraffic.Car car)
        {
            var I = Instance;
            if (I == null || car == null) return;
            var L = I.Find(car);
            if (L != null) I._loose.Remove(L);
            car.loose = false;
        }

        /// <summary>
        /// Linear search. GoLoose trims the list to LooseMax when it adds a body; AttachDriven and
        /// ReleaseDriverless add without trimming.
        /// </summary>
        Loose Find(SwingTraffic.Car c)
        {
            for (int i = 0; i < _loose.Count; i++)
                if (_loose[i].car == c) return _loose[i];
            return null;
        }

        // ── public surface ─────────────────────────────────────────────────

        /// <summary>Counts the body as the player's doing for at least 12 s.</summary>
        public static void MarkTouched(SwingTraffic.Car car)
        {
            var I = Instance; if (I == null || car == null) return;
            // Max keeps a longer claim: 30 stays 30, 5 becomes 12.
            var L = I.Find(car); if (L != null) L.playerT = Mathf.Max(L.playerT, 12f);
        }

        /// <summary>Roll and pitch rates from an impact: the body tumbles while airborne.</summary>
        public static void Tumble(SwingTraffic.Car car, float rollRate, float pitchRate)
        {
            // Rates add to the current ones; Turn applies them only while the body is airborne.
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            L.rollRate += rollRate; L.pitchRate += pitchRate;
            Wake(L);
        }

        /// <summary>Launch lift.</summary>
        public static void AddLift(SwingTraffic.Car car, float dy)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            // Added straight to vertical velocity; Step then applies gravity to it.
            L.lv.y += dy;
            Wake(L);
        }

        public static void CapPlanar(SwingTraffic.Car car, float max)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            // Scales x and z together so direction is kept and vertical speed is untouched; the
            // small-length test avoids dividing by near zero.
            float m = Mathf.Sqrt(L.lv.x * L.lv.x + L.lv.z * L.lv.z);
            if (m > max && m > 0.0001f) { float s = max / m; L.lv.x *= s; L.lv.z *= s; }
        }

        /// <summary>Eases the body toward a push velocity and adds a sideways shove.</summary>
        public static void PloughPush(SwingTraffic.Car car, float px, float pz, float push, float rx, float rz, float side, float dt)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            // k = min(1, 4.5 dt) closes that share of the gap to the target velocity (px, pz) *
            // push per call; at dt 0.033 that is about 15%.
            float k = Mathf.Min(1f, dt * 4.5f);
            L.lv.x += (px * push - L.lv.x) * k;
            L.lv.z += (pz * push - L.lv.z) * k;
            // Sideways shove along (rx, rz) at 38 * side per second, plus spin at 0.8 * side per
            // second.
            L.lv.x += rx * side * 38f * dt;
            L.lv.z += rz * side * 38f * dt;
            L.spin += side * 0.8f * dt;
            // rest is reset so a pushed body does not count as settled.
            L.rest = 0f;
            Wake(L);
        }

        /// <summary>
        /// The outputs are zeroed first, so callers get zero velocity and spin for a car not held
        /// here.
        /// </summary>
        public static void ReadState(SwingTraffic.Car car, out Vector3 lv, out float spin)
        {
            lv = Vector3.zero;
            spin = 0f;
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            lv = L.lv;
            spin = L.spin;
        }

        /// <summary>
        /// Raw deltas, with no mass scaling and no caps, unlike GoLoose.
        /// </summary>
        public static void ContactImpulse(SwingTraffic.Car car, float dvx, float dvz, float dspin)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            L.lv.x += dvx; L.lv.z += dvz; L.spin += dspin;
            L.rest = 0f;
            Wake(L);
        }

        /// <summary>
        /// Planar velocity is replaced and spin is added. Planar speed is then capped at speedCap
        /// and spin clamped to ±18, tighter than SpinCap.
        /// </summary>
        public static void SetContactVelocity(SwingTraffic.Car car, float vx, float vz, float spinAdd, float speedCap)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            L.lv.x = vx; L.lv.z = vz; L.spin += spinAdd;
            L.rest = 0f;
            Wake(L);
            float m = Mathf.Sqrt(L.lv.x * L.lv.x + L.lv.z * L.lv.z);
            if (m > speedCap && m > 0.0001f) { float s = speedCap / m; L.lv.x *= s; L.lv.z *= s; }
            L.spin = Mathf.Clamp(L.spin, -18f, 18f);
        }

        // ── driver takeover ─────────────────────────────────────────────────

        /// <summary>The player takes the wheel: the body is kept here but driven from outside.</summary>
        public static void AttachDriven(SwingTraffic.Car car)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car);
            // A car taken over while not loose gets a fresh body with 3 hp, added without LooseMax
            // trimming.
            if (L == null)
            {
                L = new Loose { car = car, hp = 3f, crashAge = 0f };
                if (car.root)
                {
                    // Root euler y in radians, the same convention as GoLoose's Atan2(f.x, f.z).
                    L.yaw = car.root.eulerAngles.y * Mathf.Deg2Rad;
                    L.safePos = car.root.position * U;
                }
                I._loose.Add(L);
            }
            // Update does not step a driven body; it only copies lv to lvWas and clears shock, so
            // the outside driver owns its motion.
            L.driven = true;
            L.coasting = false;
            L.off = Vector3.zero;
            // Tilt and its pivot offset are cleared so Step reads the root position as the body
            // position.
            L.roll = L.pitch = L.rollRate = L.pitchRate = 0f;
            L.rest = 0f;
            Wake(L);
            // Open-ended claim; ReleaseDriverless treats any value above 1000 as this one.
            L.playerT = 999999f;
            SwingCarShadow.Settle(car);
        }

        /// <summary>The player bails out: the car coasts on with the velocity it had.</summary>
        public static void ReleaseDriverless(SwingTraffic.Car car, Vector3 lv, float spin, float unityYaw)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car);
            if (L == null)
            {
                // A bail-out from a car not held here creates a body with WreckHp; its yaw and
                // velocity are set below.
                L = new Loose { car = car, hp = WreckHp };
                if (car.root) L.safePos = car.root.position * U;
                I._loose.Add(L);
            }
            // Only a body that was driven gets the 30 s hisT; other bodies keep theirs.
            if (L.driven) L.hisT = 30f;
            L.driven = false;
            L.coasting = true;
            L.off = Vector3.zero;
            L.roll = L.pitch = L.rollRate = L.pitchRate = 0f;
            L.lv = lv;
            // lvWas matches lv, so Jolt does not read the handover speed as a push.
            L.lvWas = lv;
            L.shock = L.peak = 0f;
            L.spin = Mathf.Clamp(spin, -SpinCap, SpinCap);
            L.yaw = unityYaw;
            L.rest = 0f;
            Wake(L);
            // Zero crash age means an aboard driver will not brake before 0.6 s, and the retire
            // sweeps will not take the body before 40 s.
            L.crashAge = 0f;
            // the driven claim is open-ended; hand it back as a plain 30 s one
            L.playerT = Mathf.Max(L.playerT > 1000f ? 0f : L.playerT, 30f);
            // Marked loose so the contact pass treats it as a body here rather than as a lane car.
            car.loose = true;
            car.parked = false;
        }

        /// <summary>
        /// Unlike Release, car.loose is left as it is.
        /// </summary>
        public static void DetachDriven(SwingTraffic.Car car)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            I._loose.Remove(L);
        }

        /// <summary>
        /// Keeps lv and spin in step with the outside driver, so ReadState reports the driven
        /// motion.
        /// </summary>
        public static void PushDrivenState(SwingTraffic.Car car, Vector3 lv, float spin)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            L.lv = lv;
            L.spin = spin;
            L.rest = 0f;
            Wake(L);
        }

        /// <summary>Moves the car's root by a game-unit offset and keeps the
        /// loose body's fallback position in step.</summary>
        public static void Displace(SwingTraffic.Car car, float dxSource, float dzSource)
        {
            // Offsets arrive in game units and are divided by U before moving the transform.
            var I = Instance; if (I == null || car == null || car.root == null) return;
            Vector3 p = car.root.position;
            p.x += dxSource / U;
            p.z += dzSource / U;
            car.root.position = p;
            var L = I.Find(car);
            if (L == null) return;
            // The fallback position follows the move, so a bad-state reset in Step does not snap
            // the body back.
            L.safePos = p * U;
            // Only a real move wakes the body.
            if (dxSource * dxSource + dzSource * dzSource > 0.0001f) Wake(L);
        }

        public static void Damage(SwingTraffic.Car car, float n)
        {
            var I = Instance; if (I == null || car == null) return;
            var L = I.Find(car); if (L == null) return;
            // wrecked is latched once hp reaches zero; in this class only RestoreToTraffic clears
            // it.
            L.hp -= n;
            if (L.hp <= 0f) L.wrecked = true;
            Wake(L);
        }

        public static void GoLoose(SwingTraffic.Car car, float vx, float vz, float spin = 0f, float dmg = 1f, bool byPlayer = false)
        {
            var I = Instance;
            if (I == null || car == null) return;
            var L = I.Find(car);
            if (L == null)
            {
                car.loose = true;
                // The fallback position comes from the root when there is one, else from the lane
                // position.
                L = new Loose { car = car, hp = WreckHp, safePos = car.root ? car.root.position * U : car.WorldPos };
                // Lane heading as a fallback: along z it is 0 for dir > 0 and π otherwise; along x
                // it is ±π/2. A usable root forward replaces it below.
                L.yaw = car.alongZ ? (car.dir > 0 ? 0f : Mathf.PI) : (car.dir > 0 ? Mathf.PI / 2f : -Mathf.PI / 2f);
                if (car.root)
                {
                    Vector3 f = car.root.forward; f.y = 0;
                    // A root facing straight up or down has no flat forward, so the lane heading
                    // and zero velocity are kept.
                    if (f.sqrMagnitude > 1e-6f)
                    {
                        f.Normalize();
                        L.yaw = Mathf.Atan2(f.x, f.z);
                        // A parked car starts at rest; otherwise vel is used, or speed when vel is
                        // zero. For example, vel 0 and speed 40 gives 40 along the flattened
                        // forward.
                        float s = car.parked ? 0f : Mathf.Abs(car.vel != 0f ? car.vel : car.speed);
                        L.lv = new Vector3(f.x * s, 0, f.z * s);
                    }
                }
                // lvWas starts equal to lv so the first Jolt does not count the starting speed as
                // a hit.
                L.lvWas = L.lv;
                I._loose.Add(L);
                while (I._loose.Count > LooseMax && I._loose.Count > 1) if (!I.RetireFurthest()) break;
            }
            // Impulses are divided by MassRatio; a ratio of 2 halves vx, vz and spin.
            float k = 1f / car.MassRatio;
            L.lv.x += vx * k; L.lv.z += vz * k; L.spin += spin * k;
            // A freshly added spin must not inherit this body's last quiet gap.
            L.rest = 0f; Wake(L);
            // Damage applies on every call, including to a body already loose.
            L.hp -= dmg;
            if (L.hp <= 0f) L.wrecked = true;
            // A player launch sets both claims to at least 30 s.
            if (byPlayer) L.playerT = Mathf.Max(L.playerT, 30f);
            if (byPlayer) L.hisT = Mathf.Max(L.hisT, 30f);
            if (car.cruiser != null) SwingCopCars.OnShellLoose(car.cruiser);

            // The cap applies after the impulse, to the combined planar velocity.
            float horiz = Mathf.Sqrt(L.lv.x * L.lv.x + L.lv.z * L.lv.z);
            if (horiz > PlanarCap)
            {
                float scale = PlanarCap / horiz;
                L.lv.x *= scale; L.lv.z *= scale;
            }
            L.spin = Mathf.Clamp(L.spin, -SpinCap, SpinCap);
        }

        // ── tyres: contact-patch friction ──────────────────────────────────

        /// <summary>Rolling resistance (plus brakes) along the heading, then
        /// lateral scrub at the front and rear axle; a locked wheel also drags
        /// along. Scrub off the centre turns into spin.</summary>
        public static void Tyres(ref Vector3 lv, ref float spin, float yaw,
                                 float length, float width, bool wrecked,
                                 bool rearLocked, bool braking, float dt)
        {
            // Forward is (sy, cy) and right is (rx, rz) = (cy, -sy), as in BuildingContact.
            float sy = Mathf.Sin(yaw), cy = Mathf.Cos(yaw);
            float rx = cy, rz = -sy;
            float along = lv.x * sy + lv.z * cy;
            // Axle contact patches sit at ±30% of the length from the centre.
            float half = length * 0.30f;
            // Moment of inertia per unit mass of a rectangle, so a scrub change at arm off turns
            // into a spin change of off * scrub / inertia.
            float inertia = (length * length + width * width) / 12f;
            // Sideways budget per axle: mu times half of TyreG times dt.
            float web = TyreG * 0.5f * dt;
            // Drag along the heading per step. At dt 0.033 it is 0.015 * 66.3 * 0.033 ≈ 0.033 when
            // rolling, and 0.815 * 66.3 * 0.033 ≈ 1.78 with brakes.
            float roll = (CarCrr + (braking ? BrakeMu : 0f)) * TyreG * dt;

            // Speed along the heading drops toward zero but never past it, so drag cannot reverse
            // the car.
            float fwd = Mathf.Sign(along) * Mathf.Max(0f, Mathf.Abs(along) - roll);
            lv.x += sy * (fwd - along); lv.z += cy * (fwd - along);

            for (int i = 0; i < 2; i++)
            {
                float off = i == 0 ? half : -half;
                float patchLong = lv.x * sy + lv.z * cy;
                // The patch's side speed includes spin * off, so front and rear patches slide
                // differently while turning.
                float patchSide = lv.x * rx + lv.z * rz + spin * off;
                bool locked = wrecked || (i == 1 && rearLocked);
                // A wrecked body slides on every patch at CarSlideMu; otherwise a locked rear
                // wheel gets HandbrakeMu and the rest TyreMu.
                float cap = (wrecked ? CarSlideMu : locked ? HandbrakeMu : TyreMu) * web;
                // The change that would zero the patch's side speed, divided by 1 + off²/inertia
                // because part of it goes into spin. For length 40 and width 20: inertia is 166.7,
                // off is 12, and the divisor is 1.864, so about 54% of the side speed is removed
                // before the cap.
                float scrub = -patchSide / (1f + off * off / inertia);
                // A locked wheel drags at half the patch's speed along the heading.
                float make = locked ? -patchLong * 0.5f : 0f;
                float r = Mathf.Sqrt(scrub * scrub + make * make);
                // Scrub and drag are capped together as one vector (friction circle), keeping
                // their ratio.
                if (r > cap) { float k = cap / r; scrub *= k; make *= k; }
                lv.x += rx * scrub + sy * make;
                lv.z += rz * scrub + cy * make;
                // Front and rear patches have opposite arms, so unequal scrub becomes yaw.
                spin += off * scrub / inertia;
            }
        }

        // ── car x car contact ─────────────────────────────────────────────

        void ContactPass()
        {
            int n = _loose.Count;
            // Scratch arrays grow to the next power of two and never shrink; e.g. 33 bodies gives
            // 64 slots.
            if (_sea.Length < n)
            {
                _sea = new bool[Mathf.NextPowerOfTwo(n)];
                _mid = new Vector3[_sea.Length];
            }
            for (int i = 0; i < n; i++)
            {
                var L = _loose[i];
                // In-sea flags and centres are cached once, before any contact moves a root.
                _sea[i] = InSea(L);
                if (L.car != null) _mid[i] = Middle(L.car);
            }

            // Rebuilt each pass from lane cars not loose here and from active cruiser shells that
            // are neither loose nor driven.
            _others.Clear();
            var traffic = SwingTraffic.Instance;
            if (traffic != null)
            {
                var cars = traffic.Cars;
                for (int i = 0; i < cars.Count; i++)
                {
                    var c = cars[i];
                    if (c != null && !c.loose) AddOther(c);
                }
                var cruisers = SwingCopCars.AllCruisers;
                if (cruisers != null)
                {
                    for (int i = 0; i < cruisers.Count; i++)
                    {
                        var cr = cruisers[i];
                        if (cr == null || cr.shell == null || cr.loose || cr.driven) continue;
                        if (cr.root == null || !cr.root.gameObject.activeInHierarchy) continue;
                        AddOther(cr.shell);
                    }
                }
            }

            for (int i = 0; i < n; i++)
            {
                var L = _loose[i];
                var car = L.car;
                // Bodies in the sea take no part in car contact, neither as the first nor as the
                // second of a pair.
                if (car == null || _sea[i]) continue;
                // Half length plus half width bounds the footprint; a pair is tested only when
                // centres are within the sum of both reaches.
                float reach = car.kind.l * 0.5f + car.kind.w * 0.5f;

                for (int j = i + 1; j < n; j++)
                {
                    var other = _loose[j].car;
                    if (other == null || _sea[j]) continue;
                    // Two sleepers are skipped; a sleeper next to an awake body is still tested.
                    if (L.asleep && _loose[j].asleep) continue;
                    float dx = _mid[j].x - _mid[i].x, dz = _mid[j].z - _mid[i].z;
                    float r = reach + other.kind.l * 0.5f + other.kind.w * 0.5f;
                    if (dx * dx + dz * dz > r * r) continue;
                    // Centres are re-read after each contact because the contact may move either
                    // root.
                    SwingVehicleContact.CarContact(car, other);
                    _mid[i] = Middle(car);
                    _mid[j] = Middle(other);
                }

                // Each loose body is then tested against every non-loose car; the snapshot centres
                // of those cars are not refreshed.
                for (int j = 0; j < _others.Count; j++)
                {
                    var o = _others[j];
                    float dx = o.x - _mid[i].x, dz = o.z - _mid[i].z;
                    float r = reach + o.reach;
                    if (dx * dx + dz * dz > r * r) continue;
                    SwingVehicleContact.CarContact(car, o.car);
                    _mid[i] = Middle(car);
                }
            }
            SwingVehicleContact.ApplyTrafficShoves();
        }

        void AddOther(SwingTraffic.Car t)
        {
            Vector3 m = Middle(t);
            _others.Add(new Other { car = t, x = m.x, z = m.z, reach = t.kind.l * 0.5f + t.kind.w * 0.5f });
        }

        static Vector3 Middle(SwingTraffic.Car c)
        {
            // A plain lane car that is neither cruiser nor truck nor loose, or any car without a
            // root, is placed by WorldPos; otherwise the root position in game units is used.
            if ((!c.loose && c.cruiser == null && c.truck == null) || !c.root) return c.WorldPos;
            return c.root.position * U;
        }

        // ── handing bodies back to traffic ─────────────────────────────────

        SwingPlayerMotor Motor
        {
            get
            {
                // Found lazily and cached.
                if (_motor == null) _motor = FindAnyObjectByType<SwingPlayerMotor>();
                return _motor;
            }
        }

        /// <summary>Frees a slot: the farthest hidden, long-settled body goes back
        /// to traffic, else the farthest hidden one. The newest body is never picked.</summary>
        bool RetireFurthest()
        {
            var motor = Motor;
            // With no motor, distances are measured from the origin.
            Vector3 me = motor ? motor.transform.position * U : Vector3.zero;
            if (_webs == null && motor) _webs = motor.GetComponent<SwingWebSystem>();
            int pick = -1, fallback = -1;
            float pickD = -1f, fallbackD = -1f;
            // The loop stops before the last entry, so the body GoLoose just appended cannot be
            // retired by its own trim.
            for (int i = 0; i < _loose.Count - 1; i++)
            {
                var L = _loose[i];
                if (L.car == null || L.car.root == null || L.driven) continue;
                if (L.car.truck != null || L.car.cruiser != null || SwingRazor.Is(L.car)) continue;
                if (_webs != null && _webs.HoldsCar(L.car)) continue;
                // Bodies less than 40 s past their crash are kept.
                if (L.crashAge < 40f) continue;
                Vector3 p = L.car.root.position * U;
                // Only bodies hidden from view and without a player claim qualify.
                if (!SwingBystanders.HiddenFromView(p) || L.playerT > 0f) continue;
                float d = (p.x - me.x) * (p.x - me.x) + (p.z - me.z) * (p.z - me.z);
                // fallback is the farthest qualifying body; pick is the farthest among those
                // resting more than 0.6 s.
                if (d > fallbackD) { fallbackD = d; fallback = i; }
                if (L.rest > 0.6f && d > pickD) { pickD = d; pick = i; }
            }
            if (pick < 0) pick = fallback;
            // Returning false lets GoLoose's trim loop stop while still over the cap.
            if (pick < 0) return false;
            RestoreToTraffic(pick);
            return true;
        }

        /// <summary>
        /// Removes the entry at i first, so callers looping backwards keep their lower indices
        /// valid.
        /// </summary>
        void RestoreToTraffic(int i)
        {
            var L = _loose[i];
            _loose.RemoveAt(i);
            if (L.car == null) return;
            L.lv = Vector3.zero;
            L.spin = 0f;
            L.rest = 0f;
            L.hp = WreckHp;
            L.wrecked = false;
            L.crashAge = 0f;
            L.playerT = 0f;
            L.hisT = 0f;
            L.shock = L.peak = 0f;
            L.lvWas = Vector3.zero;
            L.yaw = 0f;
            L.coasting = false;
            // With a traffic system the car goes back into traffic; without one its object is
            // destroyed.
            var traffic = SwingTraffic.Instance;
            if (traffic != null)
            {
                traffic.RestoreToTraffic(L.car);
                return;
            }
            if (L.car.root) Destroy(L.car.root.gameObject);
        }

        /// <summary>
        /// Walks backwards because RestoreToTraffic removes entries.
        /// </summary>
        void SweepSunk()
        {
            for (int i = _loose.Count - 1; i >= 0; i--)
            {
                var L = _loose[i];
                // Only sunk, undriven plain cars; cruisers and trucks stay.
                if (!L.sunk || L.driven || L.car == null || L.car.cruiser != null || L.car.truck != null) continue;
                if (_webs == null)
                {
                    var motor = Motor;
                    if (motor) _webs = motor.GetComponent<SwingWebSystem>();
                }
                if (_webs != null && _webs.HoldsCar(L.car)) continue;
                // Damage records and bullet marks are cleared before the car is reused.
                SwingCarDamage.Forget(L.car);
                if (L.car.root) SwingBulletMark.ClearFor(L.car.root);
                RestoreToTraffic(i);
            }
        }

        /// <summary>When traffic runs short, the farthest hidden, settled body goes back.</summary>
        void TopUpTraffic()
        {
            var traffic = SwingTraffic.Instance;
            // Runs only while live traffic is below target, and restores at most one body per
            // frame.
            if (traffic == null || traffic.LiveCount >= traffic.Target) return;
            var motor = Motor;
            Vector3 me = motor ? motor.transform.position * U : Vector3.zero;
            if (_webs == null && motor) _webs = motor.GetComponent<SwingWebSystem>();
            int best = -1;
            float bestD = -1f;
            for (int i = 0; i < _loose.Count; i++)
            {
                var L = _loose[i];
                if (L.car == null || L.car.root == null || L.driven) continue;
                if (L.car.truck != null || L.car.cruiser != null) continue;
                // Needs more than 0.6 s of rest and at least 40 s since the crash. Unlike
                // RetireFurthest there is no fallback and no player-claim check.
                if (L.rest <= 0.6f || L.crashAge < 40f) continue;
                if (_webs != null && _webs.HoldsCar(L.car)) continue;
                Vector3 p = L.car.root.position * U;
                if (!SwingBystanders.HiddenFromView(p)) continue;
                float d = (p.x - me.x) * (p.x - me.x) + (p.z - me.z) * (p.z - me.z);
                if (d > bestD) { bestD = d; best = i; }
            }
            if (best >= 0) RestoreToTraffic(best);
        }

        /// <summary>Player-touched bodies left far behind and out of view go back
        /// to traffic; checked twice a second.</summary>
        void RetireHisFar()
        {
            // Runs at most once every 0.5 s and not at all with an empty list.
            if (Time.time < _farAt || _loose.Count == 0) return;
            _farAt = Time.time + 0.5f;
            var motor = Motor;
            if (!motor) return;
            Vector3 me = motor.transform.position * U;
            if (_webs == null) _webs = motor.GetComponent<SwingWebSystem>();
            // Threshold in game units to match p and me.
            float far = FarM * U;
            var his = SwingStoryGuide.HisCar;
            for (int i = _loose.Count - 1; i >= 0; i--)
            {
                var L = _loose[i];
                var car = L.car;
                // Only bodies the player touched or still owns are considered here.
                if (L.playerT <= 0f && L.hisT <= 0f) continue;
                if (car == null || car.root == null || L.driven || L.sunk || L.sinkT > 0f) continue;
                if (car.truck != null || car.cruiser != null || car == his || SwingRazor.Is(car)) continue;
                // The body must be asleep or have rested more than 0.6 s.
                if (!L.asleep && L.rest <= 0.6f) continue;
                if (_webs != null && _webs.HoldsCar(car)) continue;
                Vector3 p = car.root.position * U;
                float dx = p.x - me.x, dz = p.z - me.z;
                // It must be at least FarM away and hidden from view.
                if (dx * dx + dz * dz < far * far || !SwingBystanders.HiddenFromView(p)) continue;
                SwingBulletMark.ClearFor(car.root);
                RestoreToTraffic(i);
            }
        }

        /// <summary>Hands every loose body that is not driven, a truck or a cruiser
        /// back to traffic (the story car is despawned). Returns how many went.</summary>
        public static int RetireAll()
        {
            var I = Instance; if (I == null) return 0;
            var traffic = SwingTraffic.Instance;
            var his = SwingStoryGuide.HisCar;
            int count = 0;
            for (int i = I._loose.Count - 1; i >= 0; i--)
            {
                if (i >= I._loose.Count) continue;
                var L = I._loose[i];
                var car = L.car;
                // Entries without a car are dropped and not counted.
                if (car == null) { I._loose.RemoveAt(i); continue; }
                // Driven bodies, trucks and cruisers stay loose.
                if (L.driven || car.truck != null || car.cruiser != null) continue;
                if (car.root) SwingBulletMark.ClearFor(car.root);
                count++;
                // The story car is despawned instead of restored, with its loose flag cleared
                // first.
                if (car == his && traffic != null)
                {
                    I._loose.RemoveAt(i);
                    car.loose = false;
                    traffic.DespawnCar(car);
                }
                else I.RestoreToTraffic(i);
            }
            return count;
        }

        // ── pass ────────────────────────────────────────────────────────

        void Update()
        {
            // Traffic is topped up before this frame's stepping.
            TopUpTraffic();
            // dt is capped at 0.033, so a 0.1 s hitch steps only 0.033 and the bodies slow down
            // rather than jump.
            float dt = Mathf.Min(Time.deltaTime, 0.033f);

            // Cruiser bodies whose root is gone or inactive are dropped and unmarked; the loop
            // runs backwards because it removes entries.
            for (int i = _loose.Count - 1; i >= 0; i--)
            {
                var car = _loose[i].car;
                if (car == null || car.cruiser == null) continue;
                if (car.root == null || !car.root.gameObject.activeInHierarchy)
                {
                    car.loose = false;
                    _loose.RemoveAt(i);
                }
            }

            float leak = Mathf.Exp(-dt / CrashPulse);
            // Shoreline version read once per frame; a sleeper that fell asleep under another
            // version wakes.
            int shore = SwingShoreline.Version;
            for (int i = 0; i < _loose.Count; i++)
            {
                var L = _loose[i];
                // Driven bodies only track lvWas, so Jolt has no stale gap when they are released.
                if (L.driven)
                {
                    L.lvWas = L.lv;
                    L.shock = L.peak = 0f;
                    continue;
                }
                if (L.asleep)
                {
                    // A sleeper stays asleep only while the shore is unchanged and lv plus |spin|
                    // is at most 1.2; for example lv 1.0 with spin 0.3 sums 1.3, so the body wakes
                    // and steps this frame.
                    if (L.coast == shore && L.lv.magnitude + Mathf.Abs(L.spin) <= 1.2f)
                    {
                        Doze(L, dt);
                        continue;
                    }
                    Wake(L);
                }
                // Velocity before the step lets Jolt tell outside pushes from the step's own
                // change.
                Vector3 before = L.lv;
                Step(L, dt);
                Jolt(L, before, dt, leak);
            }

            // The sweeps run after stepping and before contacts, so bodies they remove take no
            // part in this frame's contacts.
            SweepSunk();
            RetireHisFar();
            ContactPass();
            SwingVehicleContact.ResolveVanContacts(dt);
            // Looked up each frame until found.
            if (_playerMotor == null) _playerMotor = FindFirstObjectByType<SwingPlayerMotor>();
            if (_playerMotor != null)
                SwingVehicleContact.CollidePlayerCars(_playerMotor.transform, _playerMotor.GetComponent<Rigidbody>(), _playerMotor);
        }

        void Step(Loose L, float dt)
        {
            var car = L.car;
            if (car == null || !car.root) return;

            // The root carries the roll pivot offset, so the physical position is the root
            // position minus off.
            Vector3 pos = car.root.position * U - L.off;
            // A NaN or infinite state falls back to the last good position with motion cleared; a
            // good one becomes the new fallback.
            if (!Finite(pos) || !Finite(L.lv) || float.IsNaN(L.spin))
            {
                pos = L.safePos;
                L.lv = Vector3.zero;
                L.spin = 0f;
                L.rest = 0f;
            }
            else L.safePos = pos;

            L.crashAge += dt;
            if (L.wrecked) SwingCarParts.BeamsOut(car);

            // In water, or off land and off the dam bridge, the body is wrecked, its sleep
            // counters reset and SeaStep moves it. Yaw keeps turning with the soaking spin;
            // ground, tyres, contacts, tumble and strikes are skipped.
            if (L.sinkT > 0f || (!SwingOcean.IsLand(pos.x, pos.z) && !SwingDam.OnBridge(pos.x, pos.z)))
            {
                L.wrecked = true;
                L.rest = 0f;
                L.still = 0f;
                if (SeaStep(ref pos, ref L.lv, ref L.spin, ref L.sinkT, car.kind.top + 4f, dt)) L.sunk = true;
                L.yaw += L.spin * dt;
                Write(L, pos);
                return;
            }

            // Ground height is sampled before integration, at the current position.
            float ground = SwingCityBoxes.StreetSurfaceHeightAt(pos.x, pos.z);
            L.lv.y -= SwingTraffic.CarGravity * dt;
            L.lv.y = Mathf.Clamp(L.lv.y, -TerminalV, TerminalV);
            Vector3 from = pos;
            pos += L.lv * dt;

            // Landing snaps to the ground, and downward speed bounces at 18%, or 7% once wrecked;
            // for example -50 becomes 9 or 3.5.
            if (pos.y <= ground)
            {
                pos.y = ground;
                if (L.lv.y < 0f) L.lv.y = -L.lv.y * (L.wrecked ? 0.07f : 0.18f);
                // a driver still aboard stands on the brakes once the crash is past
                bool braking = !L.wrecked && !L.driven && L.crashAge > 0.6f && SwingTrafficOccupants.HasDriver(car);
                // A parked, undriven car has its rear wheels locked.
                Tyres(ref L.lv, ref L.spin, L.yaw, car.kind.l, car.kind.w, L.wrecked,
                      car.parked && !L.driven, braking, dt);
                if (L.coasting && !L.wrecked)
                {
                    // Coast drag at exp(-0.5 dt) is about 0.9836 at dt 0.033, roughly 1.6% per
                    // step, on the ground and only while not wrecked.
                    float coast = Mathf.Exp(-dt * DriverlessCoast);
                    L.lv.x *= coast;
                    L.lv.z *= coast;
                }
                // On the ground spin keeps 80% per second on top of tyre scrub.
                L.spin *= Mathf.Pow(0.8f, dt);
            }

            var boxes = SwingCityBoxes.Boxes;
            float hw = car.kind.w * 0.5f, hl = car.kind.l * 0.5f;
            // Any lamp contact resets rest.
            if (SwingLampImpacts.ResolveBody(from, ref pos, ref L.lv, Mathf.Sin(L.yaw), Mathf.Cos(L.yaw), hw, hl, car.kind.h))
                L.rest = 0f;
            for (int i = 0; i < boxes.Count; i++)
            {
                var box = boxes[i];
                // A box whose top is more than 2 below the body is passed over.
                if (pos.y - 2f >= box.top) continue;
                // Only the first touching box is resolved each step, with no skin.
                if (!BuildingContact(box, ref pos, L.yaw, hw, hl, car.kind.m, 0f, ref L.lv, ref L.spin, out float slam)) continue;
                // A slam above 70 costs 2 hp; a fresh body with 6 hp is wrecked by the third.
                if (slam > 70f)
                {
                    L.hp -= 2f;
                    if (L.hp <= 0f) L.wrecked = true;
                }
                L.rest = 0f;
                break;
            }

            L.yaw += L.spin * dt;
            // The player claim counts down only while the body steps on land; dozing, driven and
            // sinking bodies keep it.
            if (L.playerT > 0f) L.playerT -= dt;
            // Tumble continues while more than 1.5 above the ground; lower than that the body
            // settles.
            Turn(L, pos.y > ground + 1.5f, dt);
            HitBodies(L, pos);

            // rest counts continuous time with lv magnitude plus |spin| under 1.2.
            float motion = L.lv.magnitude + Mathf.Abs(L.spin);
            L.rest = motion < 1.2f ? L.rest + dt : 0f;
            // Sleep also needs planar speed under StillSpeed, spin under StillSpin and a Settled
            // pose. still accumulates only while all hold; at SleepAfter the body sleeps and
            // remembers the shoreline version.
            bool quiet = motion < 1.2f
                         && L.lv.x * L.lv.x + L.lv.z * L.lv.z < StillSpeed * StillSpeed
                         && Mathf.Abs(L.spin) < StillSpin;
            L.still = quiet && Settled(L) ? L.still + dt : 0f;
            if (L.still >= SleepAfter)
            {
                L.asleep = true;
                L.coast = SwingShoreline.Version;
            }
            Write(L, pos);
        }

        /// <summary>Tracks the velocity jolts a body takes (from others and from its
        /// own step); when a burst is over and was hard enough, shakes whoever
        /// sits inside.</summary>
        void Jolt(Loose L, Vector3 before, float dt, float leak)
        {
            // pushed is what changed lv between the end of the last pass and this step, which is
            // other systems and contacts; own is what this step changed.
            Vector3 pushed = before - L.lvWas;
            Vector3 own = L.lv - before;
            L.lvWas = L.lv;
            if (L.hisT > 0f) L.hisT -= dt;
            // Sinking or carless bodies carry no shock.
            if (L.sinkT > 0f || L.car == null)
            {
                L.shock = L.peak = 0f;
                return;
            }
            float a = pushed.magnitude, b = own.magnitude;
            // NaN or jumps above 4000, such as a reset, clear the burst instead of jolting.
            if (float.IsNaN(a) || float.IsNaN(b) || a > 4000f || b > 4000f)
            {
                L.shock = L.peak = 0f;
                return;
            }
            // Leaky accumulator: each frame keeps leak of the old shock and adds both changes.
            L.shock = L.shock * leak + a + b;
            // While shock rises the peak is raised and the direction stored opposite the larger
            // change, so occupants are thrown against it.
            if (L.shock > L.peak)
            {
                L.peak = L.shock;
                Vector3 way = a >= b ? pushed : own;
                L.peakWay = way.sqrMagnitude > 1e-6f ? -way.normalized : Vector3.zero;
                return;
            }
            // The burst counts as over once shock falls below 60% of its peak.
            if (L.peak <= 0f || L.shock >= L.peak * 0.6f) return;

            // Peak converted to transform units; e.g. a peak of 100 gives 14.8 and jolts, while 40
            // gives 5.9 and is ignored.
            float hit = L.peak / U;
            L.peak = 0f;
            L.shock = 0f;
            if (hit < 7f) return;
            // Only cars with a driver or passenger, or cruisers, are jolted.
            if (!SwingTrafficOccupants.HasDriver(L.car) && !SwingTrafficOccupants.HasPassenger(L.car) && L.car.cruiser == null) return;
            // Without a stored direction the car's forward is used, then world forward.
            Vector3 dir = L.peakWay.sqrMagnitude > 0.5f ? L.peakWay : L.car.root ? L.car.root.forward : Vector3.forward;
            // The last argument marks the jolt as the player's doing when hisT runs or a player
            // car is touching.
            SwingTrafficOccupants.Jolt(L.car, hit, dir, L.hisT > 0f || HisNear(L));
        }

        /// <summary>True when a driven or player-touched body, or the car the
        /// player drives, is touching this one.</summary>
        bool HisNear(Loose L)
        {
            // Works in transform space: the radius is half the larger car dimension divided by U,
            // plus 0.8.
            if (L.car == null || !L.car.root) return false;
            Vector3 p = L.car.root.position;
            float r = Mathf.Max(L.car.kind.l, L.car.kind.w) / U * 0.5f + 0.8f;
            for (int i = 0; i < _loose.Count; i++)
            {
                var o = _loose[i];
                if (o == L || o.car == null || !o.car.root) continue;
                // Only driven or player-touched bodies count.
                if (!o.driven && o.hisT <= 0f) continue;
                float reach = r + Mathf.Max(o.car.kind.l, o.car.kind.w) / U * 0.5f;
                if ((o.car.root.position - p).sqrMagnitude < reach * reach) return true;
            }
            var drv = SwingDriver.Instance;
            // The car driven through SwingDriver counts as well when active.
            if (SwingDriver.Active && drv != null && drv.Car != null && drv.Car.root)
            {
                float reach = r + Mathf.Max(drv.Car.kind.l, drv.Car.kind.w) / U * 0.5f;
                if ((drv.Car.root.position - p).sqrMagnitude < reach * reach) return true;
            }
            return false;
        }

        /// <summary>
        /// Random offset within ±0.06 added to hit directions.
        /// </summary>
        static float Jitter() => (Random.value - 0.5f) * 0.12f;

        /// <summary>Bookkeeping after the body ran someone down.</summary>
        static void TookHit(Loose L, float speed, float keep)
        {
            // Any run-down sets a player claim of at least 30 s. Above speed 70 the body is also
            // wrecked with hp capped at 2. keep scales planar speed.
            L.playerT = Mathf.Max(L.playerT, 30f);
            L.rest = 0f;
            if (speed > 70f)
            {
                L.hp = Mathf.Min(L.hp, 2f);
                L.wrecked = true;
            }
            L.lv.x *= keep;
            L.lv.z *= keep;
        }

        /// <summary>A body moving faster than 18 strikes pedestrians, seated
        /// bystanders, actors, the rival and standing opponents in its footprint.</summary>
        void HitBodies(Loose L, Vector3 pos)
        {
            // Only planar speed above 18 strikes anyone.
            float speed = Mathf.Sqrt(L.lv.x * L.lv.x + L.lv.z * L.lv.z);
            if (speed <= 18f) return;
            float dx = L.lv.x / speed, dz = L.lv.z / speed;
            // Fallback sizes are used when the kind's width or length is zero.
            float hw = (L.car.kind.w > 0f ? L.car.kind.w : 17.92f) * 0.5f;
            float hl = (L.car.kind.l > 0f ? L.car.kind.l : 43.68f) * 0.5f;
            // ex and ez are half-extents of the axis-aligned box around the turned footprint; yaw
            // 90° with hl 20 and hw 10 gives ex 20 and ez 10.
            float cosA = Mathf.Abs(Mathf.Cos(L.yaw)), sinA = Mathf.Abs(Mathf.Sin(L.yaw));
            float ex = sinA * hl + cosA * hw;
            float ez = cosA * hl + sinA * hw;
            // Vertical band from 6 below to 11 above the body; a target hits when its span of 16
            // upward from its y overlaps that band.
            float low = pos.y - 6f, high = pos.y + 11f;

            if (_civs == null) _civs = SwingBystanders.Instance;
            if (_director == null) _director = FindFirstObjectByType<SwingOpponentDirector>();

            if (_civs != null)
            {
                var civs = _civs.Civs;
                for (int i = 0; i < civs.Count; i++)
                {
                    var c = civs[i];
                    // Only standing, active pedestrians within the footprint plus 3 are struck.
                    if (c.root == null || !c.root.gameObject.activeSelf || c.state != "stand") continue;
                    if (Mathf.Abs(c.pos.x - pos.x) > ex + 3f || Mathf.Abs(c.pos.z - pos.z) > ez + 3f) continue;
                    if (c.pos.y + 16f < low || c.pos.y > high) continue;
                    // Player credit goes only for someone alive before this hit.
                    bool wasAlive = !c.isDead;
                    // Thrown at 1.18 times the body speed with lift 28 + 0.18 speed; at speed 100
                    // that is 118 and 46. Lethality is judged on speed in transform units.
                    SwingBystanders.Hit(c, dx + Jitter(), dz + Jitter(), speed * 1.18f, 28f + speed * 0.18f,
                                        SwingCarGore.Lethal(speed / U), false, -1, false);
                    if (wasAlive && L.hisT > 0f && speed / U > 4f)
                        SwingBystanders.ByHim(c, c.isDead, c.isDead ? 1f : 0.3f, c.isDead ? "run down" : "innocent hurt", c.pos / U);
                    SwingCarGore.StruckCiv(L.car.root, new Vector3(L.lv.x, 0f, L.lv.z) / U, c);
                    // Every strike slows the body; three in one frame leave 0.94³ ≈ 0.83 of the
                    // speed.
                    TookHit(L, speed, 0.94f);
                }
            }

            // Seated bystanders are found by radius, the larger half-extent plus 3, with the same
            // throw.
            SwingBystanders.HitSeated(pos, Mathf.Max(ex, ez) + 3f, dx, dz, speed * 1.18f, 28f + speed * 0.18f,
                                      SwingCarGore.Lethal(speed / U), SwingBystanders.Harm.Car,
                                      L.hisT > 0f && speed / U > 4f, 0.3f, "innocent hurt", false, L.car.root);

            var actors = SwingActor.All;
            // Backwards over the actor list.
            for (int i = actors.Count - 1; i >= 0; i--)
            {
                var t = actors[i];
                if (t == null || t.Down || !t.Takes) continue;
                Vector3 feet = t.Feet * U;
                if (Mathf.Abs(feet.x - pos.x) > ex + 3f || Mathf.Abs(feet.z - pos.z) > ez + 3f) continue;
                if (feet.y + 16f < low || feet.y > high) continue;
                bool kill = SwingCarGore.Lethal(speed / U);
                // A refused strike costs the body nothing.
                if (!t.Struck(dx + Jitter(), dz + Jitter(), speed * 1.18f, 28f + speed * 0.18f, kill, t.Chest,
                              kill ? "killed by a thrown car" : "hit by a thrown car", 0f, default(Vector3))) continue;
                t.CarStruck(L.car.root, new Vector3(L.lv.x, 0f, L.lv.z) / U);
                TookHit(L, speed, 0.94f);
            }

            var rival = SwingRival.Live;
            // The rival can be struck again only after its 0.62 s cooldown.
            if (rival != null && rival.driverHitUntil <= Time.time
                && Mathf.Abs(rival.pos.x - pos.x) <= ex + 3f && Mathf.Abs(rival.pos.z - pos.z) <= ez + 3f
                && rival.pos.y + 16f >= low && rival.pos.y <= high
                && !rival.Down && rival.Takes)
            {
                rival.driverHitUntil = Time.time + 0.62f;
                bool kill = SwingCarGore.Lethal(speed / U);
                if (rival.Struck(dx + Jitter(), dz + Jitter(), speed * 1.18f, 28f + speed * 0.18f, kill, rival.ChestPos / U, 0f))
                {
                    rival.CarStruck(L.car.root, new Vector3(L.lv.x, 0f, L.lv.z) / U);
                    TookHit(L, speed, 0.94f);
                }
            }

            if (_director == null) return;
            var opponents = _director.Opponents;
            if (opponents == null) return;
            // The player claim decides the flag passed to the opponent damage call.
            bool mine = L.playerT > 0f;
            for (int i = 0; i < opponents.Count; i++)
            {
                var o = opponents[i];
                if (o == null || SwingOpponentDirector.Off(o) || o.vanPassenger) continue;
                // Only standing or recovering opponents not riding in a van are struck.
                if (o.state != "stand" && o.state != "recover") continue;
                // The opponent's N[1] position is tested against the band and the footprint plus
                // 2.
                Vector3 p = o.N[1].pos;
                if (p.y < low || p.y > high) continue;
                if (Mathf.Abs(p.x - pos.x) > ex + 2f || Mathf.Abs(p.z - pos.z) > ez + 2f) continue;
                o.cd = 0f;
                // kill stays null unless the speed is lethal.
                float? kill = SwingCarGore.Lethal(speed / U) ? 9999f : (float?)null;
                SwingOpponentDamage.Hit(o, dx, dz, speed * 1.25f, 40f, null, kill, !mine, -1, false);
                SwingCarGore.StruckOpp(L.car.root, new Vector3(L.lv.x, 0f, L.lv.z) / U, o, _director);
                TookHit(L, speed, 0.9f);
            }
        }

        /// <summary>Airborne the body tumbles; on the ground it settles upright or
        /// on its roof and counts as wrecked.</summary>
        static void Turn(Loose L, bool air, float dt)
        {
            // A level body with no rates needs no work.
            if (L.rollRate == 0f && L.pitchRate == 0f && L.roll == 0f && L.pitch == 0f) return;
            if (air)
            {
                L.roll += L.rollRate * dt;
                L.pitch += L.pitchRate * dt;
                return;
            }
            // On the ground rates stop, angles wrap to [-π, π), roll eases to upright 0 or roof
            // ±π, whichever is nearer, and pitch eases to 0. Roll 2.0 settles toward π with k =
            // 0.231 at dt 0.033.
            L.rollRate = 0f;
            L.pitchRate = 0f;
            L.roll = Mathf.Repeat(L.roll + Mathf.PI, 2f * Mathf.PI) - Mathf.PI;
            L.pitch = Mathf.Repeat(L.pitch + Mathf.PI, 2f * Mathf.PI) - Mathf.PI;
            float rest = Mathf.Abs(L.roll) > Mathf.PI / 2f ? Mathf.Sign(L.roll) * Mathf.PI : 0f;
            float k = Mathf.Min(1f, dt * 7f);
            L.roll += (rest - L.roll) * k;
            L.pitch += (0f - L.pitch) * k;
            // Snapping lets Settled's exact comparisons succeed.
            if (Mathf.Abs(L.pitch) < 0.001f) L.pitch = 0f;
            if (Mathf.Abs(L.roll - rest) < 0.001f) L.roll = rest;
            // Any tilted landing marks the body wrecked.
            L.wrecked = true;
        }

        void Write(Loose L, Vector3 pos)
        {
            // A tilted pose turns about a point half the car's height above pos, and the root is
            // shifted so the model stays on that point. off records the shift so Step can recover
            // the physical position.
            if (L.roll != 0f || L.pitch != 0f)
            {
                float half = L.car.kind.h / U * 0.5f;
                Quaternion q = Quaternion.Euler(0f, L.yaw * Mathf.Rad2Deg, 0f)
                             * Quaternion.Euler(L.pitch * Mathf.Rad2Deg, 0f, L.roll * Mathf.Rad2Deg);
                Vector3 at = pos / U + Vector3.up * half - q * (Vector3.up * half);
                L.car.root.SetPositionAndRotation(at, q);
                L.off = at * U - pos;
                SwingCarShadow.Hug(L.car, pos);
                return;
            }
            // Untilted: the root sits at pos with no offset.
            L.off = Vector3.zero;
            L.car.root.position = pos / U;
            // A wrecked body leans 0.16 rad in roll and half of that in pitch. Sinking adds a
            // pitch dip of 16° per second of water time, capped at 24°, e.g. 16° after 1 s.
            float lean = L.wrecked ? 0.16f : 0f;
            float dip = Mathf.Min(L.sinkT * 16f, 24f);
            L.car.root.rotation = Quaternion.Euler(lean * Mathf.Rad2Deg * 0.5f + dip, L.yaw * Mathf.Rad2Deg, lean * Mathf.Rad2Deg);
            SwingCarShadow.Hug(L.car, pos);
        }

        static bool Finite(Vector3 v) =>
            !float.IsNaN(v.x) && !float.IsInfinity(v.x) &&
            !float.IsNaN(v.y) && !float.IsInfinity(v.y) &&
            !float.IsNaN(v.z) && !float.IsInfinity(v.z);

        /// <summary>
        /// Public and mutable. It also sizes the list's initial capacity at construction, and only
        /// GoLoose trims to it.
        /// </summary>
        public static int LooseMax = 14;

        /// <summary>
        /// Per-body state owned by this component, one entry per car in _loose.
        /// </summary>
        class Loose
        {
            public SwingTraffic.Car car;
            public Vector3 lv;
            public float spin;
            public float yaw;                 // radians, game
            /// <summary>
            /// Seconds of continuous low motion, lv magnitude plus |spin| under 1.2.
            /// </summary>
            public float rest;
            /// <summary>
            /// Seconds since the body went loose or was released driverless; gates braking and
            /// retiring.
            /// </summary>
            public float crashAge;
            /// <summary>
            /// Damage left; at zero or below the body is wrecked.
            /// </summary>
            public float hp;
            public bool wrecked;
            public Vector3 safePos;           // last kept position, fallback when the state goes bad
            /// <summary>&gt;0 while the player is answerable for what this body hits.</summary>
            public float playerT;
            /// <summary>Driven by the player.</summary>
            public bool driven;
            public bool coasting;             // released driverless: glides on with coast drag
            public float sinkT;               // seconds under water; 0 while above
            public bool sunk;                 // reached the seabed — set once, safe to retire
            public float roll, pitch;         // cosmetic tilt, radians
            public float rollRate, pitchRate; // tumble while airborne, then settle
            public Vector3 off;               // model offset carried by this body's roll
            /// <summary>
            /// Velocity at the end of the previous pass, used by Jolt to measure outside pushes.
            /// </summary>
            public Vector3 lvWas;
            /// <summary>
            /// Leaky sum of recent velocity changes.
            /// </summary>
            public float shock;
            /// <summary>
            /// Highest shock in the current burst.
            /// </summary>
            public float peak;
            /// <summary>
            /// Direction occupants are thrown, opposite the dominant change.
            /// </summary>
            public Vector3 peakWay;
            /// <summary>
            /// Seconds the player counts as responsible for injuries and nearby jolts.
            /// </summary>
            public float hisT;
            /// <summary>
            /// Sleeping bodies are skipped by Step until woken.
            /// </summary>
            public bool asleep;
            public float still;               // continuous seconds at rest: one quiet frame is nothing
            public int coast;                 // the shoreline version this body fell asleep at
        }

        /// <summary>
        /// Initial capacity taken from LooseMax when the component is created.
        /// </summary>
        readonly List<Loose> _loose = new List<Loose>(LooseMax);

        /// <summary>Non-loose traffic cars and cruiser shells, refilled every contact pass.</summary>
        readonly List<Other> _others = new List<Other>(192);
        /// <summary>
        /// Snapshot of a non-loose car: centre x, z and bounding reach.
        /// </summary>
        struct Other { public SwingTraffic.Car car; public float x, z, reach; }
        /// <summary>
        /// Scratch per-body flags and centres for ContactPass, grown as needed.
        /// </summary>
        bool[] _sea = new bool[32];
        Vector3[] _mid = new Vector3[32];

        /// <summary>Shortens a lane car's free gap ahead when a loose body sits in
        /// or across its lane; a driven body is measured by its turned footprint.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car c, float gap)
        {
            // Each loose body near the lane can shorten the gap; the result can become negative.
            var I = Instance; if (I == null) return gap;
            for (int i = 0; i < I._loose.Count; i++)
            {
                var L = I._loose[i];
                if (L.car == null || !L.car.root) continue;
                Vector3 p = L.car.root.position * U;
                // across is the position across the lane axis, along the position along it;
                // c.lane, c.pos and dir are compared with these.
                float across = c.alongZ ? p.x : p.z;
                float along = c.alongZ ? p.z : p.x;
                if (L.driven)
                {
                    float hw = L.car.kind.w > 0f ? L.car.kind.w * 0.5f : 8.96f;
                    float hl = L.car.kind.l > 0f ? L.car.kind.l * 0.5f : 21.84f;
                    float t = L.car.root.eulerAngles.y * Mathf.Deg2Rad;
                    float s = Mathf.Abs(Mathf.Sin(t)), co = Mathf.Abs(Mathf.Cos(t));
                    float side = c.alongZ ? hw * co + hl * s : hw * s + hl * co;
                    float reach = c.alongZ ? hl * co + hw * s : hl * s + hw * co;
                    // A driven body counts when its turned half-width plus 10.96 reaches across to
                    // the lane.
                    if (Mathf.Abs(across - c.lane) > side + 8.96f + 2f) continue;
                    float g = (along - c.pos) * c.dir - reach - 21.84f - 4f;
                    // Bodies farther behind than 43.68 plus their reach are ignored.
                    if (g > -43.68f - reach && g < gap) gap = g;
                }
                else
                {
                    // An undriven body counts within 10 of the lane line. Example: 100 ahead gives
                    // g = 100 - 43.68 = 56.32, which replaces a gap of 80.
                    if (Mathf.Abs(across - c.lane) > 10f) continue;
                    float g = (along - c.pos) * c.dir - 43.68f;
                    if (g > -43.68f && g < gap) gap = g;
                }
            }
            return gap;
        }

        /// <summary>True when a loose body's padded square footprint covers (x, z).</summary>
        public static bool LooseCarAt(float x, float z, float pad)
        {
            // Uses a square with the larger padded half-extent and ignores yaw, so a turned body
            // still fits inside it.
            var I = Instance; if (I == null) return false;
            for (int i = 0; i < I._loose.Count; i++)
            {
                var L = I._loose[i];
                if (L.car == null || !L.car.root) continue;
                Vector3 p = L.car.root.position * U;
                float hw = L.car.kind.w * 0.5f + pad, hl = L.car.kind.l * 0.5f + pad;
                if (Mathf.Abs(x - p.x) <= Mathf.Max(hw, hl) && Mathf.Abs(z - p.z) <= Mathf.Max(hw, hl)) return true;
            }
            return false;
        }
    }
}
