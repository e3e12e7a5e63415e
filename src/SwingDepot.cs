using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The truck depot, his own truck parked there, and kerb spots to park at.</summary>
    public static class SwingDepot
    {
        const float U = 6.76f;
        /// <summary>Half a parked car's length, metres: a spot keeps this clear of the crossings.</summary>
        const float HalfCar = 3f;

        /// <summary>His truck, or null before it is made.</summary>
        public static SwingVan HisTruck { get; private set; }

        /// <summary>
        /// True when there is a kerb spot near at; spot is where a car parks (metres), yaw its
        /// heading, kerbNormal the way off the kerb and room the length free there.
        /// </summary>
        /// <remarks>The spot is in the kerbside lane of the road nearest at, on at's side of it,
        /// heading the way that lane's traffic goes, and kept off the crossings at either end of
        /// the block. room is the kerb's length between those crossings.</remarks>
        public static bool KerbSpot(Vector3 at, out Vector3 spot, out float yaw, out Vector3 kerbNormal, out float room)
        {
            float x = at.x * U, z = at.z * U;
            float cx = SwingCityBoxes.CellX, cz = SwingCityBoxes.CellZ;
            // Roads run at half cells: the nearest of each way, and the nearer of the two.
            float rx = (Mathf.Round(x / cx - 0.5f) + 0.5f) * cx, rz = (Mathf.Round(z / cz - 0.5f) + 0.5f) * cz;
            bool alongZ = Mathf.Abs(x - rx) <= Mathf.Abs(z - rz);
            float centre = alongZ ? rx : rz, across = alongZ ? x : z, along = alongZ ? z : x;
            float side = across >= centre ? 1f : -1f;
            int kerbLane = SwingRoads.LaneCount(alongZ) - 1;
            float lane = centre + side * SwingRoads.LaneCentre(alongZ, kerbLane);
            // Traffic keeps to its side: the lane on this side runs this way.
            float dir = side * SwingRoads.LaneSide(alongZ);

            // The block the spot is in lies between two crossing roads, each its half width wide.
            float cell = alongZ ? cz : cx, crossHalf = SwingRoads.HalfWidth(!alongZ);
            float c0 = (Mathf.Floor(along / cell - 0.5f) + 0.5f) * cell;
            float lo = c0 + crossHalf, hi = c0 + cell - crossHalf;
            room = (hi - lo) / U;
            float keep = HalfCar * U;
            along = hi - lo > 2f * keep ? Mathf.Clamp(along, lo + keep, hi - keep) : (lo + hi) * 0.5f;

            float sx = alongZ ? lane : along, sz = alongZ ? along : lane;
            spot = new Vector3(sx / U, SwingCityBoxes.StreetSurfaceHeightAt(sx, sz) / U, sz / U);
            yaw = alongZ ? (dir > 0f ? 0f : 180f) : (dir > 0f ? 90f : 270f);
            // Off the kerb is from the kerb into the road, toward its centre.
            kerbNormal = alongZ ? new Vector3(-side, 0f, 0f) : new Vector3(0f, 0f, -side);
            return room > 2f * HalfCar && SwingRoads.Dry(sx, sz);
        }
    }
}
