using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The free-run course: the alley block, the brook and the construction site, and the leg
    /// that runs through Central Park.
    /// </summary>
    public static class SwingAlleyCourse
    {
        /// <summary>True once the course's block is built in this city.</summary>
        public static bool BlockBuilt { get; private set; }
        /// <summary>Where the course mission starts, in metres.</summary>
        public static Vector3 MissionStart { get; private set; }
        /// <summary>The construction site's position, or null when there is none.</summary>
        public static Vector3? ConstructionSite { get; private set; }

        static bool _parkLeg;

        /// <summary>True when p (metres) stands in the brook's water.</summary>
        public static bool InBrook(Vector3 p)
        {
            if (!BlockBuilt) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>True where the park must keep clear for the course's leg (source units).</summary>
        public static bool ParkKeepClear(float x, float z)
        {
            if (!_parkLeg) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Lays out the course's leg through the park's bounds (source units).</summary>
        /// <remarks>The leg runs only where the course's block stands in this city; until then the
        /// park keeps nothing clear for it.</remarks>
        public static void PlanParkLeg(float x0, float x1, float z0, float z1, float top, float cellX, float sidewalkX)
        {
            _parkLeg = BlockBuilt;
        }
    }
}
