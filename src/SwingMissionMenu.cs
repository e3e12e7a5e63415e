namespace Swing.UnityPort
{
    /// <summary>
    /// The mission menu: retrying the current checkpoint, and putting the missions away.
    /// </summary>
    public static class SwingMissionMenu
    {
        /// <summary>True when the current checkpoint can be retried. def names the checkpoint;
        /// why says why not, empty when nothing is against it.</summary>
        public static bool Retry(out string def, out string why)
            => throw new System.NotImplementedException("gap");

        /// <summary>Retries the current checkpoint.</summary>
        public static void DoRetry() => throw new System.NotImplementedException("gap");

        /// <summary>Ends whatever mission is running, with nothing left over, before the title screen.</summary>
        public static void StandDown() => throw new System.NotImplementedException("gap");
    }
}
