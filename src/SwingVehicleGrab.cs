using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His line on a vehicle (a car, a helicopter, a lamp post): finding one along the aim, holding
    /// the point, shoving it and hurling it.
    /// </summary>
    public static class SwingVehicleGrab
    {
        /// <summary>A held vehicle.</summary>
        public sealed class Ref
        {
            /// <summary>The car, when it is one.</summary>
            public SwingTraffic.Car car;
            /// <summary>The thing held, as one key whatever its kind.</summary>
            public object Key => throw new System.NotImplementedException("gap");
            /// <summary>Its root in the scene.</summary>
            public Transform Root => throw new System.NotImplementedException("gap");
            /// <summary>True while the thing is still there to hold.</summary>
            public bool Valid => throw new System.NotImplementedException("gap");
            /// <summary>True when the line tows it rather than holds him to it.</summary>
            public bool Tows => throw new System.NotImplementedException("gap");
            /// <summary>True when it is a helicopter.</summary>
            public bool IsHeli => throw new System.NotImplementedException("gap");
            /// <summary>True when it is a lamp post.</summary>
            public bool IsLamp => throw new System.NotImplementedException("gap");
        }

        /// <summary>True when a vehicle lies along ray within range: what and the point; cars
        /// only counts cars.</summary>
        public static bool Pick(Ray ray, float range, out Ref grab, out Vector3 at, bool carsOnly)
            => throw new System.NotImplementedException("gap");

        /// <summary>A point on the vehicle (local) in the world.</summary>
        public static Vector3 ToWorld(Ref grab, Vector3 local) => throw new System.NotImplementedException("gap");

        /// <summary>A world point in the vehicle's own frame.</summary>
        public static Vector3 ToLocal(Ref grab, Vector3 world) => throw new System.NotImplementedException("gap");

        /// <summary>Pulls the vehicle at host toward him at to.</summary>
        public static void Shove(Ref grab, Vector3 host, Vector3 to) => throw new System.NotImplementedException("gap");

        /// <summary>Hurls it from host along dir: true when it went, at speed, with velocity.</summary>
        public static bool Hurl(Ref grab, Vector3 host, Vector3 dir, out float speed, out Vector3 velocity)
            => throw new System.NotImplementedException("gap");

        /// <summary>Hurls it as he jumps, along dx, dz lifted by ly, slung from both hands when sling:
        /// true when it went, with the throw's size and velocity.</summary>
        public static bool HurlOnJump(Ref grab, float dx, float dz, float ly, bool sling, out float size, out Vector3 velocity)
            => throw new System.NotImplementedException("gap");
    }
}
