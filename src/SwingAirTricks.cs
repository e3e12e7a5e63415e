using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>His poses and tricks in the air, on the player's object.</summary>
    public sealed class SwingAirTricks : MonoBehaviour
    {
        /// <summary>True while a pose is in progress that takes the jump press for itself.</summary>
        public bool PoseConsumesJump { get; private set; }

        /// <summary>The pose being held, while one is.</summary>
        public SwingAirPoseKind Pose { get; private set; }

        float _poseLeft;

        /// <summary>Holds a pose for the given seconds.</summary>
        public void StartPoseClip(SwingAirPoseKind kind, float seconds)
        {
            Pose = kind;
            _poseLeft = Mathf.Max(0f, seconds);
            PoseConsumesJump = _poseLeft > 0f;
        }

        void FixedUpdate()
        {
            if (_poseLeft <= 0f) return;
            _poseLeft -= Time.fixedDeltaTime;
            if (_poseLeft <= 0f) PoseConsumesJump = false;
        }
    }
}
