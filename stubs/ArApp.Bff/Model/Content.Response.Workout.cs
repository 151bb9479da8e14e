// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Workout): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Workout
{
    public class PromoTileViewModelContractData
    {
        public string BackgroundImageUrl { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
    }
    public class WorkoutButtonsViewModelContractData
    {
        public int Id { get; set; }
        public bool IsFavourite { get; set; }
        public bool RouteCanBeChanged { get; set; }
        public int RouteId { get; set; }
        public string RouteName { get; set; }
        public int UserFtp { get; set; }
        public ArApp.Bff.Model.Response.WorkoutType WorkoutType { get; set; }
    }
    public class WorkoutChartViewModelContractData
    {
        public int Id { get; set; }
        public bool IsFtpTest { get; set; }
        public bool RouteCanBeChanged { get; set; }
        public int RouteId { get; set; }
        public int UserFtp { get; set; }
        public double Duration { get; set; }
        public ArApp.Bff.Model.Response.DurationContractType DurationType { get; set; }
        public double RouteAscendedMeters { get; set; }
        public List<ArApp.Bff.Model.Response.RouteGeometryPointContractData> RouteGeometry { get; set; }
        public List<ArApp.Bff.Model.Response.WorkoutSegment> Segments { get; set; }
        public double UserWeight { get; set; }
    }
    public class WorkoutHeaderViewModelContractData
    {
        public int CoinsForCompletion { get; set; }
        public string Description { get; set; }
        public float Duration { get; set; }
        public string Name { get; set; }
        public int Tss { get; set; }
        public ArApp.Bff.Model.Response.CreatedByContractData CreatedBy { get; set; }
        public ArApp.Bff.Model.Response.PartnerContractData Partner { get; set; }
        public List<ArApp.Bff.Model.Response.TagContractData> Tags { get; set; }
    }
    public class WorkoutTableViewModelContractData
    {
        public double AverageWatts { get; set; }
        public double IntensityFactor { get; set; }
        public double MaxFtp { get; set; }
        public double MinFtp { get; set; }
    }
    public class WorkoutTileViewModelContractData
    {
        public string CaptionTag { get; set; }
        public int CoinsForCompletion { get; set; }
        public float Duration { get; set; }
        public bool FromInactiveTrainingPlan { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public double RouteAscendedMeters { get; set; }
        public int RouteId { get; set; }
        public bool ShowFtpTestPromo { get; set; }
        public bool? TaskCompleted { get; set; }
        public int Tss { get; set; }
        public ArApp.Bff.Model.Response.PartnerContractData Partner { get; set; }
        public List<ArApp.Bff.Model.Response.WorkoutSegment> Segments { get; set; }
        public List<ArApp.Bff.Model.Response.RouteGeometryPointContractData> SimpleRouteGeometry { get; set; }
        public List<ArApp.Bff.Model.Response.TagContractData> Tags { get; set; }
    }
    public class WorkoutCreatorTileViewModelContractData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string LinkText { get; set; }
    }
}
