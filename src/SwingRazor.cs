using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The Razor: the fast car kept in the warehouse, guarded, and where he left it once he has had it.
    /// </summary>
    public static class SwingRazor
    {
        const float U = 6.76f;
        /// <summary>The traffic kind the Razor is drawn as: the one "super" car, never rolled for the street.</summary>
        const string KindName = "super";

        /// <summary>True while it stands at home in the warehouse.</summary>
        public static bool AtHome { get; private set; } = true;

        /// <summary>True when car is the Razor.</summary>
        public static bool Is(SwingTraffic.Car car) => car != null && car.kind.k == KindName;

        /// <summary>Puts car (the Razor) back at its home spot.</summary>
        public static void PutHome(SwingTraffic.Car car)
        {
            if (!Is(car) || car.root == null) return;
            // Home is the middle of the warehouse yard, standing, out of the flowing traffic.
            Vector3 home = SwingWarehouseDistrict.Location;
            home.y = SwingCityBoxes.StreetSurfaceHeightAt(home.x, home.z);
            car.loose = false;
            car.parked = true;
            car.speed = car.vel = car.cruise = 0f;
            car.turn = null;
            car.root.position = home / U;
            car.root.rotation = Quaternion.identity;
            AtHome = true;
        }

        /// <summary>True when the Razor stands somewhere; at is where, in metres.</summary>
        public static bool StandBy(out Vector3 at)
        {
            at = default;
            var traffic = SwingTraffic.Instance;
            if (traffic == null) return false;
            foreach (SwingTraffic.Car c in traffic.Cars)
            {
                if (!Is(c) || c.root == null) continue;
                at = c.root.position;
                Vector3 home = SwingWarehouseDistrict.Location / U;
                // Once it is more than a car length from home it is where he left it.
                AtHome = new Vector2(at.x - home.x, at.z - home.z).magnitude < SwingTraffic.CarL / U;
                return true;
            }
            return false;
        }
    }
}
