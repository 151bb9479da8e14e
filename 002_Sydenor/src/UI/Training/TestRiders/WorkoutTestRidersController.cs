/*
 * Binds the test-rider base class to workout trainings, reading the route and main rider from a
 * WorkoutTraining and forwarding rider addition and removal to it.
 */
using Sydenor.Backend.Training;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User.Settings;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using NLog;

namespace Sydenor.UI.Training.TestRiders
{
    public class WorkoutTestRidersController : BaseTestRidersController
    {
        public WorkoutTestRidersController(ITraining training, UserSettingsDataLocal userSettings) 
            : base(training, userSettings)
        {
        }

        /// <summary>
        /// Yields null for non-workout trainings, and then no riders are created. BikeModel is not
        /// overridden here, so riders use the default road model.
        /// </summary>
        private WorkoutTraining Training => training as WorkoutTraining;

        protected override BaseRouteRider MainRider => Training?.MainRider;

        protected override Trajectory Route => Training?.Route;

        protected override IRouteMaxSpeed RouteMaxSpeed => Training?.MainRider?.RouteMaxSpeed;

        protected override void AddRider(TestRider rider)
        {
            Training.AddTestRider(rider);
        }

        protected override void RemoveRider(int riderId)
        {
            Training.RemoveTestRider(riderId);
        }
    }
} 
