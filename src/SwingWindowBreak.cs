using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Windows he goes through: a pane struck hard enough breaks, an open one lets him through.
    /// </summary>
    public static class SwingWindowBreak
    {
        /// <summary>True when the last window he went through was open.</summary>
        public static bool LastWasOpen { get; private set; }

        /// <summary>Breaks the window hit along dir; false when hit is no window.</summary>
        public static bool TryBreak(RaycastHit hit, Vector3 dir)
        {
            var pane = hit.collider != null ? hit.collider.GetComponent<SwingApartmentGlass>() : null;
            if (pane == null) return false;
            LastWasOpen = pane.Broken;
            pane.Break(hit.point, "he");
            return true;
        }
    }
}
