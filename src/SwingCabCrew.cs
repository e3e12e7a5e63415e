using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A body riding in a seat of a cab or a responder's car: the frame it sits by and the body
    /// slumped there. The class also runs the late-frame step for every crew.
    /// </summary>
    public sealed class SwingCabCrew
    {
        /// <summary>The seat's frame the body sits by.</summary>
        public Transform frame;
        /// <summary>The body slumped in the seat.</summary>
        public SwingSeatBody slump;
        /// <summary>The rider's figure, kept on the seat's frame while he rides.</summary>
        public Transform body;
        /// <summary>True once killed; the way the blow threw him.</summary>
        public bool dead;
        public Vector3 away;

        static int _riding;
        static readonly List<SwingCabCrew> _rides = new List<SwingCabCrew>();

        /// <summary>Seats the rider: from now his figure keeps to the seat's frame.</summary>
        public static void Ride(SwingCabCrew ride)
        {
            if (ride == null || _rides.Contains(ride)) return;
            // The late step stops itself when no one rides; the first rider wakes it again.
            if (_rides.Count == 0)
            {
                SwingCabCrewLate late = Object.FindFirstObjectByType<SwingCabCrewLate>(FindObjectsInactive.Include);
                if (late != null) late.enabled = true;
            }
            _rides.Add(ride);
            _riding = _rides.Count;
        }

        /// <summary>The rider leaves his seat; his figure is his own again.</summary>
        public static void Off(SwingCabCrew ride)
        {
            if (ride != null && _rides.Remove(ride)) _riding = _rides.Count;
        }

        /// <summary>Kills the rider, at at, thrown along away.</summary>
        public static void Kill(SwingCabCrew ride, Vector3 at, Vector3 away)
        {
            if (ride == null || ride.dead) return;
            ride.dead = true;
            ride.away = away;
            Debug.Log("[SWING] cab crew · a rider killed at " + at.ToString("0.0"));
        }

        /// <summary>The late-frame step; false once there is nothing left to do.</summary>
        public static bool LateStep()
        {
            if (_riding == 0) return false;
            for (int i = _rides.Count - 1; i >= 0; i--)
            {
                SwingCabCrew r = _rides[i];
                if (r.frame == null || r.body == null)
                {
                    _rides.RemoveAt(i);
                    continue;
                }
                // The figure sits by its seat; a dead one slumps forward and away from the blow.
                Quaternion slumped = Quaternion.identity;
                if (r.dead)
                {
                    float side = Vector3.Dot(r.away, r.frame.right) >= 0f ? 1f : -1f;
                    slumped = Quaternion.Euler(35f, 0f, -side * 20f);
                }
                r.body.SetPositionAndRotation(r.frame.position, r.frame.rotation * slumped);
            }
            _riding = _rides.Count;
            return _riding > 0;
        }
    }
}
