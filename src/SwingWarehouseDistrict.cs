using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The warehouse district: a walled yard of armed men, off the roads.
    /// </summary>
    public static class SwingWarehouseDistrict
    {
        /// <summary>Its middle, in source units.</summary>
        public static Vector3 Location
        {
            get { GetWorldBounds(out float x0, out float x1, out float z0, out float z1); return new Vector3((x0 + x1) * 0.5f, 0f, (z0 + z1) * 0.5f); }
        }

        /// <summary>The blocks the yard takes, with the street between them: the city's south-east corner.</summary>
        public const int GX0 = 4, GX1 = 5, GZ0 = -5, GZ1 = -4;

        /// <summary>True for the grid cells the yard covers.</summary>
        public static bool IsWarehouseCell(int gx, int gz) => gx >= GX0 && gx <= GX1 && gz >= GZ0 && gz <= GZ1;

        /// <summary>True when x, z is in the district.</summary>
        public static bool IsWarehouseWorld(float x, float z)
        {
            GetWorldBounds(out float x0, out float x1, out float z0, out float z1);
            return x >= x0 && x <= x1 && z >= z0 && z <= z1;
        }

        /// <summary>The district's bounds.</summary>
        public static void GetWorldBounds(out float minX, out float maxX, out float minZ, out float maxZ)
        {
            // From the outer edge of the first block's slab to the outer edge of the last.
            minX = GX0 * SwingCityBoxes.CellX - SwingCityBoxes.SidewalkX * 0.5f;
            maxX = GX1 * SwingCityBoxes.CellX + SwingCityBoxes.SidewalkX * 0.5f;
            minZ = GZ0 * SwingCityBoxes.CellZ - SwingCityBoxes.SidewalkZ * 0.5f;
            maxZ = GZ1 * SwingCityBoxes.CellZ + SwingCityBoxes.SidewalkZ * 0.5f;
        }
    }
}
