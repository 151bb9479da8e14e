using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Workout.ControlWorkout
{
    /// <summary>
    /// The user sets the trainer's power (W) and changes it during the ride.
    /// </summary>
    public class PowerControlWorkoutTraining : FreeRideTraining
    {
        public PowerControlWorkoutTraining(FreeRideRider rider, RouteDetail routeData, float targetValue, Guid trainingSessionId)
            : base(rider, routeData, trainingSessionId, ActivityTrainingType.PowerControlWorkout)
        {
            TargetValue = targetValue;
        }

        public float TargetValue
        {
            get => (float)TargetPower;
            set => TargetPower = value;
        }
    }

    /// <summary>
    /// The user sets the slope (a fraction, 0.05 is 5 %) the trainer simulates, whatever the route.
    /// </summary>
    public class SlopeControlWorkoutTraining : FreeRideTraining
    {
        public SlopeControlWorkoutTraining(FreeRideRider rider, RouteDetail routeData, float targetValue, Guid trainingSessionId)
            : base(rider, routeData, trainingSessionId, ActivityTrainingType.SlopeControlWorkout)
        {
            TargetValue = targetValue;
        }

        public float TargetValue { get; set; }

        protected override bool UpdateResistanceCycling(ResistanceController controller) =>
            controller.SetTargetSlope(MainRider.PhysicalModel, TargetValue, 0);
    }
}
