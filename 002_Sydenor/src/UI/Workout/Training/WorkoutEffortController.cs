/*
 * Keeps the rider's effort multiplier and interval skips on the shared WorkoutTraining object and
 * sends a scaled copy of the workout after every change. The resistance methods go through
 * SetMultiplicator, which clamps and rounds the value, and the skip methods go through SkipTo,
 * which shortens intervals in place. Both end in RaiseModified. Skips collect in a private list
 * that EffortData copies on each read.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// The rider's changes to a running workout: the effort multiplier (in steps between the
    /// limits) and skipped intervals. A skip ends the current interval at the present workout
    /// time and is recorded for the effort data. OnWorkoutModified hands on the workout with the
    /// multiplier applied to its power targets.
    /// </summary>
    public class WorkoutEffortController
    {
        public const double MultiplicatorStep = 0.05;
        public const double MinMultiplicator = 0.5;
        public const double MaxMultiplicator = 1.5;

        private readonly WorkoutTraining training;
        private readonly List<WorkoutIntervalSkip> skips = new List<WorkoutIntervalSkip>();

        public event Action<WorkoutDetail> OnWorkoutModified;

        public WorkoutEffortController(WorkoutTraining training)
        {
            this.training = training;
        }

        /// <summary>
        /// The tolerance lets a value that has been clamped and rounded count as being at the limit
        /// even with double error. For example, ten decreases from 1.0 reach 0.5.
        /// </summary>
        public bool MultiplicatorAtMinimum => training.EffortMultiplicator <= MinMultiplicator + 1e-6;
        public bool MultiplicatorAtMaximum => training.EffortMultiplicator >= MaxMultiplicator - 1e-6;

        public WorkoutRunEffortData EffortData
        {
            get
            {
                // A new object is built on every read, so it holds only the skips made so far.
                // Later skips do not reach an object that was read earlier.
                var data = new WorkoutRunEffortData(training.MainRider);
                data.Skips.AddRange(skips);
                return data;
            }
        }

        public void IncreaseResistance() => SetMultiplicator(training.EffortMultiplicator + MultiplicatorStep);

        public void DecreaseResistance() => SetMultiplicator(training.EffortMultiplicator - MultiplicatorStep);

        public void ResetResistance() => SetMultiplicator(1);

        public void SkipSegment()
        {
            // On the last interval this does nothing, because there is no next interval to reach.
            if (training.CurrentIntervalIndex < training.Intervals.Count - 1)
            {
                SkipTo(training.CurrentIntervalIndex + 1);
            }
        }

        /// <summary>
        /// When the rider is already on the last interval, SkipTo returns early because the target
        /// is not ahead of the current index.
        /// </summary>
        public void SkipToLastSegment() => SkipTo(training.Intervals.Count - 1);

        private void SkipTo(int targetIndex)
        {
            var index = training.CurrentIntervalIndex;
            if (targetIndex <= index)
            {
                return;
            }
            // The sum of the earlier durations is the workout time at which the current interval
            // began.
            double start = 0;
            for (var i = 0; i < index; i++)
            {
                start += training.Intervals[i].Duration;
            }
            // For example, with durations 300 and 600, index 1 and workout time 420: start is 300,
            // elapsed is 120 and skipped is 480. The current interval then ends at 120, which is
            // now.
            var elapsed = Math.Max(0, training.WorkoutTime - start);
            double skipped = training.Intervals[index].Duration - elapsed;
            training.Intervals[index].Duration = (float)elapsed;
            // Intervals between the current one and the target are set to zero length and their
            // time is added to skipped. The target interval itself keeps its duration and starts
            // at the present workout time.
            for (var i = index + 1; i < targetIndex; i++)
            {
                skipped += training.Intervals[i].Duration;
                training.Intervals[i].Duration = 0;
            }
            skips.Add(new WorkoutIntervalSkip { TrainingTime = training.Time, WorkoutTime = training.WorkoutTime, Duration = skipped });
            RaiseModified();
        }

        private void SetMultiplicator(double value)
        {
            // Rounding to two places removes the drift that repeated 0.05 steps add. At 1.5, an
            // increase gives 1.55, which clamps back to 1.5, so no event is raised.
            value = Math.Round(Math.Clamp(value, MinMultiplicator, MaxMultiplicator), 2);
            if (Math.Abs(value - training.EffortMultiplicator) < 1e-6)
            {
                return;
            }
            training.EffortMultiplicator = value;
            RaiseModified();
        }

        private void RaiseModified()
        {
            // Scaling a deep copy leaves training.Workout unscaled. Each event therefore applies
            // the current multiplier once and never compounds it.
            var workout = training.Workout.DeepCopy();
            foreach (var interval in workout.Intervals)
            {
                // Only power-based targets are scaled; other primary types keep their values.
                if (interval.PrimaryType is SegmentType.Power or SegmentType.PowerWeight or SegmentType.Ftp)
                {
                    interval.SetPrimaryValue((float)(interval.PrimaryValue * training.EffortMultiplicator));
                    // Start and end are scaled as well so that ramps keep their shape. For
                    // example, 100→200 at 1.1 becomes 110→220.
                    interval.SetPrimaryStartEndValue((float)(interval.PrimaryStartValue * training.EffortMultiplicator),
                        (float)(interval.PrimaryEndValue * training.EffortMultiplicator));
                }
            }
            OnWorkoutModified?.Invoke(workout);
        }
    }
}
