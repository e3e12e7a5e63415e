using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Where a body he throws goes: the best target ahead, and the lift that lands it there.
    /// Source units.
    /// </summary>
    public static class SwingThrowTarget
    {
        /// <summary>True when there is a target ahead of x, z along fx, fz (other than exclude); at is where.</summary>
        public static bool Best(float x, float z, float fx, float fz, object exclude, out Vector3 at)
            => throw new System.NotImplementedException("gap");

        /// <summary>The upward speed that carries a body thrown from from at flat speed to land
        /// at to under gravity, held to min..max.</summary>
        public static float BallisticLift(Vector3 from, Vector3 to, float speed, float gravity, float min, float max)
        {
            float flat = new Vector2(to.x - from.x, to.z - from.z).magnitude;
            float t = flat / Mathf.Max(0.0001f, speed);
            if (t < 0.0001f) return Mathf.Clamp(0f, min, max);
            return Mathf.Clamp((to.y - from.y + 0.5f * gravity * t * t) / t, min, max);
        }
    }
}
