using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The aircraft carrier at sea (USS Swing), with its jets to fly.</summary>
    public static class SwingCarrier
    {
        /// <summary>Its heading, in degrees.</summary>
        public static float Heading { get; private set; }

        static Vector3? _at, _board;

        /// <summary>True when there is a carrier; at is the ship and atSea where he boards it, in metres.</summary>
        public static bool At(out Vector3 at, out Vector3 atSea)
        {
            at = _at ?? default;
            atSea = _board ?? at;
            return _at.HasValue;
        }
    }
}
