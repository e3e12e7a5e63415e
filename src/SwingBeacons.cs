using UnityEngine;

namespace Swing.Neon
{
    /// <summary>
    /// The rooftop aircraft-warning beacons of the skyline, blinking red over the city at night.
    /// The neon settings scale their glow and reach.
    /// </summary>
    public sealed class SwingBeacons : MonoBehaviour
    {
        /// <summary>Their glow, 1 = as authored.</summary>
        public float glowScale = 1f;
        /// <summary>How far their light reaches, 1 = as authored.</summary>
        public float reachScale = 1f;
    }
}
