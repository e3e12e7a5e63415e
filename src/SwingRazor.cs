using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The Razor: the fast car kept in the warehouse, guarded, and where he left it once he has had it.
    /// </summary>
    public static class SwingRazor
    {
        /// <summary>True while it stands at home in the warehouse.</summary>
        public static bool AtHome { get; private set; } = true;

        /// <summary>True when car is the Razor.</summary>
        public static bool Is(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>Puts car (the Razor) back at its home spot.</summary>
        public static void PutHome(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>True when the Razor stands somewhere; at is where, in metres.</summary>
        public static bool StandBy(out Vector3 at) => throw new System.NotImplementedException("gap");
    }
}
