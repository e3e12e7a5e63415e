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

        static int _riding;

        /// <summary>Kills the rider, at at, thrown along away.</summary>
        public static void Kill(SwingCabCrew ride, Vector3 at, Vector3 away) => throw new System.NotImplementedException("gap");

        /// <summary>The late-frame step; false once there is nothing left to do.</summary>
        public static bool LateStep()
        {
            if (_riding == 0) return false;
            throw new System.NotImplementedException("gap");
        }
    }
}
