/*
 * Contract for a series' average and its count of counted samples, which can be recomputed from a
 * list of values with chosen filters.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Activity.Model
{
    public interface ITimeseriesStats
    {
        double Avg { get; }

        int ValidCount { get; }

        void RecalculateStats(IReadOnlyList<double> values, bool includeZeros, bool skipNaN);
    }
}
