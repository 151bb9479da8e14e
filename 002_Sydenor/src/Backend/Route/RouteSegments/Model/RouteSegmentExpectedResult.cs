using ArApp.Bff.Model.Response.RouteSegments;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// The leaderboard place a segment time would take; Position 0 means none.
    /// </summary>
    public class RouteSegmentExpectedResult
    {
        public RouteSegmentExpectedResult(RouteSegmentExpectedResultContractData data)
        {
            Position = data?.Position ?? 0;
            TotalRiders = data?.TotalRiders ?? 0;
        }

        public int Position { get; }
        public int TotalRiders { get; }
    }
}
