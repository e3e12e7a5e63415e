namespace Swing.UnityPort
{
    /// <summary>A car's loose parts: its lamps and beams, which go out when it is wrecked.</summary>
    public static class SwingCarParts
    {
        /// <summary>Puts out the wrecked car's headlight beams.</summary>
        public static void BeamsOut(SwingTraffic.Car car) => throw new System.NotImplementedException("gap");
    }
}
