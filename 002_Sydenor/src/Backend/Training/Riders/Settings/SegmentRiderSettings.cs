using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// A recorded segment effort to race; the rider appears SpawnDistance (m) along the route,
    /// RealRiderDistanceGap behind the user.
    /// </summary>
    public class SegmentRiderSettings : ArtificialRiderSettings
    {
        public RouteSegment Segment { get; set; }
        public RouteSegmentEffort Effort { get; set; }
        public double RealRiderDistanceGap { get; set; }
        public double SpawnDistance { get; set; }
        public double Ftp { get; set; }
        public UserGender Gender { get; set; }
        public string ProfileImageUrl { get; set; }
    }
}
