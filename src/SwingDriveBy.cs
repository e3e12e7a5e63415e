namespace Swing.UnityPort
{
    /// <summary>Shooting from a car he drives.</summary>
    public static class SwingDriveBy
    {
        /// <summary>True while the gun is up out of the window.</summary>
        public static bool Up { get; private set; }
        /// <summary>True while he sits in the cab (the world is heard through it).</summary>
        public static bool InCab => SwingDriver.Active && SwingDriverCamera.Mode == 0;
        /// <summary>How far the seat view may turn from the car's heading, in degrees.</summary>
        public static float SeatTurn = 100f;
    }
}
