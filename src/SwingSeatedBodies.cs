using System;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Real bodies in the cars near him, seated in place of the cars' stand-in figures.
    /// </summary>
    public static class SwingSeatedBodies
    {
        /// <summary>How far from him cars get real bodies, m.</summary>
        public static float Range = 40f;
        /// <summary>The most real bodies at once.</summary>
        public static int Most = 12;

        /// <summary>Seats a real body over the figure fig in shell (the passenger seat when
        /// passenger), with id, dressed in outfit and then by dress, on side.</summary>
        public static void Seat(Transform fig, SwingTraffic.Car shell, bool passenger, int id, SwingBystanders.Outfit outfit,
            Action<SwingProceduralRig> dress, SwingBystanders.Side side)
            => throw new NotImplementedException("gap");

        /// <summary>Takes the real body off the figure fig.</summary>
        public static void Vacate(Transform fig) => throw new NotImplementedException("gap");

        /// <summary>True when car's driver is a real body; eye is his eyes.</summary>
        public static bool EyeOf(SwingTraffic.Car car, out Vector3 eye) => throw new NotImplementedException("gap");
    }
}
