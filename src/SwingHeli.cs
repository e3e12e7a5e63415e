using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A helicopter in the world.</summary>
    public sealed class SwingHeli : MonoBehaviour
    {
    }
}
