using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Lights that a round can put out: the bulbs along its path go dark.</summary>
    public static class SwingBlackout
    {
        /// <summary>Puts out the lights a round from a to b (metres) passes through.</summary>
        public static void ShootAlong(Vector3 a, Vector3 b, float hole) => throw new System.NotImplementedException("gap");
    }
}
