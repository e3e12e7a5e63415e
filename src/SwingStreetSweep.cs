using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Sweeps the street of what play left on it (bodies, wrecks, debris) before the title screen.
    /// </summary>
    public static class SwingStreetSweep
    {
        /// <summary>Sweeps the street: every piece of flying wreckage and every drop still lying about goes.</summary>
        public static void Sweep()
        {
            int swept = 0;
            foreach (var d in Object.FindObjectsByType<SwingDebris>(FindObjectsSortMode.None))
                if (d) { Object.Destroy(d.gameObject); swept++; }
            foreach (var d in Object.FindObjectsByType<SwingDrop>(FindObjectsSortMode.None))
                if (d && !d.GetComponent<SwingDebris>()) { Object.Destroy(d.gameObject); swept++; }
            if (swept > 0) Debug.Log("[SWING] street · swept " + swept + " pieces of wreckage");
        }
    }
}
