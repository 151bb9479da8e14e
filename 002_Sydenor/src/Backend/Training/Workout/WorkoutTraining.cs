/*
 * Everything here follows from the rider's workout time. That time picks the current interval, and
 * TargetPower turns it into watts. Update runs the base update first, then writes the target back
 * onto the rider in the workout's units and checks for completion. UpdateResistanceCycling then
 * chooses between holding power and setting a slope.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Training.Workout.FtpTest;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// A structured workout: a list of intervals, each with a target. In ERG mode the trainer holds
    /// the current interval's power (a ramp moves from its start to its end value), scaled by
    /// EffortMultiplicator; slope and free-ride intervals, FTP tests and the other control modes
    /// let the trainer simulate a slope. TrainingCompleted fires once when the workout's time is
    /// ridden.
    /// </summary>
    public class WorkoutTraining : BaseRouteTraining<WorkoutRider>
    {
        /// <summary>
        /// Set once and never cleared, so TrainingCompleted fires at most once for each instance.
        /// </summary>
        private bool completed;

        public WorkoutTraining(WorkoutRider rider, RouteDetail routeData, Guid trainingSessionId,
            ActivityTrainingType trainingType = ActivityTrainingType.Workout)
            : base(routeData, rider, trainingSessionId, trainingType)
        {
        }

        public event EventHandler TrainingCompleted;

        public WorkoutDetail Workout => MainRider.Workout;
        public List<WorkoutSegment> Intervals => Workout.Intervals;
        public double WorkoutTime => MainRider.WorkoutTime;
        public int CurrentIntervalIndex => Workout.GetIntervalIndex(WorkoutTime);
        /// <summary>
        /// Indexes Intervals directly, so the list must not be empty; Update checks Count before
        /// reading TargetPower.
        /// </summary>
        public WorkoutSegment CurrentInterval => Intervals[CurrentIntervalIndex];
        public WorkoutSegment PreviousInterval => CurrentIntervalIndex > 0 ? Intervals[CurrentIntervalIndex - 1] : null;
        public ResistanceControlMode ClassicWorkoutControlMode { get; set; } = ResistanceControlMode.ErgMode;
        public double EffortMultiplicator { get; set; } = 1;
        public WorkoutFtpTestResult FtpTestResult { get; set; }
        public ValvoLiaAthlete ValvoLiaAthlete { get; set; }

        public bool IsErgSwitchEnabled => !Workout.IsFtpTest && IsPowerInterval(CurrentInterval);

        /// <summary>The power (W) the current interval asks for now; NaN when it sets no power.</summary>
        public double TargetPower
        {
            get
            {
                var interval = CurrentInterval;
                if (!IsPowerInterval(interval))
                {
                    return double.NaN;
                }
                // A ramp is interpolated over the interval's elapsed share: start 100, end 200,
                // duration 60 and 15 s in gives 100 + 100 × 0.25 = 125. The clamp keeps the value
                // between the start and end values, and a zero-length ramp uses PrimaryValue
                // instead of dividing by zero.
                var value = interval.IntervalType == IntervalType.Ramp && interval.Duration > 0
                    ? interval.PrimaryStartValue + (interval.PrimaryEndValue - interval.PrimaryStartValue) *
                      Math.Clamp((WorkoutTime - IntervalStartTime(CurrentIntervalIndex)) / interval.Duration, 0, 1)
                    : interval.PrimaryValue;
                // The multiplier applies after the conversion to watts, so 1.1 on 200 W gives 220
                // W.
                return interval.PrimaryType.ConvertWorkoutUnitsToWatts(value, MainRider.Weight, MainRider.Ftp) * EffortMultiplicator;
            }
        }

        public override void Update()
        {
            base.Update();
            // Converted with the workout's overall segment type, not the current interval's, so
            // TargetValue's unit is the same for the whole ride.
            MainRider.TargetValue = Intervals.Count > 0
                ? Workout.WorkoutSegmentsType.ConvertWattsToWorkoutUnits(TargetPower, MainRider.Weight, MainRider.Ftp)
                : double.NaN;
            // IsRunning keeps the completion check from firing while the timer is not running.
            if (!completed && IsRunning && WorkoutTime >= Workout.Duration)
            {
                completed = true;
                TrainingCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            var interval = CurrentInterval;
            // Power is held only when every condition holds; otherwise control falls through to
            // the slope below.
            if (IsRunning && ClassicWorkoutControlMode == ResistanceControlMode.ErgMode && !Workout.IsFtpTest
                && IsPowerInterval(interval))
            {
                return controller.SetTargetPower(TargetPower * RampProgress);
            }
            // Slope intervals store percent, so 4 becomes 0.04. Other non-power intervals follow
            // the rider's current route slope.
            var slope = interval.PrimaryType == SegmentType.Slope ? interval.PrimaryValue / 100d
                : interval.IntervalType == IntervalType.FreeRide ? interval.FreeRideSegmentSlopePercent / 100d
                : MainRider.Slope;
            return controller.SetTargetSlope(MainRider.PhysicalModel, slope, 0);
        }

        /// <summary>
        /// A free-ride interval never counts as a power interval, whatever its primary type.
        /// </summary>
        private static bool IsPowerInterval(WorkoutSegment interval) =>
            interval.IntervalType != IntervalType.FreeRide &&
            interval.PrimaryType is SegmentType.Power or SegmentType.PowerWeight or SegmentType.Ftp;

        /// <summary>
        /// Sums the durations of the intervals before index: with durations 300 and 600, index 2
        /// starts at 900.
        /// </summary>
        private double IntervalStartTime(int index)
        {
            double start = 0;
            for (var i = 0; i < index; i++)
            {
                start += Intervals[i].Duration;
            }
            return start;
        }

        /// <summary>
        /// The workout's segment durations count metres rather than seconds.
        /// </summary>
        public bool IsDistanceWorkout => Workout.DurationType is ArApp.Bff.Model.Response.DurationContractType.Distance
            or ArApp.Bff.Model.Response.DurationContractType.DISTANCE;
    }
}
