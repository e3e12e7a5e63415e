namespace Swing.UnityPort
{
    /// <summary>
    /// The mission menu: retrying the current checkpoint, and putting the missions away.
    /// The gun range's lesson and shoot house are the missions with a checkpoint of their own.
    /// </summary>
    public static class SwingMissionMenu
    {
        /// <summary>True when the current checkpoint can be retried. def names the checkpoint;
        /// why says why not, empty when nothing is against it.</summary>
        public static bool Retry(out string def, out string why)
        {
            if (SwingRangeMission.Running) { def = "the range"; why = ""; return true; }
            def = "";
            why = "no checkpoint to go back to";
            return false;
        }

        /// <summary>Retries the current checkpoint.</summary>
        public static void DoRetry()
        {
            if (!Retry(out string def, out _)) return;
            UnityEngine.Debug.Log("[SWING] missions · retry " + def);
            SwingRangeMission.MenuRetry();
        }

        /// <summary>Ends whatever mission is running, with nothing left over, before the title screen.</summary>
        public static void StandDown()
        {
            if (SwingRangeMission.Running) SwingRangeMission.MenuQuit();
        }
    }
}
