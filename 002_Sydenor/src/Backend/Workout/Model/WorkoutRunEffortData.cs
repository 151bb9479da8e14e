/*
 * Collects the power, heart rate and distance samples of one workout run, together with a list of
 * interval skips that starts empty in both constructors.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutRunEffortData
    {
        public List<double> PowerSamples { get; }
        public List<double> HeartRateSamples { get; }
        public List<double> DistanceSamples { get; }
        public List<WorkoutIntervalSkip> Skips { get; }

        public WorkoutRunEffortData(RealRider rider)
        {
            // These take the rider's buffer sample lists as they are, so a missing buffer leaves
            // that property null, unlike with the other constructor.
            PowerSamples = rider.PowerBuffer?.Samples;
            DistanceSamples = rider.DistanceBuffer?.Samples;
            HeartRateSamples = rider.GetSamplesBuffer(SydenorAttribute.HeartRate)?.Samples;
            Skips = new List<WorkoutIntervalSkip>();
        }

        public WorkoutRunEffortData(
            List<double> powerSamples,
            List<double> heartRateSamples,
            List<double> distanceSamples = null)
        {
            // Null inputs become empty lists, so this constructor never leaves a sample list null.
            PowerSamples = powerSamples ?? new List<double>();
            HeartRateSamples = heartRateSamples ?? new List<double>();
            DistanceSamples = distanceSamples ?? new List<double>();
            Skips = new List<WorkoutIntervalSkip>();
        }
    }
}
