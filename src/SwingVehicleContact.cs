using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Contacts between vehicles and with him: loose cars on each other, on the traffic and the vans,
    /// and on his body.
    /// </summary>
    public static class SwingVehicleContact
    {
        /// <summary>Resolves a contact between two loose cars.</summary>
        public static void CarContact(SwingTraffic.Car a, SwingTraffic.Car b) => throw new System.NotImplementedException("gap");

        /// <summary>Applies the shoves loose cars gave the traffic this step.</summary>
        public static void ApplyTrafficShoves() => throw new System.NotImplementedException("gap");

        /// <summary>Resolves loose cars against the vans over dt.</summary>
        public static void ResolveVanContacts(float dt) => throw new System.NotImplementedException("gap");

        /// <summary>Resolves the cars against his body.</summary>
        public static void CollidePlayerCars(Transform him, Rigidbody body, SwingPlayerMotor motor) => throw new System.NotImplementedException("gap");
    }
}
