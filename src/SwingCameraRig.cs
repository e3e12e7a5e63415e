using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The main camera's rig: the chase camera that orbits behind him on the look input, or his own
    /// eyes; in a car the driver's camera takes the view. His moves are read against its yaw.
    /// </summary>
    public sealed class SwingCameraRig : MonoBehaviour
    {
        /// <summary>True while the plain first-person view is on (not the gunner's scope).</summary>
        public static bool PlainFirstPerson { get; private set; }

        /// <summary>A new run starts with the chase camera: clears the static when the domain is not
        /// reloaded between play sessions, so the story's first-person wake-up does not carry over.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() { PlainFirstPerson = false; }

        /// <summary>Invert the camera's y (game.invert cam y = 0).</summary>
        public static bool InvertY = false;

        /// <summary>How far behind the pivot the chase camera sits, m.</summary>
        public float distance = 4.5f;
        /// <summary>The height over his feet that the camera orbits, m; also his eyes.</summary>
        public float pivotHeight = 1.6f;
        /// <summary>The lowest and highest look pitch, degrees (up is positive).</summary>
        public float minPitch = -70f, maxPitch = 60f;
        /// <summary>The radius of the ball the camera keeps clear of walls, m.</summary>
        public float collisionRadius = 0.2f;
        /// <summary>What the camera keeps out of; by default all but Ignore Raycast.</summary>
        public LayerMask collisionMask = ~(1 << 2);

        /// <summary>The camera's look yaw, in degrees.</summary>
        public float LookYaw { get; private set; }
        /// <summary>The yaw the camera faces, in degrees, that his moves are read against.</summary>
        public float CameraYawDegrees => transform.eulerAngles.y;
        float _lookPitch;

        SwingPlayerMotor _motor;
        SwingInput _input;
        Camera _cam;
        bool _drivingPrev;

        /// <summary>Turns the first-person view on or off.</summary>
        public void SetFirstPerson(bool on) { PlainFirstPerson = on; }

        /// <summary>Puts the look at once on yaw and pitch, in degrees.</summary>
        public void SnapLook(float yaw, float pitch) { LookYaw = yaw; _lookPitch = Mathf.Clamp(pitch, minPitch, maxPitch); }

        /// <summary>Turns the look toward a yaw and pitch, in degrees, by the share t (0..1) of the way.</summary>
        public void NudgeTowards(float yaw, float pitch, float t)
        {
            t = Mathf.Clamp01(t);
            LookYaw = Mathf.LerpAngle(LookYaw, yaw, t);
            _lookPitch = Mathf.Clamp(Mathf.Lerp(_lookPitch, pitch, t), minPitch, maxPitch);
        }

        void LateUpdate()
        {
            if (!_motor) { _motor = FindFirstObjectByType<SwingPlayerMotor>(); _input = _motor ? _motor.input : null; }
            if (!_cam) _cam = GetComponent<Camera>();
            if (_input)
            {
                Vector2 look = _input.Look;
                LookYaw = Mathf.Repeat(LookYaw + look.x, 360f);
                // Look y is down-positive (mouse up gives a negative y); the pitch is up-positive.
                _lookPitch = Mathf.Clamp(_lookPitch + (InvertY ? look.y : -look.y), minPitch, maxPitch);
            }

            // In a car the driver's camera owns the view; it seats the view on the way in.
            bool driving = SwingDriver.Active;
            if (driving && !_drivingPrev) SwingDriverCamera.OnEnter();
            _drivingPrev = driving;
            if (driving)
            {
                float yaw = LookYaw, pitch = _lookPitch;
                bool menu = _input != null && _input.MenuOpen;
                if (SwingDriverCamera.Step(transform, _cam, ref yaw, ref pitch, Time.deltaTime, menu, collisionRadius, collisionMask))
                {
                    LookYaw = yaw; _lookPitch = pitch;
                    return;
                }
            }

            if (!_motor) return;
            Quaternion rot = Quaternion.Euler(-_lookPitch, LookYaw, 0f);
            Vector3 pivot = _motor.transform.position + Vector3.up * pivotHeight;
            if (PlainFirstPerson)
            {
                transform.SetPositionAndRotation(pivot, rot);
                return;
            }
            // The boom shortens to the first wall behind him, so the camera never looks through one.
            Vector3 back = rot * Vector3.back;
            float d = distance;
            if (Physics.SphereCast(pivot, collisionRadius, back, out RaycastHit hit, distance, collisionMask, QueryTriggerInteraction.Ignore)
                && !hit.collider.transform.IsChildOf(_motor.transform))
                d = Mathf.Max(0.3f, hit.distance);
            transform.SetPositionAndRotation(pivot + back * d, rot);
        }
    }
}
