using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Emergency responders: dispatches fire and/or police to an incident.
    /// </summary>
    public static class SwingResponders
    {
        /// <summary>Fire and/or police to the incident at `at`.</summary>
        public static bool Dispatch(Vector3 at, bool fire, bool police)
        {
            // Every dispatch through this entry point passes the fixed label "a call" and -1; the
            // store's result is returned unchanged.
            return SwingStoreResponders.DispatchTo(at, fire, police, "a call", -1);
        }

        /// <summary>Number of live incidents.</summary>
        public static int Live => SwingStoreResponders.LiveIncidents;
    }
}
