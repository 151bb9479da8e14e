/*
 * A free-ride training whose only difference here is that it passes
 * ActivityTrainingType.FreeWorkout to FreeRideTraining.
 */
using System;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.FreeRide;

namespace Sydenor.Backend.Training.FreeStyleWorkout
{
    public sealed class FreeStyleWorkoutTraining : FreeRideTraining
    {
        public FreeStyleWorkoutTraining(FreeRideRider rider, RouteDetail routeData, Guid trainingSessionId)
            : base(rider, routeData, trainingSessionId, ActivityTrainingType.FreeWorkout)
        {
        }
    }
}
