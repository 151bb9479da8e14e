/*
 * Immutable records for a lap, per-attribute sample stats and a pause, with times kept as offsets
 * into moving and elapsed time so durations are differences. A lap can snapshot each sample
 * buffer's average and count when it is created.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Training
{
    public class Lap
    {
        public string Name { get; }
        public double StartOffsetMovingTime { get; }
        public double StartOffsetElapsedTime { get; }
        public double EndOffsetMovingTime { get; }
        public double EndOffsetElapsedTime { get; }
        public double StartDistance { get; }
        public double EndDistance { get; }

        /// <summary>
        /// Example: moving offsets 100 and 400 give 300.
        /// </summary>
        public double MovingTime => EndOffsetMovingTime - StartOffsetMovingTime;
        public double ElapsedTime => EndOffsetElapsedTime - StartOffsetElapsedTime;
        public double Distance => EndDistance - StartDistance;

        /// <summary>
        /// Stays empty when no buffers are passed.
        /// </summary>
        public Dictionary<SydenorAttribute, ValueStats> StatsOnLapCreation { get; } = new();

        public Lap(string name, double startOffsetMovingTime, double startOffsetElapsedTime, 
            double endOffsetMovingTime, double endOffsetElapsedTime, double startDistance, double endDistance,
            Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers = null)
        {
            Name = name;
            StartOffsetMovingTime = startOffsetMovingTime;
            StartOffsetElapsedTime = startOffsetElapsedTime;
            EndOffsetMovingTime = endOffsetMovingTime;
            EndOffsetElapsedTime = endOffsetElapsedTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
            
            AddStats(samplesBuffers);
        }

        private void AddStats(Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers)
        {
            if (samplesBuffers == null)
            {
                return;
            }

            foreach(var (attribute, buffer) in samplesBuffers)
            {
                // Copies the average and count as they are now, so later samples don't change the
                // lap's stats.
                StatsOnLapCreation.Add(attribute, new ValueStats(attribute, buffer.Average, buffer.Count));
            }
        }
    }

    public class ValueStats
    {
        public SydenorAttribute Attribute { get; }
        public double Average { get; }
        public int SamplesCount { get; }
        
        public ValueStats(SydenorAttribute attribute, double average, int samplesCount)
        {
            Attribute = attribute;
            Average = average;
            SamplesCount = samplesCount;
        }
    }

    /// <summary>
    /// Created by BaseTraining.Resume: the offsets are where the pause began, and Duration is
    /// measured in total elapsed time.
    /// </summary>
    public class Pause
    {
        public double StartOffsetMovingTime { get; }
        public double StartOffsetElapsedTime { get; }
        public double Duration { get; }

        public Pause(double startOffsetMovingTime, double startOffsetElapsedTime, double duration)
        {
            StartOffsetMovingTime = startOffsetMovingTime;
            StartOffsetElapsedTime = startOffsetElapsedTime;
            Duration = duration;
        }
    }
}
