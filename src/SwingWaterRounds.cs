using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Rounds over and into water: the splash, and what they strike under it. Metres.
    /// </summary>
    public static class SwingWaterRounds
    {
        /// <summary>Source units per metre, as the sea and pond lookups take them.</summary>
        const float U = 6.76f;

        /// <summary>True when p is over water.</summary>
        public static bool OverWater(Vector3 p) => Surface(p, out _);

        /// <summary>True when p is over water; surface is the water's height there (metres).</summary>
        static bool Surface(Vector3 p, out float surface)
        {
            float x = p.x * U, z = p.z * U;
            if (SwingCentralPark.IsInPond(x, z)) { surface = SwingCentralPark.PondWaterY / U; return true; }
            surface = SwingOcean.RestY + SwingOcean.HeightAt(p.x, p.z);
            return !SwingOcean.IsLand(x, z);
        }

        /// <summary>A round from a to b at velocity near water: true when the water took it; rifle
        /// for a rifle's.</summary>
        public static bool Crossfire(Vector3 a, Vector3 b, Vector3 velocity, bool rifle)
        {
            // Only a round going down through the surface this step is taken.
            if (velocity.y >= 0f || !Surface(b, out float surface) || b.y > surface || a.y < surface) return false;
            float k = (a.y - surface) / Mathf.Max(1e-4f, a.y - b.y);
            Vector3 at = Vector3.Lerp(a, b, k);
            at.y = surface;
            // A rifle's round throws a bigger splash.
            SwingSfx.BulletImpact(at, SwingSfx.Surface.Water, rifle ? 1.5f : 1f);
            return true;
        }
    }
}
