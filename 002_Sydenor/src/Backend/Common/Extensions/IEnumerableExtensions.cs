/*
 * Computes a weighted average of projected float values and throws when the weights sum to zero;
 * the OrDefault variant returns 0 instead.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Common.Extensions
{
    public static class IEnumerableExtensions
    {
        public static float WeightedAverage<T>(this IEnumerable<T> enumerable, Func<T, float> value, Func<T, float> weight)
        {
            float sumValue = 0.0f;
            float sumWeights = 0.0f;
            // E.g. values 10 and 20 with weights 1 and 3 give (10·1 + 20·3) / 4 = 17.5; the weight
            // delegate runs twice per item.
            foreach (var t in enumerable)
            {
                sumValue += value(t) * weight(t);
                sumWeights += weight(t);
            }
            
            // An empty sequence reaches this throw, and so do weights that cancel out, such as 2
            // and -2.
            if (sumWeights == 0.0f)
            {
                throw new DivideByZeroException($"Weighted average of {enumerable} cannot be computed, sum of weights is zero.");
            }
            
            return sumValue / sumWeights;
        }
        
        public static float WeightedAverageOrDefault<T>(this IEnumerable<T> enumerable, Func<T, float> value, Func<T, float> weight)
        {
            try
            {
                return enumerable.WeightedAverage(value, weight);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }
    }
}
