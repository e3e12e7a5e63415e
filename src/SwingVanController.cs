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

        /// <summary>Keeps a van in the city's list.</summary>
        public static void Add(SwingVan van)
        {
            if (van != null && !_vans.Contains(van)) _vans.Add(van);
        }

        /// <summary>The van o rides or belongs to, or null.</summary>
        public static SwingVan VanOf(SwingOpponent o)
        {
            foreach (SwingVan v in _vans) if (v.passengers.Contains(o)) return v;
            return null;
        }

        /// <summary>True when a van's body is solid at x, y, z, with pad to spare.</summary>
        public static bool VanSolidAt(float x, float y, float z, float pad)
        {
            foreach (SwingVan v in _vans)
            {
                if (v == null || !v.initialized || v.root == null) continue;
                // Solid from its wheels to its roof, pad to spare either way.
                if (y < v.pos.y - pad || y > v.pos.y + v.BoxTop + pad) continue;
                if (v.Holds(x, z, pad)) return true;
            }
            return false;
        }

        /// <summary>The gap ahead of car in its lane, narrowed to the nearest van in the way.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car car, float gap)
        {
            if (car == null) return gap;
            foreach (SwingVan v in _vans)
            {
                // A van running as the car itself, or gone, is not in its own way.
                if (v == null || !v.initialized || v.root == null || v.Shell == car) continue;
                float across = (car.alongZ ? v.pos.x : v.pos.z) - car.lane;
                float reach = Mathf.Max(v.BoxHalfW, v.BoxHalfL);
                if (Mathf.Abs(across) > reach + car.kind.w * 0.5f) continue;
                // Bumper to bumper: its near end against the car's nose.
                float ahead = ((car.alongZ ? v.pos.z : v.pos.x) - car.pos) * car.dir - reach - car.kind.l * 0.5f;
                if (ahead > -SwingTraffic.CarL && ahead < gap) gap = ahead;
            }
            return gap;
        }

        /// <summary>The car shell of a van near x, z within reach, or null.</summary>
        public static SwingTraffic.Car ShellNear(float x, float z, float reach)
        {
            SwingTraffic.Car best = null;
            float bestSq = float.MaxValue;
            foreach (SwingVan v in _vans)
            {
                if (v == null || v.Shell == null || v.root == null) continue;
                float dx = v.pos.x - x, dz = v.pos.z - z;
                float sq = dx * dx + dz * dz;
                float r = reach + Mathf.Max(v.BoxHalfW, v.BoxHalfL);
                if (sq < r * r && sq < bestSq) { bestSq = sq; best = v.Shell; }
            }
            return best;
        }

        /// <summary>Splashes blood on a van's body near at along dir (metres).</summary>
        public static void Spatter(Vector3 at, Vector3 dir)
        {
            const float U = 6.76f;
            foreach (SwingVan v in _vans)
            {
                if (v == null || v.root == null || !v.Holds(at.x * U, at.z * U, 4f)) continue;
                // The van is a car shell like the traffic's, so its gore is kept as theirs is.
                if (v.Shell != null) SwingTrafficOccupants.Spatter(v.Shell, at, dir);
                return;
            }
        }
    }
}
