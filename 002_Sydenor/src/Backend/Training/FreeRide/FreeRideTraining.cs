using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Training.FreeRide
{
    /// <summary>
    /// A ride without a goal on a route: the trainer follows the slope under the rider (a small
    /// fixed slope while paused), or holds TargetPower when one is set.
    /// </summary>
    public class FreeRideTraining : BaseRouteTraining<FreeRideRider>
    {
        private const double PauseTargetSlope = 0.005;

        public FreeRideTraining(FreeRideRider rider, RouteDetail routeData, Guid trainingSessionId,
            ActivityTrainingType trainingType = ActivityTrainingType.FreeRide)
            : base(routeData, rider, trainingSessionId, trainingType)
        {
        }

        /// <summary>Power (W) the trainer holds in ERG mode; 0 lets the route's slope set it.</summary>
        public double TargetPower { get; set; }

        protected override bool UpdateResistanceCycling(ResistanceController controller) =>
            TargetPower > 0 && IsRunning
                ? controller.SetTargetPower(TargetPower)
                : controller.SetTargetSlope(MainRider.PhysicalModel, IsRunning ? MainRider.Slope : PauseTargetSlope, 0);
    }
}
