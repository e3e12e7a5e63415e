using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The warehouse district: a walled yard of armed men, off the roads.
    /// </summary>
    public static class SwingWarehouseDistrict
    {
        /// <summary>Its middle, in source units.</summary>
        public static Vector3 Location => throw new System.NotImplementedException("gap");

        /// <summary>True when x, z is in the district.</summary>
        public static bool IsWarehouseWorld(float x, float z) => throw new System.NotImplementedException("gap");

        /// <summary>The district's bounds.</summary>
        public static void GetWorldBounds(out float minX, out float maxX, out float minZ, out float maxZ)
            => throw new System.NotImplementedException("gap");
    }
}
