using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Route;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// What every rider is created with: its weight (kg), bike, and the route it rides.
    /// </summary>
    public class RiderSettings
    {
        public double Weight { get; set; }
        public BikePhysicalModelProperties BikePhysicalModelProperties { get; set; }
        public Trajectory Route { get; set; }
        public IRouteMaxSpeed RouteMaxSpeed { get; set; }
    }
}
