namespace Swing.UnityPort
{
    /// <summary>
    /// The street furniture as the traffic sees it.
    /// </summary>
    public static class SwingStreetProps
    {
        /// <summary>The gap ahead of car in its lane, narrowed to the nearest prop in the way.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car car, float gap) => throw new System.NotImplementedException("gap");
    }
}
