using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>One row of a results card: a key, its value and the value's ink (default: the card's own).</summary>
    public struct SwingCardRow
    {
        public string key, value;
        public Color ink;
    }
}
