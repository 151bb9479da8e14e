namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A jump of a rider's route distance (m), e.g. a teleport.
    /// </summary>
    public class RouteDistanceModifiedData
    {
        public RouteDistanceModifiedData(double oldDistance, double newDistance)
        {
            OldDistance = oldDistance;
            NewDistance = newDistance;
        }

        public double OldDistance { get; }
        public double NewDistance { get; }
    }
}
