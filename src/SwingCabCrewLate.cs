using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Runs SwingCabCrew.LateStep() every frame and disables itself once it returns false.
    /// </summary>
    public sealed class SwingCabCrewLate : MonoBehaviour
    {
        /// <summary>
        /// Unity stops calling Update once disabled, so LateStep runs no more after it returns
        /// false.
        /// </summary>
        private void Update()
        {
            if (!SwingCabCrew.LateStep())
                base.enabled = false;
        }
    }
}
