using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.TrainingPlan.Content
{
    /// <summary>
    /// The workouts of one plan block carried in a content address; equal when the same workouts
    /// are listed in the same order with the same finished flags.
    /// </summary>
    public readonly struct TrainingPlanBlockWorkoutsAddressParameter : IEquatable<TrainingPlanBlockWorkoutsAddressParameter>
    {
        public TrainingPlanBlockWorkoutsAddressParameter(IReadOnlyList<TrainingPlanWorkoutPairAddressParameter> workouts)
        {
            Workouts = workouts ?? Array.Empty<TrainingPlanWorkoutPairAddressParameter>();
        }

        public IReadOnlyList<TrainingPlanWorkoutPairAddressParameter> Workouts { get; }

        public bool Equals(TrainingPlanBlockWorkoutsAddressParameter other) =>
            (Workouts ?? Array.Empty<TrainingPlanWorkoutPairAddressParameter>())
            .SequenceEqual(other.Workouts ?? Array.Empty<TrainingPlanWorkoutPairAddressParameter>());

        public override bool Equals(object obj) => obj is TrainingPlanBlockWorkoutsAddressParameter other && Equals(other);

        public override int GetHashCode() =>
            Workouts?.Aggregate(17, (hash, w) => hash * 31 + w.GetHashCode()) ?? 0;
    }

    public readonly record struct TrainingPlanWorkoutPairAddressParameter(int WorkoutId, bool Finished);
}
