using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The skydive's landing target, on the ground below the tallest tower.
    /// </summary>
    public static class SwingSkyStop
    {
        const float U = 6.76f;

        /// <summary>True once the target is built.</summary>
        public static bool Ready { get; private set; }
        /// <summary>The target's middle, in metres.</summary>
        public static Vector3 Circle { get; private set; }

        /// <summary>Builds the target: in the street beside the tallest tower with a roof to stand on.</summary>
        public static void Build()
        {
            var all = SwingCityBoxes.Boxes;
            int best = -1;
            for (int i = 0; i < all.Count; i++)
            {
                var b = all[i];
                if (b.floorOnly || b.w < 30f || b.d < 30f) continue;
                if (best < 0 || b.top > all[best].top) best = i;
            }
            if (best < 0) return;
            var t = all[best];
            // The street across the tower's front: the nearest road along x, at half cells.
            float cz = SwingCityBoxes.CellZ;
            float z = (Mathf.Round(t.z / cz - 0.5f) + 0.5f) * cz;
            Circle = new Vector3(t.x / U, SwingCityBoxes.StreetSurfaceHeightAt(t.x, z) / U, z / U);
            Ready = true;
        }
    }
}
