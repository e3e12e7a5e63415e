using System.Collections.Generic;

namespace Swing.UnityPort
{
    /// <summary>
    /// Drives the street props cars hit.
    /// </summary>
    public static class SwingStreetPropsDriver
    {
        static readonly Dictionary<SwingTraffic.Car, SwingStreetProps.Prop> _blocking = new Dictionary<SwingTraffic.Car, SwingStreetProps.Prop>();

        /// <summary>Keeps the prop that holds car up (null: none).</summary>
        public static void Note(SwingTraffic.Car car, SwingStreetProps.Prop prop)
        {
            if (prop == null) _blocking.Remove(car);
            else _blocking[car] = prop;
        }

        /// <summary>Forgets what it kept about car.</summary>
        public static void Forget(SwingTraffic.Car car) => _blocking.Remove(car);
    }
}
