using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's roads and their lanes. A road runs along x or along z (alongZ); a lane is the
    /// fixed coordinate across it, a travel coordinate goes along it. Source units.
    /// </summary>
    public static class SwingRoads
    {
        /// <summary>A lane found near a point.</summary>
        public struct Lane
        {
            /// <summary>False when no lane was near.</summary>
            public bool valid;
            /// <summary>True when it runs along z.</summary>
            public bool alongZ;
            /// <summary>Its fixed coordinate across the road, and the point's coordinate along it.</summary>
            public float lane, pos;
            /// <summary>The way traffic goes on it, +1 or -1.</summary>
            public float dir;
        }

        /// <summary>A lane's width, the median's half width, and the gutter beyond the outer lane, source units.</summary>
        const float LaneW = 24f, Median = 3f, Gutter = 5f;
        /// <summary>The step that a lane is sampled at when its dryness is checked, source units.</summary>
        const float DryStep = 20f;

        /// <summary>True when x, z lies on a street between two blocks (not on a block's slab).</summary>
        static bool OnStreet(float x, float z)
        {
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            float ox = Mathf.Abs(x - Mathf.Round(x / cx) * cx), oz = Mathf.Abs(z - Mathf.Round(z / cz) * cz);
            return ox > SwingCityBoxes.SidewalkX * 0.5f || oz > SwingCityBoxes.SidewalkZ * 0.5f;
        }

        /// <summary>True when x, z is a dry road (not under water, not built over).</summary>
        public static bool Dry(float x, float z)
        {
            if (!SwingOcean.IsLand(x, z) || !OnStreet(x, z)) return false;
            float hx = SwingTraffic.CityHalfX, hz = SwingTraffic.CityHalfZ;
            float over = HalfWidth(true);
            if (Mathf.Abs(x) > hx + over || Mathf.Abs(z) > hz + HalfWidth(false)) return false;
            return !SwingCentralPark.IsParkWorld(x, z) && !SwingWarehouseDistrict.IsWarehouseWorld(x, z);
        }

        /// <summary>Half a road's width, for roads along z or along x.</summary>
        public static float HalfWidth(bool alongZ) => LaneOff(alongZ) + LaneCount(alongZ) * LaneW + Gutter;

        /// <summary>The lane coordinate of lane idx of a road whose centre is centre, for traffic going dir.</summary>
        public static float LaneAt(bool alongZ, float centre, float dir, int idx) => centre + LaneSide(alongZ) * dir * LaneCentre(alongZ, idx);

        /// <summary>How far lane idx is from the road's centre.</summary>
        public static float LaneCentre(bool alongZ, int idx) => LaneOff(alongZ) + (Mathf.Clamp(idx, 0, LaneCount(alongZ) - 1) + 0.5f) * LaneW;

        /// <summary>How many lanes each way: two on the avenues (along z), one on the streets.</summary>
        public static int LaneCount(bool alongZ) => alongZ ? 2 : 1;

        /// <summary>True when lane is dry all the way from a to b.</summary>
        public static bool LaneDry(bool alongZ, float lane, float a, float b)
        {
            float len = Mathf.Abs(b - a);
            int steps = Mathf.Max(1, Mathf.CeilToInt(len / DryStep));
            for (int i = 0; i <= steps; i++)
            {
                float t = Mathf.Lerp(a, b, i / (float)steps);
                if (!(alongZ ? Dry(lane, t) : Dry(t, lane))) return false;
            }
            return true;
        }

        /// <summary>How far a crossing road's lanes start from its centre.</summary>
        public static float LaneOff(bool alongZ) => Median;

        /// <summary>Which side of the road traffic keeps to, +1 or -1: the right, so +x going +z and -z going +x.</summary>
        public static float LaneSide(bool alongZ) => alongZ ? 1f : -1f;

        /// <summary>The lane nearest x, z.</summary>
        public static Lane NearestLane(float x, float z)
        {
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            // The nearest road of each way: roads run at half cells.
            float rx = (Mathf.Round(x / cx - 0.5f) + 0.5f) * cx, rz = (Mathf.Round(z / cz - 0.5f) + 0.5f) * cz;
            bool alongZ = Mathf.Abs(x - rx) <= Mathf.Abs(z - rz);
            float centre = alongZ ? rx : rz, across = alongZ ? x : z;
            float off = across - centre;
            float dir = (off >= 0f ? 1f : -1f) * LaneSide(alongZ);
            int best = 0;
            for (int i = 1; i < LaneCount(alongZ); i++)
                if (Mathf.Abs(Mathf.Abs(off) - LaneCentre(alongZ, i)) < Mathf.Abs(Mathf.Abs(off) - LaneCentre(alongZ, best))) best = i;
            var l = new Lane { alongZ = alongZ, dir = dir, lane = LaneAt(alongZ, centre, dir, best), pos = alongZ ? z : x };
            l.valid = alongZ ? Dry(l.lane, l.pos) : Dry(l.pos, l.lane);
            return l;
        }

        /// <summary>True when a car of half length halfL and half width halfW at x, z is on land.</summary>
        public static bool OnLand(float x, float z, bool alongZ, float halfL, float halfW)
        {
            float hx = alongZ ? halfW : halfL, hz = alongZ ? halfL : halfW;
            return SwingOcean.IsLand(x - hx, z - hz) && SwingOcean.IsLand(x + hx, z - hz)
                && SwingOcean.IsLand(x - hx, z + hz) && SwingOcean.IsLand(x + hx, z + hz);
        }

        /// <summary>True when a car may drive at x, z with pad to spare.</summary>
        public static bool RoadAllowed(float x, float z, float pad)
            => Dry(x, z) && Dry(x - pad, z) && Dry(x + pad, z) && Dry(x, z - pad) && Dry(x, z + pad);
    }
}
