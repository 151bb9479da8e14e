/*
 * Binds the test-rider base class to route trainings. Route, main rider, bike model and maximum
 * speed are read from the training when it is a RouteTraining, and rider addition and removal are
 * forwarded to it.
 */
using Sydenor.Backend.Training;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Route.PerformanceTest;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User.Settings;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using NLog;

namespace Sydenor.UI.Training.TestRiders
{
    public class RouteTestRidersController : BaseTestRidersController
    {
        public RouteTestRidersController(ITraining training, UserSettingsDataLocal userSettings) 
            : base(training, userSettings)
        {
        }

        /// <summary>
        /// The as-cast yields null for other training types; the getters below then yield null, and
        /// the base creates no riders because Route is null.
        /// </summary>
        protected RouteTraining Training => training as RouteTraining;

        protected override BaseRouteRider MainRider => Training?.MainRider;

        /// <summary>
        /// Test riders share the main rider's bike physics, falling back to the base default road
        /// model when no main rider exists.
        /// </summary>
        protected override BikePhysicalModelProperties BikeModel => Training?.MainRider?.BikePhysicalModel ?? base.BikeModel;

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
