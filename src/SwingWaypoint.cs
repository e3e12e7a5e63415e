using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The waypoint he pins on the map: a point and its label.
    /// </summary>
    public static class SwingWaypoint
    {
        const float U = 6.76f;

        /// <summary>True while a waypoint is pinned.</summary>
        public static bool Active { get; private set; }
        /// <summary>The pinned point, x and z in source units.</summary>
        public static Vector2 Target { get; private set; }
        /// <summary>What the point is, in lower case.</summary>
        public static string Label { get; private set; } = "";

        /// <summary>Pins x, z (source units) as label.</summary>
        public static void Set(float x, float z, string label)
        {
            Target = new Vector2(x, z);
            Label = label ?? "";
            Active = true;
        }

        /// <summary>Takes the pin away.</summary>
        public static void Clear() { Active = false; Label = ""; }

        /// <summary>How far the pin is from p (metres) across the ground, in metres.</summary>
        public static float DistanceMetres(Vector3 p) => Vector2.Distance(Target / U, new Vector2(p.x, p.z));
    }
}
