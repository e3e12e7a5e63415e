namespace Swing.UnityPort
{
    /// <summary>Burning cars: how much engine a burning car has left, and who set it alight.</summary>
    public static class SwingCarFire
    {
        /// <summary>What is left of the car's engine while it burns, 1 = whole.</summary>
        public static float EngineLeft(SwingTraffic.Car car) => SwingCarDamage.Engine(car);

        /// <summary>True when he set this car on fire.</summary>
        public static bool HisFire(SwingTraffic.Car car) => SwingCarDamage.His(car);
    }
}
