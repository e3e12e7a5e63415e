using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Tags a piece (a carcass's insides) with what it is made of, for hits and sounds.</summary>
    public sealed class SwingBreakableStuff : MonoBehaviour
    {
        public SwingBreakable.Stuff stuff;
    }
}
