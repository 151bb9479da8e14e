/*
 * Keeps the average and the number of counted samples for one attribute. Both are first taken from
 * a values buffer and can later be recomputed from a raw list with chosen filters.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// Summary values of one recorded series; NaN average when no sample counts.
    /// </summary>
    public class TimeseriesStats : ITimeseriesStats
    {
        public SydenorAttribute Attribute { get; }
        public double Avg { get; private set; }
        public int ValidCount { get; private set; }

        public TimeseriesStats(SydenorAttribute attribute, ActivityValuesBuffer buffer)
        {
            Attribute = attribute;
            Avg = buffer.Average;
            ValidCount = buffer.ValidCount;
        }

        public void RecalculateStats(IReadOnlyList<double> values, bool includeZeros, bool skipNaN)
        {
            double sum = 0;
            int count = 0;
            foreach (double value in values)
            {
                // Example: for values {0, NaN, 4} with includeZeros false and skipNaN true, only 4
                // counts, so Avg is 4 and ValidCount is 1. With skipNaN false, the NaN is summed
                // and Avg becomes NaN.
                if ((skipNaN && double.IsNaN(value)) || (!includeZeros && value == 0))
                    continue;
                sum += value;
                count++;
            }

            ValidCount = count;
            // An empty list, or one where every value is filtered out, gives ValidCount 0 and Avg
            // NaN rather than zero.
            Avg = count == 0 ? double.NaN : sum / count;
        }
    }
}
