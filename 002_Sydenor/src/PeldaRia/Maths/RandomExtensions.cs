using System;

namespace PeldaRia.Maths
{
    public static class RandomExtensions
    {
        /// <summary>A uniformly distributed number from min (inclusive) to max (exclusive).</summary>
        public static double NextDouble(this Random random, double min, double max)
        {
            return min + random.NextDouble() * (max - min);
        }
    }
}
