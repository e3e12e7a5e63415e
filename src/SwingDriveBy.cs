using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Shooting from a car he drives.</summary>
    public static class SwingDriveBy
    {
        const float U = 6.76f;
        /// <summary>Seconds between rounds out of the window.</summary>
        const float Every = 0.18f;
        static float _nextAt;

        /// <summary>True while the gun is up out of the window.</summary>
        public static bool Up { get; private set; }
        /// <summary>True while he sits in the cab (the world is heard through it).</summary>
        public static bool InCab => SwingDriver.Active && SwingDriverCamera.Mode == 0;
        /// <summary>How far the seat view may turn from the car's heading, in degrees.</summary>
        public static float SeatTurn = 100f;

        /// <summary>One step while he is at the wheel of car (null when he is not): the gun is up
        /// while the car gun is picked on the wheel and fire is held, and fires out of his window at
        /// the locked target, else where the view looks.</summary>
        public static void Step(SwingTraffic.Car car, SwingInput input, SwingLockOn lockOn)
        {
            bool up = car != null && car.root != null && SwingAbilityWheel.CarGunEnabled && input != null && input.DriveByFireHeld;
            if (up && !Up) Debug.Log("[SWING] drive-by · the gun is up out of the window of the " + car.kind.k);
            Up = up;
            var cam = Camera.main;
            if (!Up || Time.time < _nextAt || SwingBullets.Instance == null || cam == null) return;
            _nextAt = Time.time + Every;
            // The muzzle is out of his window, on the driver's side: 0.4 m clear of the car's side, so a
            // round that spreads toward the car doesn't meet his own door.
            Vector3 from = car.root.position - car.root.right * (car.kind.w * 0.5f / U + 0.4f) + Vector3.up * 1.2f;
            Vector3 at;
            if (lockOn != null && lockOn.Target != null && lockOn.Target.N != null) at = lockOn.Target.N[1].pos / U;
            else if (SwingDriverCamera.Overhead) { SwingDriverCamera.OverheadAim(out Vector3 eye, out Vector3 dir); at = eye + dir * (SwingBullets.BulletRange / U); }
            else at = cam.transform.position + cam.transform.forward * (SwingBullets.BulletRange / U);
            SwingBullets.Instance.FireFrom(from * U, (at - from) * U, SwingBullets.BulletRange);
        }
    }
}
