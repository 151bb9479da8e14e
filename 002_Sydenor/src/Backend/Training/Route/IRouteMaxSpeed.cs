namespace Sydenor.Backend.Training.Route
{
    /// <summary>
    /// The highest speed (m/s) a rider may have at a distance (m) along one lap of the route.
    /// </summary>
    public interface IRouteMaxSpeed
    {
        double GetMaxSpeedAtDistance(double distance);
    }
}
