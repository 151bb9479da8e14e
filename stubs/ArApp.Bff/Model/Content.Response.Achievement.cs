// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Achievement): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Achievement
{
    public class AchievementHeaderViewModelContractData
    {
        public int AchievementPointsForCompletion { get; set; }
        public string BadgeUrl { get; set; }
        public int CoinsForCompletion { get; set; }
        public double CurrentGoalsValuesSum { get; set; }
        public string Description { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsOutdoor { get; set; }
        public bool IsUnlocked { get; set; }
        public string RewardUrl { get; set; }
        public string Title { get; set; }
        public double TotalGoalsValuesSum { get; set; }
        public ArApp.Bff.Model.Response.AchievementType Type { get; set; }
    }
    public class AchievementRewardTileViewModelContractData
    {
        public bool RewardUnlocked { get; set; }
        public RewardAvatarPartContractData PartReward { get; set; }
        public RewardAvatarPresetContractData PresetReward { get; set; }
    }
    public class AchievementTileViewModelContractData
    {
        public int AchievementPointsForCompletion { get; set; }
        public string BadgeUrl { get; set; }
        public int CoinsForCompletion { get; set; }
        public double CurrentGoalsValuesSum { get; set; }
        public string Id { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsOutdoor { get; set; }
        public bool IsUnlocked { get; set; }
        public string RewardUrl { get; set; }
        public string Title { get; set; }
        public double TotalGoalsValuesSum { get; set; }
        public ArApp.Bff.Model.Response.AchievementType Type { get; set; }
    }
    public class AchievementsScreenHeaderViewModelContractData
    {
        public int AchievementsPointsEarned { get; set; }
        public int AchievementsPointsTotal { get; set; }
        public int CompletedChallengesCount { get; set; }
        public int IndoorAchievementsCountCompleted { get; set; }
        public int IndoorAchievementsCountTotal { get; set; }
        public int OutdoorAchievementsCountCompleted { get; set; }
        public int OutdoorAchievementsCountTotal { get; set; }
        public string Title { get; set; }
    }
}
