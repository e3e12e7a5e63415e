using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The people in the traffic's cars: drivers and passengers, what rounds and crashes do to them,
    /// and the gore they leave.
    /// </summary>
    public static class SwingTrafficOccupants
    {
        /// <summary>True when car has a driver.</summary>
        public static bool HasDriver(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
        /// <summary>True when car has a passenger.</summary>
        public static bool HasPassenger(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
        /// <summary>Forgets what it kept about car.</summary>
        public static void Forget(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
        /// <summary>Cleans the gore off car.</summary>
        public static void ClearGore(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
        /// <summary>A crash shakes the people in car: hit is its size, dir its way; his when he caused it.</summary>
        public static void Jolt(SwingTraffic.Car car, float hit, Vector3 dir, bool his) => throw new System.NotImplementedException("gap");
        /// <summary>A round from a to b at velocity through car, of hole's size: true when it struck
        /// someone inside; killed when it killed, lightOnly when it only grazed.</summary>
        public static bool Shoot(SwingTraffic.Car car, Vector3 a, Vector3 b, Vector3 velocity, float hole, out bool killed, out bool lightOnly)
            => throw new System.NotImplementedException("gap");
        /// <summary>Splashes blood inside car at hit along dir.</summary>
        public static void Spatter(SwingTraffic.Car car, Vector3 hit, Vector3 dir) => throw new System.NotImplementedException("gap");
        /// <summary>True when the line a to b passes the seated figure fig: along is how far, point where.</summary>
        public static bool Along(Transform fig, Vector3 a, Vector3 b, out float along, out Vector3 point)
            => throw new System.NotImplementedException("gap");
        /// <summary>How far the seated figure fig is from a blow; hit is its nearest point.</summary>
        public static float Reach(Transform fig, in SwingBystanders.SeatBlow blow, out Vector3 hit) => throw new System.NotImplementedException("gap");
        /// <summary>Burns a body black.</summary>
        public static void Char(SwingSeatBody body) => throw new System.NotImplementedException("gap");
        /// <summary>Puts outfit on the seated figure fig.</summary>
        public static void DressAvatar(Transform fig, SwingBystanders.Outfit outfit) => throw new System.NotImplementedException("gap");
        /// <summary>Takes the outfit off the seated figure fig.</summary>
        public static void UndressAvatar(Transform fig) => throw new System.NotImplementedException("gap");
        /// <summary>Where body lands when thrown out of car's seat toward side.</summary>
        public static Vector3 OutOfTheSeat(SwingTraffic.Car car, SwingSeatBody body, Vector3 side) => throw new System.NotImplementedException("gap");
    }
}
