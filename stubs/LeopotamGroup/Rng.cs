// Stand-in for LeopotamGroup's Rng (LeopotamGroup.Common), written for this project.
using System;

namespace LeopotamGroup.Common {
    /// <summary>Shared seeded random numbers.</summary>
    public static class Rng {
        const int Steps = 1 << 24;
        static Random _random = new Random ();

        /// <summary>Restarts the sequence from a seed.</summary>
        public static void SetSeedStatic (ulong seed) {
            _random = new Random (unchecked ((int) seed ^ (int) (seed >> 32)));
        }

        /// <summary>A number in 0..1 (1 only when includeOne).</summary>
        public static float GetFloatStatic (bool includeOne = false) {
            return _random.Next (includeOne ? Steps + 1 : Steps) / (float) Steps;
        }

        /// <summary>A number in 0..max-1.</summary>
        public static int GetInt32Static (int max) {
            return _random.Next (max);
        }
    }
}
