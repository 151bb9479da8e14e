// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.WeeklyGoals): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.WeeklyGoals
{
    public class WeeklyGoalsHeaderViewModelContractData
    {
        public DateTime AvailableTo { get; set; }
        public int CompletedGoalsCount { get; set; }
        public DateTime FullCompletionCompletedAt { get; set; }
        public bool FullCompletionIsClaimable { get; set; }
        public int FullCompletionRewardCoins { get; set; }
        public int FullCompletionRewardExperience { get; set; }
        public int GoalsCount { get; set; }
    }
    public class WeeklyGoalsOverviewTileViewModelContractData
    {
        public WeeklyGoalsFullCompletionRewardContractData Reward { get; set; }
        public bool UseDetailTileView { get; set; }
        public List<ArApp.Bff.Model.Response.WeeklyGoalContractData> Goals { get; set; }
    }
    public class WeeklyGoalsTableViewModelContractData
    {
        public List<ArApp.Bff.Model.Response.WeeklyGoalContractData> Data { get; set; }
    }
}
