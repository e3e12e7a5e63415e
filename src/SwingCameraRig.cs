using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The main camera's rig: the chase camera behind him, or his own eyes.</summary>
    public sealed class SwingCameraRig : MonoBehaviour
    {
        /// <summary>True while the plain first-person view is on (not the gunner's scope).</summary>
        public static bool PlainFirstPerson { get; private set; }

        /// <summary>Invert the camera's y (game.invert cam y = 0).</summary>
        public static bool InvertY = false;

        /// <summary>The camera's look yaw, in degrees.</summary>
        public float LookYaw { get; private set; }
        /// <summary>The yaw the camera faces, in degrees, that his moves are read against.</summary>
        public float CameraYawDegrees => transform.eulerAngles.y;
        float _lookPitch;

        /// <summary>Turns the first-person view on or off.</summary>
        public void SetFirstPerson(bool on) { PlainFirstPerson = on; }

        /// <summary>Puts the look at once on yaw and pitch, in degrees.</summary>
        public void SnapLook(float yaw, float pitch) { LookYaw = yaw; _lookPitch = pitch; }

        /// <summary>Turns the look toward a yaw, at most rate degrees a second.</summary>
        public void NudgeTowards(float yaw, float rate, float dt) { LookYaw = Mathf.MoveTowardsAngle(LookYaw, yaw, rate * dt); }
    }
}
