using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Fast travel: puts him at a place at once, from the map or a scene.</summary>
    public static class SwingFastTravel
    {
        const float U = 6.76f;

        /// <summary>Why he can't travel now, or "" when he can.</summary>
        public static string Blocked(SwingPlayerMotor motor)
        {
            if (motor == null) return "nobody to move";
            if (SwingPlayerDamage.Dead) return "not while he is down";
            if (SwingDriver.Active || SwingDriver.Transitioning) return "not while driving";
            if (SwingAircraft.Piloting) return "not while flying";
            if (motor.Seated) return "not while seated";
            if (SwingRangeMission.Running || SwingCourseMission.Running || SwingRooftopRun.Running || SwingWebRun.Running
                || SwingSwingSchool.Running || SwingSpeedRun.Running || SwingSkydive.Running || SwingOverwatch.Running
                || SwingSideJobs.Running || SwingWaterRun.Running)
                return "not in the middle of a run";
            return "";
        }

        /// <summary>Travels to the exact spot (metres); false, with why, when refused.</summary>
        public static bool ToSpot(SwingPlayerMotor motor, Vector3 spot, out string why)
        {
            why = Blocked(motor);
            if (why.Length > 0) return false;
            // Live lines would pull him back, so both hands let go first.
            var web = motor.GetComponent<SwingWebSystem>();
            if (web) web.ReleaseBoth(false);
            motor.ResetTraversalState();
            motor.ForgetSafePosition();
            SwingPlayerDamage.ForgetSafeSpot();
            motor.ClearFall();
            // The body and the transform are both set, so physics and the transform agree.
            var body = motor.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.position = spot;
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
            motor.transform.position = spot;
            Debug.Log("[SWING] fast travel · to " + spot.x.ToString("0") + ", " + spot.y.ToString("0") + ", " + spot.z.ToString("0"));
            return true;
        }

        /// <summary>Travels to the ground at x, z (source units); false, with why, when refused.</summary>
        public static bool To(SwingPlayerMotor motor, float x, float z, out string why)
        {
            why = Blocked(motor);
            if (why.Length > 0) return false;
            if (!SwingOcean.IsLand(x, z)) { why = "that's the water"; return false; }
            // The highest ground there: a roof when the point is on a building, else the street.
            float y = SwingCityBoxes.GroundHeightAt(x, z, float.MaxValue) / U;
            if (Physics.Raycast(new Vector3(x / U, 2000f, z / U), Vector3.down, out RaycastHit hit, 4000f, ~0, QueryTriggerInteraction.Ignore))
                y = hit.point.y;
            return ToSpot(motor, new Vector3(x / U, y + 0.25f, z / U), out why);
        }
    }
}
