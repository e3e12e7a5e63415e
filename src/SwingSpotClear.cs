using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Clears a spot of the city's loose things before something is set down there.
    /// </summary>
    public static class SwingSpotClear
    {
        /// <summary>Clears a box at spot turned by yaw, half length by half width, for what (named
        /// in the log), leaving pad to spare.</summary>
        public static void Clear(Vector3 spot, float yaw, float halfLength, float halfWidth, string what, float pad)
            => throw new System.NotImplementedException("gap");
    }
}
