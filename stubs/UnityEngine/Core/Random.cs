// Stand-in for UnityEngine.Random: a seeded xorshift generator with the engine's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// The struct has the engine's name, but nothing in this stub exposes it for reading or
        /// restoring, unlike Unity's Random.state property.
        /// </summary>
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State state = Seeded(Environment.TickCount);


        static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }

        public static void InitState(int seed) => state = Seeded(seed);

        static uint Next()
        {
            var t = state.s0 ^ (state.s0 << 11);
            state.s0 = state.s1;
            state.s1 = state.s2;
            state.s2 = state.s3;
            state.s3 = state.s3 ^ (state.s3 >> 19) ^ t ^ (t >> 8);
            return state.s3;
        }

        // In [0, 1], both ends included as the engine's is.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            var span = (long)maxExclusive - minInclusive;
            var r = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + r : minInclusive - r);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = Range(0f, Mathf.PI * 2f);
                var r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                var z = Range(-1f, 1f);
                var angle = Range(0f, Mathf.PI * 2f);
                var r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
