using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// One line of a segment leaderboard: who rode it and in what time (s).
    /// </summary>
    public class RouteSegmentLeaderboardEntry
    {
        public RouteSegmentLeaderboardEntry(RouteSegmentLeaderboardEntryContractData data)
        {
            UserName = data.UserName;
            ProfileImageUrl = data.ProfileImageUrl;
            TimeSeconds = data.TimeSeconds;
            Type = data.Type;
        }

        public string UserName { get; }
        public string ProfileImageUrl { get; }
        public double TimeSeconds { get; }
        public RouteSegmentEffortType Type { get; }
    }
}
