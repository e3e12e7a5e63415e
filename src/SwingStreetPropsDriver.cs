namespace Swing.UnityPort
{
    /// <summary>
    /// Drives the street props cars hit.
    /// </summary>
    public static class SwingStreetPropsDriver
    {
        /// <summary>Forgets what it kept about car.</summary>
        public static void Forget(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
    }
}
