using System.Collections.Generic;

namespace Assets.Farm.Scripts.Helper
{
    public static class ArithmeticHelper
    {
        /// <summary>
        /// A random float between min and max (both inclusive), from the engine's random source.
        /// </summary>
        public static float Rand(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// m different random numbers from 0 to n - 1, in random order. When m is larger than n,
        /// all n numbers are returned.
        /// </summary>
        public static List<int> RandomMFromN(int n, int m)
        {
            var pool = new List<int>(n);
            for (int i = 0; i < n; i++)
            {
                pool.Add(i);
            }
            int count = m < n ? m : n;
            var result = new List<int>(count);
            for (int i = 0; i < count; i++)
            {
                int pick = UnityEngine.Random.Range(i, n);
                int value = pool[pick];
                pool[pick] = pool[i];
                pool[i] = value;
                result.Add(value);
            }
            return result;
        }
    }
}
