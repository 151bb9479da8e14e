using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// A sample is usable while its value is a finite number and it is not older than MaxAge.
    /// </summary>
    public static class TrainingSampleValidator
    {
        public static readonly TimeSpan MaxAge = TimeSpan.FromSeconds(5);

        public static bool IsValid(this TrainingSample sample) => IsValid(sample, Clock.Now);

        public static bool IsValid(TrainingSample sample, TimeSpan now)
        {
            return sample != null && !double.IsNaN(sample.Value) && !double.IsInfinity(sample.Value) &&
                now - sample.Timestamp <= MaxAge;
        }
    }
}
