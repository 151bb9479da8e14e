// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.TrainingPlan): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.TrainingPlan
{
    public class TrainingPlanHeaderViewModelContractData
    {
        public TimeSpan AverageWorkloadPerWeek { get; set; }
        public int CoinsForCompletion { get; set; }
        public string Description { get; set; }
        public TimeSpan ExpectedPlanDuration { get; set; }
        public TrainingPlanSessionContractData LastUserSession { get; set; }
        public string Name { get; set; }
        public TrainingPlanState State { get; set; }
        public int TrainingUnitsCount { get; set; }
        public List<ArApp.Bff.Model.Response.TrainingPlanTagContractData> Tags { get; set; }
    }
    public enum TrainingPlanState { NotRegistered=0, Active=1, Completed=2, Registered, ACTIVE, COMPLETE, JOIN }
    public class TrainingPlanTileViewModelContractData
    {
        public TimeSpan AverageWorkloadPerWeek { get; set; }
        public string CaptionTag { get; set; }
        public int CoinsForCompletion { get; set; }
        public string Description { get; set; }
        public TimeSpan ExpectedPlanDuration { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public ProgressContractData Progress { get; set; }
        public TrainingPlanState State { get; set; }
        public TimeSpan TotalTrainingUnitsDuration { get; set; }
        public int TrainingUnitsCount { get; set; }
        public string BackgroundImageUrl { get; set; }
        public List<ArApp.Bff.Model.Response.TrainingPlanTagContractData> Tags { get; set; }
    }
    public class TrainingPlanButtonsViewModelContractData
    {
        public int Id { get; set; }
        public TrainingPlanState State { get; set; }
        public TrainingPlanUnitContractData NextUnit { get; set; }
        public bool ShouldShowFtpPromo { get; set; }
    }
}
