using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Route;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A rider moving along a route; RouteDistance is the distance ridden (m) over all laps,
    /// LapDistance the position on the current lap.
    /// </summary>
    public interface IRouteRider : IRider
    {
        Trajectory Route { get; }
        IRouteMaxSpeed RouteMaxSpeed { get; }
        double RouteDistance { get; set; }
        double LapDistance { get; }
        bool IsAtFinish { get; }
        double FinishTime { get; }
        bool IsBraking { get; }
        bool HiddenInRiderListViews { get; set; }
        UserAvatarSetup AvatarSetup { get; }
        bool IsPriorityRider { get; set; }
        void BackToStart();
        void SetMultiLap(int lapCount, double lapLength);
    }
}
