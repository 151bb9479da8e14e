namespace Sydenor.Backend.Tutorial.Model
{
    /// <summary>
    /// The tutorial ride chosen for the user: the rider profile and the route or workout to ride.
    /// </summary>
    public class RideTutorialData
    {
        public RideTutorialRiderType RiderType { get; }
        public RideTutorialEntityType EntityType { get; }
        public string EntityId { get; }

        public RideTutorialData(RideTutorialRiderType riderType, RideTutorialEntityType entityType, string entityId)
        {
            RiderType = riderType;
            EntityType = entityType;
            EntityId = entityId;
        }
    }
}
