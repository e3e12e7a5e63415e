using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The people in the traffic's cars: drivers and passengers, what rounds and crashes do to them,
    /// and the gore they leave.
    /// </summary>
    public static class SwingTrafficOccupants
    {
        const float U = 6.76f;
        /// <summary>How many cars in a hundred carry a passenger.</summary>
        const float PassengerShare = 0.3f;
        /// <summary>A seated person's reach from the line of his body, m: a round nearer than this hits him.</summary>
        const float BodyR = 0.28f;
        /// <summary>Past the body, out to this, a round only grazes him.</summary>
        const float GrazeR = 0.42f;

        /// <summary>Who sits in one car, and who of them is dead.</summary>
        sealed class Seats
        {
            public bool passenger, driverDead, passengerDead;
            /// <summary>When a blow last hurt someone in it.</summary>
            public float hurtAt = -1f;
        }

        static readonly Dictionary<SwingTraffic.Car, Seats> _seats = new Dictionary<SwingTraffic.Car, Seats>();
        static readonly Dictionary<Transform, SwingBystanders.Outfit> _dressed = new Dictionary<Transform, SwingBystanders.Outfit>();
        static Material _char, _civ;

        /// <summary>A car's seats, drawn the first time it is asked about: always a driver, now and then a passenger.</summary>
        static Seats Of(SwingTraffic.Car car)
        {
            if (_seats.TryGetValue(car, out Seats s)) return s;
            s = new Seats { passenger = Random.value < PassengerShare };
            _seats[car] = s;
            return s;
        }

        /// <summary>True when car has a driver.</summary>
        public static bool HasDriver(SwingTraffic.Car car)
        {
            if (car == null || car.root == null) return false;
            // A built body with its seated figure hidden has nobody at the wheel.
            Transform fig = SwingFidelityCar.SeatedDriverTransform(car);
            if (fig != null && car.cruiser != null) return fig.gameObject.activeSelf;
            return !Of(car).driverDead;
        }

        /// <summary>True when car has a passenger.</summary>
        public static bool HasPassenger(SwingTraffic.Car car)
        {
            if (car == null || car.root == null) return false;
            Transform fig = SwingFidelityCar.SeatedPassengerTransform(car);
            if (fig != null && car.cruiser != null) return fig.gameObject.activeSelf;
            Seats s = Of(car);
            return s.passenger && !s.passengerDead;
        }

        /// <summary>Forgets what it kept about car.</summary>
        public static void Forget(SwingTraffic.Car car)
        {
            if (car != null) _seats.Remove(car);
        }

        /// <summary>Cleans the gore off car.</summary>
        public static void ClearGore(SwingTraffic.Car car)
        {
            if (car == null) return;
            SwingCarGore.ClearCar(car.root);
            // The dead go with their gore; the car is crewed afresh when it is next asked about.
            _seats.Remove(car);
        }

        /// <summary>Where a seat is in the car's space, m: the driver's on the left, the passenger's mirrored.</summary>
        static Vector3 SeatPoint(SwingTraffic.Car car, bool passenger)
        {
            Vector3 p = SwingFidelityCar.DriverPointLocal(car.kind, -3.08f, 5.38f, -2.9f);
            if (passenger) p.x = -p.x;
            return car.root.TransformPoint(p);
        }

        /// <summary>A crash shakes the people in car: hit is its size, dir its way; his when he caused it.</summary>
        public static void Jolt(SwingTraffic.Car car, float hit, Vector3 dir, bool his)
        {
            if (car == null || car.root == null || car.cruiser != null) return;
            if (!SwingCarGore.Lethal(hit)) return;
            Seats s = Of(car);
            int killed = 0;
            if (!s.driverDead) { s.driverDead = true; killed++; Spatter(car, SeatPoint(car, false), dir); }
            if (s.passenger && !s.passengerDead) { s.passengerDead = true; killed++; Spatter(car, SeatPoint(car, true), dir); }
            if (killed == 0) return;
            Debug.Log(string.Format("[SWING] traffic · a {0} crash at {1:0.0} m/s kills {2} aboard{3}", car.kind.k, hit, killed, his ? " (his doing)" : ""));
            if (his)
                for (int i = 0; i < killed; i++)
                    SwingBystanders.ByHim(SwingBystanders.Side.Civilian, true, true, 1f, "crash", car.root.position);
        }

        /// <summary>True when car is the one he is driving.</summary>
        static bool His(SwingTraffic.Car car) => SwingDriver.Active && SwingDriver.Instance != null && SwingDriver.Instance.Car == car;

        /// <summary>A blow reaches the people seated in the traffic's cars; returns how many it struck.</summary>
        public static int Struck(in SwingBystanders.SeatBlow b)
        {
            var traffic = SwingTraffic.Instance;
            if (traffic == null || b.only != null) return 0;
            int struck = 0;
            float near = b.reach + 4.5f;
            foreach (SwingTraffic.Car car in traffic.Cars)
            {
                if (car == null || car.root == null || car.cruiser != null || (b.@not != null && car.root == b.@not)) continue;
                if ((car.root.position - b.at).sqrMagnitude > near * near) continue;
                // His own seat is not struck.
                if (His(car)) continue;
                Seats s = Of(car);
                // As a passer-by's, a blow that doesn't kill is felt once in 0.3 s, not every frame it lasts.
                bool felt = Time.time - s.hurtAt < 0.3f;
                for (int seat = 0; seat < 2; seat++)
                {
                    bool alive = seat == 0 ? !s.driverDead : s.passenger && !s.passengerDead;
                    if (!alive) continue;
                    Vector3 at = SeatPoint(car, seat == 1);
                    float depth = b.Near(at, BodyR, true);
                    if (depth < 0f) continue;
                    bool dead = b.LethalAt(depth);
                    if (felt && !dead) continue;
                    struck++;
                    s.hurtAt = Time.time;
                    if (dead)
                    {
                        if (seat == 0) s.driverDead = true; else s.passengerDead = true;
                        Spatter(car, at, b.Way(at));
                    }
                    Debug.Log(string.Format("[SWING] traffic · {0} on the {1} of a {2} — {3}", b.harm, seat == 0 ? "driver" : "passenger", car.kind.k, dead ? "dead" : "hurt"));
                    if (b.his) SwingBystanders.ByHim(SwingBystanders.Side.Civilian, dead, dead, b.cost, b.why, at);
                }
            }
            return struck;
        }

        /// <summary>A round from a to b at velocity through car, of hole's size: true when it struck
        /// someone inside; killed when it killed, lightOnly when it only grazed.</summary>
        public static bool Shoot(SwingTraffic.Car car, Vector3 a, Vector3 b, Vector3 velocity, float hole, out bool killed, out bool lightOnly)
        {
            killed = false;
            lightOnly = false;
            if (car == null || car.root == null) return false;
            // His own seat is not shot: the round is his to take.
            if (His(car)) return false;
            Seats s = Of(car);
            float best = float.MaxValue, bestDist = 0f;
            Vector3 bestPoint = default;
            int seat = -1;
            for (int i = 0; i < 2; i++)
            {
                bool alive = i == 0 ? !s.driverDead : s.passenger && !s.passengerDead;
                if (!alive) continue;
                Vector3 head = SeatPoint(car, i == 1);
                // The seated body runs from the head down to the lap.
                float d = SegmentToSegment(a, b, head, head - car.root.up * 0.6f, out float along, out Vector3 point);
                if (d > GrazeR + hole * 0.5f || along >= best) continue;
                best = along;
                bestDist = d;
                bestPoint = point;
                seat = i;
            }
            if (seat < 0) return false;
            Vector3 dir = velocity.sqrMagnitude > 1e-6f ? velocity.normalized : (b - a).normalized;
            Spatter(car, bestPoint, dir);
            if (bestDist > BodyR + hole * 0.5f)
            {
                lightOnly = true;
                return true;
            }
            killed = true;
            if (seat == 0) s.driverDead = true; else s.passengerDead = true;
            Debug.Log("[SWING] traffic · a round kills the " + (seat == 0 ? "driver" : "passenger") + " of a " + car.kind.k);
            return true;
        }

        /// <summary>Splashes blood inside car at hit along dir.</summary>
        public static void Spatter(SwingTraffic.Car car, Vector3 hit, Vector3 dir)
        {
            if (car == null || car.root == null || SwingCarGore.GoreK <= 0f) return;
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = "CarGore";
            Object.Destroy(go.GetComponent<Collider>());
            go.GetComponent<MeshRenderer>().sharedMaterial = CharMat(false);
            go.transform.SetParent(car.root, true);
            // The splash lands a little past the hit, facing back along the round.
            go.transform.position = hit + (dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.forward) * 0.15f;
            go.transform.rotation = Quaternion.LookRotation(dir.sqrMagnitude > 1e-6f ? -dir : Vector3.back);
            go.transform.localScale = Vector3.one * (0.25f * Mathf.Min(SwingCarGore.GoreK, 2f));
        }

        /// <summary>True when the line a to b passes the seated figure fig: along is how far, point where.</summary>
        public static bool Along(Transform fig, Vector3 a, Vector3 b, out float along, out Vector3 point)
        {
            along = 0f;
            point = default;
            if (fig == null || !fig.gameObject.activeInHierarchy) return false;
            Vector3 lap = fig.position, head = fig.position + fig.up * 0.9f;
            float d = SegmentToSegment(a, b, head, lap, out along, out point);
            return d <= BodyR;
        }

        /// <summary>How far the seated figure fig is from a blow; hit is its nearest point.</summary>
        public static float Reach(Transform fig, in SwingBystanders.SeatBlow blow, out Vector3 hit)
        {
            // The blow is measured at the chest.
            hit = fig != null ? fig.position + fig.up * 0.45f : blow.at;
            if (fig == null) return -1f;
            return blow.Near(hit, BodyR, true);
        }

        /// <summary>Burns a body black.</summary>
        public static void Char(SwingSeatBody body)
        {
            if (body == null || body.Root == null) return;
            foreach (Renderer r in body.Root.GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = CharMat(true);
        }

        /// <summary>Puts outfit on the seated figure fig.</summary>
        public static void DressAvatar(Transform fig, SwingBystanders.Outfit outfit)
        {
            if (fig == null || outfit == null) return;
            _dressed[fig] = outfit;
            foreach (Renderer r in fig.GetComponentsInChildren<Renderer>(true))
            {
                int rgb;
                switch (r.name)
                {
                    case "head": rgb = outfit.head; break;
                    case "chest": rgb = outfit.chest; break;
                    case "arms": rgb = outfit.arms; break;
                    case "hands": rgb = outfit.hands; break;
                    case "pelvis": rgb = outfit.pelvis; break;
                    case "legs": rgb = outfit.legs; break;
                    case "feet": rgb = outfit.feet; break;
                    default: continue;
                }
                r.material.color = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
            }
        }

        /// <summary>Takes the outfit off the seated figure fig.</summary>
        public static void UndressAvatar(Transform fig)
        {
            if (fig == null || !_dressed.Remove(fig)) return;
            foreach (Renderer r in fig.GetComponentsInChildren<Renderer>(true)) r.sharedMaterial = CharMat(false, true);
        }

        /// <summary>Where body lands when thrown out of car's seat toward side.</summary>
        public static Vector3 OutOfTheSeat(SwingTraffic.Car car, SwingSeatBody body, Vector3 side)
        {
            if (car == null || car.root == null) return body != null && body.Root != null ? body.Root.position : Vector3.zero;
            Vector3 way = new Vector3(side.x, 0f, side.z);
            way = way.sqrMagnitude > 1e-6f ? way.normalized : car.root.right;
            // Just clear of the body's flank, on the street.
            Vector3 p = car.root.position + way * (car.kind.w * 0.5f / U + 0.6f);
            p.y = SwingCityBoxes.StreetSurfaceHeightAt(p.x * U, p.z * U) / U;
            return p;
        }

        /// <summary>Charred black, blood red, or (plain) the undressed figure's skin.</summary>
        static Material CharMat(bool charred, bool plain = false)
        {
            if (plain) return _civ ? _civ : (_civ = new Material(Shader.Find("Standard")) { name = "SeatedPlain", color = new Color(0.78f, 0.6f, 0.48f) });
            if (charred) return _char ? _char : (_char = new Material(Shader.Find("Standard")) { name = "Charred", color = new Color(0.06f, 0.05f, 0.05f) });
            return _blood ? _blood : (_blood = new Material(Shader.Find("Standard")) { name = "SeatBlood", color = new Color(0.4f, 0.02f, 0.02f) });
        }

        static Material _blood;

        /// <summary>The closest distance between segments a–b and c–d; along is how far down a–b, point the spot on it.</summary>
        static float SegmentToSegment(Vector3 a, Vector3 b, Vector3 c, Vector3 d, out float along, out Vector3 point)
        {
            Vector3 u = b - a, v = d - c, w = a - c;
            float uu = Vector3.Dot(u, u), uv = Vector3.Dot(u, v), vv = Vector3.Dot(v, v);
            float uw = Vector3.Dot(u, w), vw = Vector3.Dot(v, w);
            float den = uu * vv - uv * uv;
            float s = den > 1e-8f ? Mathf.Clamp01((uv * vw - vv * uw) / den) : 0f;
            float t = vv > 1e-8f ? Mathf.Clamp01((uv * s + vw) / vv) : 0f;
            // With t clamped, s is found again for that t.
            s = uu > 1e-8f ? Mathf.Clamp01((uv * t - uw) / uu) : 0f;
            point = a + u * s;
            along = Mathf.Sqrt(uu) * s;
            return (point - (c + v * t)).magnitude;
        }
    }
}
