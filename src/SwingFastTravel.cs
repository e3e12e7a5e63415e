using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Fast travel: puts him at a place at once, from the map or a scene.</summary>
    public static class SwingFastTravel
    {
        /// <summary>Why he can't travel now, or "" when he can.</summary>
        public static string Blocked(SwingPlayerMotor motor) => throw new System.NotImplementedException("gap");

        /// <summary>Travels to the exact spot (metres); false, with why, when refused.</summary>
        public static bool ToSpot(SwingPlayerMotor motor, Vector3 spot, out string why) => throw new System.NotImplementedException("gap");

        /// <summary>Travels to the ground at x, z (source units); false, with why, when refused.</summary>
        public static bool To(SwingPlayerMotor motor, float x, float z, out string why) => throw new System.NotImplementedException("gap");
    }
}
