using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Workout.ControlWorkout;

namespace Sydenor.Backend.Training.FreeRide
{
    /// <summary>
    /// The user's rider outside a route ride: a warm-up, a cool-down or a free-style or control
    /// workout, ridden on the route shown behind it.
    /// </summary>
    public class FreeRideRider : RouteRider
    {
        public FreeRideRider(RiderSettings settings, ISampleSource source, int id, string username, double ftp,
            bool isWarmupOrCooldownRider = false, ControlWorkoutType? controlWorkoutType = null)
            : base(settings, source, id, username, ftp)
        {
            IsWarmupOrCooldownRider = isWarmupOrCooldownRider;
            ControlWorkoutType = controlWorkoutType;
        }

        public bool IsWarmupOrCooldownRider { get; }
        public ControlWorkoutType? ControlWorkoutType { get; }
    }
}
