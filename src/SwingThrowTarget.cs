using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Where a body he throws goes: the best target ahead, and the lift that lands it there.
    /// Source units.
    /// </summary>
    public static class SwingThrowTarget
    {
        /// <summary>True when there is a target ahead of x, z along fx, fz (other than exclude); at is where.</summary>
        public static bool Best(float x, float z, float fx, float fz, object exclude, out Vector3 at)
        {
            at = default;
            Vector3 pick = default;
            float fn = Mathf.Sqrt(fx * fx + fz * fz);
            if (fn < 1e-5f) return false;
            fx /= fn; fz /= fn;
            float best = float.NegativeInfinity;
            bool found = false;
            // Scores a chest: it must lie ahead within the cone and the reach; the nearer the line
            // and the nearer him, the better.
            void Consider(Vector3 chest, object who)
            {
                if (who == exclude) return;
                float dx = chest.x - x, dz = chest.z - z;
                float d = Mathf.Sqrt(dx * dx + dz * dz);
                if (d < MinReach || d > Reach) return;
                float facing = (dx * fx + dz * fz) / d;
                if (facing < Cone) return;
                float score = facing * 2f + (1f - d / Reach);
                if (score <= best) return;
                best = score;
                pick = chest;
                found = true;
            }
            var director = Object.FindAnyObjectByType<SwingOpponentDirector>();
            var opps = director ? director.Opponents : null;
            if (opps != null)
                foreach (var o in opps)
                {
                    if (o == null || o.Dead || o.populationDisabled || o.vanPassenger || o.corpseRemoved || o.N == null || o.N.Length < 2) continue;
                    Consider(o.N[1].pos, o);
                }
            var rival = Object.FindAnyObjectByType<SwingRival>();
            if (rival != null && !rival.Defeated) Consider(rival.ChestPos, rival);
            at = pick;
            return found;
        }

        /// <summary>How far a thrown body may be sent onto a target (source units, 4 to 60 m), and the
        /// cosine of the cone ahead it must lie in (about 35 degrees).</summary>
        const float MinReach = 4f * 6.76f, Reach = 60f * 6.76f, Cone = 0.82f;

        /// <summary>The upward speed that carries a body thrown from from at flat speed to land
        /// at to under gravity, held to min..max.</summary>
        public static float BallisticLift(Vector3 from, Vector3 to, float speed, float gravity, float min, float max)
        {
            float flat = new Vector2(to.x - from.x, to.z - from.z).magnitude;
            float t = flat / Mathf.Max(0.0001f, speed);
            if (t < 0.0001f) return Mathf.Clamp(0f, min, max);
            return Mathf.Clamp((to.y - from.y + 0.5f * gravity * t * t) / t, min, max);
        }
    }
}
