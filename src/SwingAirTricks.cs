using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>His poses and tricks in the air, on the player's object.</summary>
    public sealed class SwingAirTricks : MonoBehaviour
    {
        /// <summary>True while a pose is in progress that takes the jump press for itself.</summary>
        public bool PoseConsumesJump { get; private set; }

        /// <summary>Holds a pose for the given seconds.</summary>
        public void StartPoseClip(SwingAirPoseKind kind, float seconds) => throw new System.NotImplementedException("gap");
    }
}
