using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The truck depot, his own truck parked there, and kerb spots to park at.</summary>
    public static class SwingDepot
    {
        /// <summary>His truck, or null before it is made.</summary>
        public static SwingVan HisTruck { get; private set; }

        /// <summary>
        /// True when there is a kerb spot near at; spot is where a car parks (metres), yaw its
        /// heading, kerbNormal the way off the kerb and room the length free there.
        /// </summary>
        public static bool KerbSpot(Vector3 at, out Vector3 spot, out float yaw, out Vector3 kerbNormal, out float room) => throw new System.NotImplementedException("gap");
    }
}
