using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's solid boxes (buildings, their tiers and the things standing on the street) in
    /// source units, with the street grid's sizes and the height queries over them.
    /// </summary>
    public static class SwingCityBoxes
    {
        /// <summary>One solid box: its centre, width (x) and depth (z), its top and base.</summary>
        public struct Box
        {
            public float x, z, w, d, top;
            /// <summary>The height of its underside, 0 when it rests on the street.</summary>
            public float baseY;
            /// <summary>True for a floor-only box, nothing to stand on above it.</summary>
            public bool floorOnly;
            public float MinX => x - w * 0.5f;
            public float MaxX => x + w * 0.5f;
            public float MinZ => z - d * 0.5f;
            public float MaxZ => z + d * 0.5f;
        }

        /// <summary>Every box of the city; empty until the city is built.</summary>
        public static readonly List<Box> Boxes = new List<Box>();

        /// <summary>The street grid's cell sizes and sidewalk widths, and how many cells out the city reaches.</summary>
        /// <remarks>
        /// Blocks stand at whole cells (gx * CellX, gz * CellZ), streets run between them at half
        /// cells. A sidewalk size is the whole raised slab of a block, its lot and the walk round it,
        /// so the street between two blocks is the cell less the slab. CellZ puts the crossing street
        /// between rows -2 and -1 at Times Square (z -950), where the diagonal boulevard's rows meet.
        /// </remarks>
        public static float CellX => 560f;
        public static float CellZ => 950f / 1.5f;
        public static float SidewalkX => CellX - 2f * SwingRoads.HalfWidth(true);
        public static float SidewalkZ => CellZ - 2f * SwingRoads.HalfWidth(false);
        public static int CityRadius => SwingTraffic.CityCells;
        /// <summary>The sidewalk's top over the street, source units.</summary>
        public const float SidewalkTop = 1.5f;

        /// <summary>The block cell nearest x, z.</summary>
        public static int CellOfX(float x) => Mathf.RoundToInt(x / CellX);
        public static int CellOfZ(float z) => Mathf.RoundToInt(z / CellZ);

        /// <summary>True when x, z stands on the raised slab of a built block (not a street, not a
        /// plaza at street level).</summary>
        public static bool OnSlab(float x, float z)
        {
            int gx = CellOfX(x), gz = CellOfZ(z);
            if (!SwingCityGenerator.IsSlabCell(gx, gz)) return false;
            return Mathf.Abs(x - gx * CellX) <= SidewalkX * 0.5f && Mathf.Abs(z - gz * CellZ) <= SidewalkZ * 0.5f;
        }

        /// <summary>The height of the street's surface at x, z.</summary>
        public static float StreetSurfaceHeightAt(float x, float z)
        {
            if (SwingCentralPark.IsParkWorld(x, z)) return SwingCentralPark.SurfaceHeightAt(x, z);
            return OnSlab(x, z) ? SidewalkTop : 0f;
        }

        /// <summary>The highest ground at x, z at or below fromY: a roof, a tier or the street.</summary>
        public static float GroundHeightAt(float x, float z, float fromY)
        {
            float g = StreetSurfaceHeightAt(x, z);
            for (int i = 0; i < Boxes.Count; i++)
            {
                var b = Boxes[i];
                if (b.top > fromY || b.top <= g || x <= b.MinX || x >= b.MaxX || z <= b.MinZ || z >= b.MaxZ) continue;
                g = b.top;
            }
            return g;
        }

        /// <summary>True when a roof box lies under x, z at or below y; box is that box.</summary>
        public static bool RoofBoxAt(float x, float z, float y, out Box box)
        {
            box = default;
            bool found = false;
            for (int i = 0; i < Boxes.Count; i++)
            {
                var b = Boxes[i];
                if (b.floorOnly || x <= b.MinX || x >= b.MaxX || z <= b.MinZ || z >= b.MaxZ || b.top > y) continue;
                if (!found || b.top > box.top) { box = b; found = true; }
            }
            return found;
        }

        /// <summary>True when the box is a thin pole (an antenna or a spire) to perch on, not a roof.</summary>
        public static bool IsPerchPole(Box b) => b.w <= PoleWidth && b.d <= PoleWidth && b.baseY > 0f;

        /// <summary>The widest a box may be, source units, and still be a pole to perch on.</summary>
        public const float PoleWidth = 6f;

        /// <summary>True when a walker of radius r at x, z, y is inside a box.</summary>
        public static bool BlocksWalker(float x, float z, float y, float r)
        {
            for (int i = 0; i < Boxes.Count; i++)
            {
                var b = Boxes[i];
                if (y >= b.top || (b.baseY != 0f && y <= b.baseY)) continue;
                if (x > b.MinX - r && x < b.MaxX + r && z > b.MinZ - r && z < b.MaxZ + r) return true;
            }
            return false;
        }

        /// <summary>How far a walker of radius r can go from x, z, y along dx, dz before a box, up to dist.</summary>
        public static float WalkerClearRun(float x, float z, float y, float dx, float dz, float dist, float r)
        {
            const float Step = 1f;
            for (float s = Step; s <= dist; s += Step)
                if (BlocksWalker(x + dx * s, z + dz * s, y, r)) return s - Step;
            return dist;
        }
    }
}
