using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The ELECTRIC set's bolt, on the player's object.</summary>
    public sealed class SwingElectricArc : MonoBehaviour
    {
        /// <summary>True while a bolt is held on something.</summary>
        public bool Holding { get; private set; }
        /// <summary>How far a hover can take hold with the bolt right now, in metres.</summary>
        public float HoverReachNow { get; private set; } = 60f;
    }
}
