using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Where the world's detail centres: on him, or ahead of him when he moves fast.</summary>
    public static class SwingDetailFocus
    {
        /// <summary>The detail's centre for a player at p (metres).</summary>
        public static Vector3 Centre(Vector3 p) => p;
    }
}
