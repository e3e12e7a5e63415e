using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Runs the vans: where they are, who rides them, and what they block. Source units.
    /// </summary>
    public sealed class SwingVanController : MonoBehaviour
    {
        static readonly List<SwingVan> _vans = new List<SwingVan>();

        /// <summary>Every van.</summary>
        public static IReadOnlyList<SwingVan> AllVans => _vans;

        /// <summary>The van o rides or belongs to, or null.</summary>
        public static SwingVan VanOf(SwingOpponent o)
        {
            foreach (SwingVan v in _vans) if (v.passengers.Contains(o)) return v;
            return null;
        }

        /// <summary>True when a van's body is solid at x, y, z, with pad to spare.</summary>
        public static bool VanSolidAt(float x, float y, float z, float pad) => throw new System.NotImplementedException("gap");

        /// <summary>The gap ahead of car in its lane, narrowed to the nearest van in the way.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car car, float gap) => throw new System.NotImplementedException("gap");

        /// <summary>The car shell of a van near x, z within reach, or null.</summary>
        public static SwingTraffic.Car ShellNear(float x, float z, float reach) => throw new System.NotImplementedException("gap");

        /// <summary>Splashes blood on a van's body near at along dir (metres).</summary>
        public static void Spatter(Vector3 at, Vector3 dir) => throw new System.NotImplementedException("gap");
    }
}
