namespace Swing.UnityPort
{
    /// <summary>
    /// The city's work trucks in the traffic: delivery trucks, fire engines and ambulances.
    /// </summary>
    public static class SwingWorkTrucks
    {
        /// <summary>How many delivery trucks drive.</summary>
        public static int DeliveryCount = 8;
        /// <summary>How many fire engines drive.</summary>
        public static int EngineCount = 2;
        /// <summary>How many ambulances drive.</summary>
        public static int AmbulanceCount = 1;

        /// <summary>Sets a new work truck up on car.</summary>
        public static void Fresh(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");

        /// <summary>car rolled on for dt.</summary>
        public static void Rolled(SwingTraffic.Car car, float dt) => throw new System.NotImplementedException("gap");

        /// <summary>True when a work truck may stand at p.</summary>
        public static bool SpotOk(UnityEngine.Vector3 p) => throw new System.NotImplementedException("gap");
    }
}
