using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The concierge at the lobby desk of his tower, standing at this spot.</summary>
    public sealed class SwingConcierge : MonoBehaviour
    {
    }
}
