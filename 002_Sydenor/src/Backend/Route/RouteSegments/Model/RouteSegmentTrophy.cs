/*
 * Builds a trophy from its contract: segment details are wrapped in a RouteSegment when present,
 * and the leaderboard and ride-again links become remote app actions.
 */
using System;
using ArApp.Bff.Model.Response;
using ArApp.Bff.Model.Response.RouteSegments;
using Sydenor.Backend.Sys;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// Trophy view model.
    /// </summary>
    public class RouteSegmentTrophy
    {
        public RouteSegment Segment { get; set; }
        public int Value { get; set; }
        public RouteSegmentTrophyType Type { get; set; }
        public string Title { get; set; }
        public DateTime RewardedAt { get; set; }
        public double TimeSeconds { get; set; }
        public RemoteAppAction LeaderboardUrl { get; set; }
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public RemoteAppAction RideAgainActionUrl { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteSegmentTrophy(RouteSegmentTrophyContractData contractData)
        {
            // Only the contract itself is required; nested data and links are optional.
            if (contractData == null)
            {
                throw new ArgumentNullException(nameof(contractData));
            }

            // Missing segment info leaves Segment null, so consumers must handle trophies without
            // segment details.
            Segment = contractData.SegmentInfo != null ? new RouteSegment(contractData.SegmentInfo) : null;

            Value = contractData.Value;
            Type = contractData.Type;
            Title = contractData.Title;
            // Copied as is, with no time-zone conversion here.
            RewardedAt = contractData.RewardedAt;
            TimeSeconds = contractData.TimeSeconds;
            // A null or empty URL leaves the action null instead of creating one with no target;
            // RideAgainActionUrl below follows the same rule.
            LeaderboardUrl = !string.IsNullOrEmpty(contractData.LeaderboardUrl)
                ? new RemoteAppAction(contractData.LeaderboardUrl, null)
                : null;
            RouteId = contractData.RouteId;
            RouteName = contractData.RouteName;
            RideAgainActionUrl = !string.IsNullOrEmpty(contractData.RideAgainActionUrl)
                ? new RemoteAppAction(contractData.RideAgainActionUrl, null)
                : null;
        }
    }
}
