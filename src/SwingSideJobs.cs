namespace Swing.UnityPort
{
    /// <summary>
    /// Side jobs in the city: small errands between the story's chapters.
    /// </summary>
    public static class SwingSideJobs
    {
        /// <summary>True while a side job runs.</summary>
        public static bool Running { get; private set; }
        /// <summary>True while a side job holds the vertical (it owns his height).</summary>
        public static bool OwnsY => Running;
        /// <summary>How upright the people in side jobs stand (a rig's posture lift).</summary>
        public static float Upright = 1f;
    }
}
