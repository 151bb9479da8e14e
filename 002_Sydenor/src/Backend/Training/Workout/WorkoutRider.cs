using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Training.Workout
{
    /// <summary>
    /// The user's rider in a structured workout; WorkoutTime is how far (s) into the workout it is.
    /// </summary>
    public class WorkoutRider : RouteRider
    {
        public WorkoutRider(RiderSettings settings, ISampleSource source, int id, string username, double ftp,
            WorkoutDetail workout) : base(settings, source, id, username, ftp)
        {
            Workout = workout;
        }

        public WorkoutDetail Workout { get; }

        public double WorkoutTime => TrainingTime;

        /// <summary>What the workout asks for now, in its own unit and with the rider's effort
        /// multiplier; WorkoutTraining sets it each update, NaN without a power target.</summary>
        public double TargetValue { get; internal set; } = double.NaN;

        /// <summary>Best mean power (W) over any stretch of the given length; NaN when the ride is shorter.</summary>
        public double GetPeakPower(TimeSpan window) =>
            GetSamplesBuffer(SydenorAttribute.Power)?.PeakAverage((int)Math.Round(window.TotalSeconds)) ?? double.NaN;
    }
}
