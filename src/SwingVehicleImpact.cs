using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Blows on vehicles and props: a burst at a point shoves and dents what is near.
    /// </summary>
    public static class SwingVehicleImpact
    {
        /// <summary>How hard his blows hit vehicles, 1 for full. Default from SwingSettingsDialed
        /// "game.super strength" (100 percent).</summary>
        public static float SuperStrength = 1f;

        /// <summary>A blow at at within radius from source with force and up; damage and spin; and
        /// whether it hits cars, props, bodies and him. Returns how many things it hit.</summary>
        public static int ApplyAt(Vector3 at, float radius, Vector3 source, float force, float up, float damage, float spin,
            bool cars, bool props, bool bodies, bool him)
            => throw new System.NotImplementedException("gap");
    }
}
