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
        public static float CellX => throw new System.NotImplementedException("gap");
        public static float CellZ => throw new System.NotImplementedException("gap");
        public static float SidewalkX => throw new System.NotImplementedException("gap");
        public static float SidewalkZ => throw new System.NotImplementedException("gap");
        public static int CityRadius => throw new System.NotImplementedException("gap");

        /// <summary>The height of the street's surface at x, z.</summary>
        public static float StreetSurfaceHeightAt(float x, float z) => throw new System.NotImplementedException("gap");

        /// <summary>The highest ground at x, z at or below fromY: a roof, a tier or the street.</summary>
        public static float GroundHeightAt(float x, float z, float fromY) => throw new System.NotImplementedException("gap");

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
        public static bool IsPerchPole(Box b) => throw new System.NotImplementedException("gap");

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
