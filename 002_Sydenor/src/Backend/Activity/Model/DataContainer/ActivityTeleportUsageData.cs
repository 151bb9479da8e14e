namespace Sydenor.Backend.Activity.Model.DataContainer
{
    /// <summary>
    /// One distance jump on a route: when it happened and the distance before and after it.
    /// </summary>
    public class ActivityTeleportUsageData
    {
        public double ElapsedTimeSecondsFromStart { get; set; }
        public double MovingTimeSecondsFromStart { get; set; }
        public double BeforeJumpDistanceMeters { get; set; }
        public double AfterJumpDistanceMeters { get; set; }
    }
}
