// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Route): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Route
{
    public class RouteButtonsViewModelContractData
    {
        public bool CanWatch { get; set; }
        public int Id { get; set; }
        public bool IsArRoute { get; set; }
        public bool IsFavourite { get; set; }
        public bool IsVideoRoute { get; set; }
        public TimeSpan PersonalRecord { get; set; }
    }
    public class RouteCollectionTileViewModelContractData
    {
        public string IconUrl { get; set; }
        public int ItemsCount { get; set; }
        public string LinkUrl { get; set; }
        public string Slug { get; set; }
        public string Thumbnail { get; set; }
        public string CollectionType { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
    }
    public class RouteHeaderViewModelContractData
    {
        public RouteAccessibility Accessibility { get; set; }
        public double AscendedMeters { get; set; }
        public int CoinsForCompletion { get; set; }
        public string CountryCodeIso { get; set; }
        public CreatedByContractData CreatedBy { get; set; }
        public string Description { get; set; }
        public double DistanceMeters { get; set; }
        public int EstimatedTimeSeconds { get; set; }
        public bool IsOfficialContent { get; set; }
        public string Name { get; set; }
        public PartnerContractData Partner { get; set; }
        public int PersonalRecordSeconds { get; set; }
        public double Rating { get; set; }
        public int RatingsCount { get; set; }
        public int RouteId { get; set; }
    }
    public class RouteProfileViewModelContractData
    {
        public double AscendedMeters { get; set; }
        public IReadOnlyList<RouteClimbContractData> Climbs { get; set; }
        public IEnumerable<RouteGeometryPointContractData> Geometry { get; set; }
        public string GeometryJsonUrl { get; set; }
        public int RouteId { get; set; }
        public float UserProgress { get; set; }
        public List<ArApp.Bff.Model.Response.RouteSegmentInfoContractData> Segments { get; set; }
    }
    public class RouteSegmentLeaderboardTileViewModelContractData
    {
        public string ClimbCategory { get; set; }
        public string FriendsLeaderboardTitle { get; set; }
        public string Id { get; set; }
        public string LeaderboardTitle { get; set; }
        public string Name { get; set; }
        public RouteSegmentType Type { get; set; }
        public string AppActionUrl { get; set; }
        public List<ArApp.Bff.Model.Response.RouteSegmentLeaderboardEntryContractData> FriendsLeaderboard { get; set; }
        public List<ArApp.Bff.Model.Response.RouteSegmentLeaderboardEntryContractData> Leaderboard { get; set; }
    }
    public class RouteTableViewModelContractData
    {
        public double AscendedMeters { get; set; }
        public double AvgPercent { get; set; }
        public string CountryCodeIso { get; set; }
        public bool IsAr { get; set; }
        public bool IsVideoRoute { get; set; }
        public double MaxPercent { get; set; }
        public int OnlineRidersCount { get; set; }
        public double Rating { get; set; }
        public int RatingsCount { get; set; }
        public IReadOnlyList<RouteVideoSetContractData> VideoSet { get; set; }
    }
    public class RouteTileViewModelContractData
    {
        public RouteAccessibility Accessibility { get; set; }
        public bool? ChallengeTaskCompleted { get; set; }
        public int CoinsForCompletion { get; set; }
        public double DistanceMeters { get; set; }
        public TimeSpan EstimatedTime { get; set; }
        public IReadOnlyList<string> Flags { get; set; }
        public bool IsOfficialContent { get; set; }
        public string Name { get; set; }
        public int OnlineRidersCount { get; set; }
        public PartnerContractData Partner { get; set; }
        public double Rating { get; set; }
        public int RouteId { get; set; }
        public int SegmentsCount { get; set; }
        public bool ShowDetailedVideoInfo { get; set; }
        public string Thumbnail { get; set; }
        public float UserProgress { get; set; }
        public double AscendedMeters { get; set; }
        public List<ArApp.Bff.Model.Response.RouteGeometryPointContractData> SimplifiedGeometryPoints { get; set; }
        public string CaptionTag { get; set; }
    }
    public class VideoViewModelContractData
    {
        public string ThumbnailUrl { get; set; }
        public string Title { get; set; }
        public List<string> VideoUrls { get; set; }
    }
}
