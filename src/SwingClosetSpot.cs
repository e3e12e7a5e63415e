using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The closet in his apartment, where the character studio opens.</summary>
    public sealed class SwingClosetSpot : MonoBehaviour
    {
        /// <summary>True while he stands at the closet and the Y button is its.</summary>
        public static bool OwnsY { get; private set; }
    }
}
