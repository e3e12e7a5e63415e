using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Lights that a round can put out: the bulbs along its path go dark.</summary>
    public static class SwingBlackout
    {
        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;
        /// <summary>How near a bulb's middle a round of hole 1 must pass to break it, metres.</summary>
        const float BulbRadius = 0.25f;

        /// <summary>Puts out the lights a round from a to b (metres) passes through.</summary>
        public static void ShootAlong(Vector3 a, Vector3 b, float hole)
        {
            float r = BulbRadius * Mathf.Max(0.5f, hole);
            Vector3 lo = Vector3.Min(a, b) - Vector3.one * r, hi = Vector3.Max(a, b) + Vector3.one * r;
            for (int i = 0; i < SwingStreetLamps.BulbCount; i++)
            {
                if (!SwingStreetLamps.Lit(i)) continue;
                Vector3 p = SwingStreetLamps.BulbAt(i) / U;
                if (p.x < lo.x || p.x > hi.x || p.y < lo.y || p.y > hi.y || p.z < lo.z || p.z > hi.z) continue;
                if (SegmentDistance(a, b, p) > r) continue;
                SwingStreetLamps.SetDark(i, true);
                SwingSfx.BulletImpact(p, SwingSfx.Surface.Glass);
                Debug.Log("[SWING] a round puts out street lamp " + i);
            }
            for (int i = SwingLamp.All.Count - 1; i >= 0; i--)
            {
                var l = SwingLamp.All[i];
                if (l == null || l.bulb == null || !l.bulb.enabled) continue;
                if (SegmentDistance(a, b, l.Top) > r) continue;
                l.Set(false);
                SwingSfx.BulletImpact(l.Top, SwingSfx.Surface.Glass);
            }
        }

        /// <summary>How far p lies from the segment a to b.</summary>
        static float SegmentDistance(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            float t = l2 > 1e-8f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2) : 0f;
            return Vector3.Distance(a + ab * t, p);
        }
    }
}
