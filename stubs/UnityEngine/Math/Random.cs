// Stand-in for the Unity engine (headless): Random, a xorshift128 generator that InitState seeds.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State _s = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }

        /// <summary>Starts the sequence over from seed: the same seed gives the same numbers.</summary>
        public static void InitState(int seed) { _s = Seeded(seed); }
        public static State state { get => _s; set => _s = value; }

        static uint Next()
        {
            uint t = _s.s0 ^ (_s.s0 << 11);
            _s.s0 = _s.s1; _s.s1 = _s.s2; _s.s2 = _s.s3;
            _s.s3 = _s.s3 ^ (_s.s3 >> 19) ^ t ^ (t >> 8);
            return _s.s3;
        }

        /// <summary>0..1, both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        /// <summary>min..max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>min up to but not including max (min when they are equal).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            long pick = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + pick : minInclusive - pick);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = insideUnitSphere;
                    float m = p.sqrMagnitude;
                    if (m > 1e-4f) return p / (float)Math.Sqrt(m);
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
