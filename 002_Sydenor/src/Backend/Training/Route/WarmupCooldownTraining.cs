using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.Route
{
    /// <summary>The ride before a race or an event.</summary>
    public class WarmupTraining : FreeRideTraining
    {
        public WarmupTraining(FreeRideRider rider, RouteDetail routeData, Guid trainingSessionId)
            : base(rider, routeData, trainingSessionId)
        {
        }
    }

    /// <summary>The easy ride after a race or an event.</summary>
    public class CooldownTraining : FreeRideTraining
    {
        public CooldownTraining(FreeRideRider rider, RouteDetail routeData, Guid trainingSessionId)
            : base(rider, routeData, trainingSessionId)
        {
        }
    }
}
