using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Light bounced off the city's windows into the street.
    /// </summary>
    public sealed class SwingWindowBounce : MonoBehaviour
    {
        /// <summary>Bounce ×, 1 for physical.</summary>
        public float bounceScale = 1f;
    }
}
