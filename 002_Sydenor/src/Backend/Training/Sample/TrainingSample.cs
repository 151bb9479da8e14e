using System;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// One measured value of a device attribute, stamped with the clock time it was recorded at.
    /// </summary>
    public class TrainingSample
    {
        public TrainingSample(SydenorAttribute type, double value, TimeSpan timestamp)
        {
            Type = type;
            Value = value;
            Timestamp = timestamp;
        }

        public SydenorAttribute Type { get; }
        public double Value { get; }
        public TimeSpan Timestamp { get; }
    }
}
