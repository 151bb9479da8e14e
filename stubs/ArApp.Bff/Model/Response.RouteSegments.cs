// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Response.RouteSegments): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Response.RouteSegments
{
    public class RouteSegmentTrophyContractData
    {
        public string LeaderboardUrl { get; set; }
        public DateTime RewardedAt { get; set; }
        public string RideAgainActionUrl { get; set; }
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public double TimeSeconds { get; set; }
        public string Title { get; set; }
        public RouteSegmentTrophyType Type { get; set; }
        public int Value { get; set; }
        public ArApp.Bff.Model.Response.RouteSegmentInfoContractData SegmentInfo { get; set; }
    }
    public enum RouteSegmentTrophyType { NewPr, ToplistPosition }
    public class RouteSegmentExpectedResultContractData
    {
        public int Position { get; set; }
        public int TotalRiders { get; set; }
    }
}
