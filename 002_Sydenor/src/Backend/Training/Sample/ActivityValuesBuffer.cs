using System.Collections.Generic;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// The samples of one attribute over the whole activity, one a second, and their running
    /// stats. A NaN sample (no reading) keeps its place in Samples but counts in no stat.
    /// </summary>
    public class ActivityValuesBuffer
    {
        private readonly List<double> samples = new();
        private readonly Dictionary<ValuesBufferStatsTimeSpan, int> movingAverageStarts = new();
        private double sum;

        public List<double> Samples => samples;
        public int Count { get; private set; }
        public int ValidCount => Count;
        public double Average => Count == 0 ? double.NaN : sum / Count;
        public double Maximum { get; private set; } = double.NaN;

        /// <summary>The best average over any window of the given number of samples (seconds).</summary>
        public double PeakAverage(int window) => PeakAverage(samples, window);

        /// <summary>
        /// The best average over any run of window samples, a missing (NaN) sample counting as 0;
        /// NaN when there are fewer samples than the window.
        /// </summary>
        public static double PeakAverage(IReadOnlyList<double> values, int window)
        {
            if (window <= 0 || values == null || values.Count < window)
                return double.NaN;
            double sum = 0, best = double.MinValue;
            for (var i = 0; i < values.Count; i++)
            {
                sum += double.IsNaN(values[i]) ? 0 : values[i];
                if (i >= window)
                    sum -= double.IsNaN(values[i - window]) ? 0 : values[i - window];
                if (i >= window - 1)
                    best = System.Math.Max(best, sum / window);
            }
            return best;
        }

        /// <summary>
        /// The average of the valid samples among the last timeSpan seconds (fewer at the start or
        /// after a reset); NaN when none of them is valid.
        /// </summary>
        public double GetMovingAverage(ValuesBufferStatsTimeSpan timeSpan)
        {
            double sum = 0;
            var count = 0;
            movingAverageStarts.TryGetValue(timeSpan, out var start);
            for (var i = System.Math.Max(start, samples.Count - (int)timeSpan); i < samples.Count; i++)
            {
                if (double.IsNaN(samples[i]))
                    continue;
                sum += samples[i];
                count++;
            }
            return count == 0 ? double.NaN : sum / count;
        }

        /// <summary>
        /// The moving averages whose window (s) the predicate picks count only samples added from
        /// now on.
        /// </summary>
        public void ResetMovingAverageStats(System.Func<int, bool> window)
        {
            foreach (ValuesBufferStatsTimeSpan timeSpan in System.Enum.GetValues(typeof(ValuesBufferStatsTimeSpan)))
                if (window((int)timeSpan))
                    movingAverageStarts[timeSpan] = samples.Count;
        }

        public void Add(double value)
        {
            samples.Add(value);
            if (double.IsNaN(value))
                return;
            sum += value;
            Count++;
            Maximum = double.IsNaN(Maximum) ? value : System.Math.Max(Maximum, value);
        }
    }
}
