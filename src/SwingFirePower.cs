using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The FIRE set's flame, on the player's object.</summary>
    public sealed class SwingFirePower : MonoBehaviour
    {
        /// <summary>How far a hover can take hold with the flame right now, in metres.</summary>
        public float HoverReachNow { get; private set; } = 30f;

        float _held;
        int _on;

        void Update() => SwingElectricArc.Hold(this, "FIRE", HoverReachNow, ref _held, ref _on);
    }
}
