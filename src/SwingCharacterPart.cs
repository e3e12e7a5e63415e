using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Tags a piece of a character's body with the region it belongs to.</summary>
    public sealed class SwingCharacterPart : MonoBehaviour
    {
        public SwingCharacterRegion region;
    }
}
