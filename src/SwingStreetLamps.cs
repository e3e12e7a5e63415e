using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's street lamps: their light, its reach, the pools on the road and the shafts under them.
    /// </summary>
    public sealed class SwingStreetLamps : MonoBehaviour
    {
        /// <summary>How much the far lamps glow outdoors and in the hall, 0 to 1.</summary>
        public static float FarGlow = 1f;

        /// <summary>Light ×, 1 for as authored.</summary>
        public float lightScale = 1f;
        /// <summary>Light reach ×.</summary>
        public float reachScale = 1f;
        /// <summary>Road pool decal ×.</summary>
        public float poolScale = 1f;
        /// <summary>Light shaft decal ×.</summary>
        public float shaftScale = 1f;

        /// <summary>The bulb number of park lamp k.</summary>
        public static int ParkBulb(int k) => throw new System.NotImplementedException("gap");
    }
}
