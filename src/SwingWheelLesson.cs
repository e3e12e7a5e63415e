namespace Swing.UnityPort
{
    /// <summary>
    /// The lesson that teaches the ability wheel.
    /// </summary>
    public static class SwingWheelLesson
    {
        /// <summary>True while it runs.</summary>
        public static bool Running { get; private set; }

        /// <summary>Stops it; nothing happens when it isn't running.</summary>
        public static void Stop()
        {
            if (!Running) return;
            Running = false;
            UnityEngine.Debug.Log("[SWING] wheel lesson · stopped");
        }
    }
}
