using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Unity rejects adding a second instance to the same GameObject.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SwingTimesSquareFacade : MonoBehaviour
    {
        /// <summary>
        /// Public parameterless constructor; Unity creates components itself, not via new.
        /// </summary>
        public SwingTimesSquareFacade()
        {
        }
    }
}
