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

        /// <summary>True when x, z is a dry road (not under water, not built over).</summary>
        public static bool Dry(float x, float z) => throw new System.NotImplementedException("gap");

        /// <summary>Half a road's width, for roads along z or along x.</summary>
        public static float HalfWidth(bool alongZ) => throw new System.NotImplementedException("gap");

        /// <summary>The lane coordinate of lane idx of a road whose centre is centre, for traffic going dir.</summary>
        public static float LaneAt(bool alongZ, float centre, float dir, int idx) => throw new System.NotImplementedException("gap");

        /// <summary>How far lane idx is from the road's centre.</summary>
        public static float LaneCentre(bool alongZ, int idx) => throw new System.NotImplementedException("gap");

        /// <summary>How many lanes each way.</summary>
        public static int LaneCount(bool alongZ) => throw new System.NotImplementedException("gap");

        /// <summary>True when lane is dry all the way from a to b.</summary>
        public static bool LaneDry(bool alongZ, float lane, float a, float b) => throw new System.NotImplementedException("gap");

        /// <summary>How far a crossing road's lanes start from its centre.</summary>
        public static float LaneOff(bool alongZ) => throw new System.NotImplementedException("gap");

        /// <summary>Which side of the road traffic keeps to, +1 or -1.</summary>
        public static float LaneSide(bool alongZ) => throw new System.NotImplementedException("gap");

        /// <summary>The lane nearest x, z.</summary>
        public static Lane NearestLane(float x, float z) => throw new System.NotImplementedException("gap");

        /// <summary>True when a car of half length halfL and half width halfW at x, z is on land.</summary>
        public static bool OnLand(float x, float z, bool alongZ, float halfL, float halfW) => throw new System.NotImplementedException("gap");

        /// <summary>True when a car may drive at x, z with pad to spare.</summary>
        public static bool RoadAllowed(float x, float z, float pad) => throw new System.NotImplementedException("gap");
    }
}
