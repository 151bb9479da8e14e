// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.GlobalChallenge): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.GlobalChallenge
{
    public class GlobalChallengeButtonsViewModelContractData
    {
        public double CurrentStageUserContributedMeters { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsJoined { get; set; }
        public double MetersPerTierToQualify { get; set; }
        public string StageBadgeUrl { get; set; }
        public string WebUrl { get; set; }
        public ArApp.Bff.Model.UnitSystems UnitSystem { get; set; }
    }
    public class GlobalChallengeHeaderViewModelContractData
    {
        public string Description { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsJoined { get; set; }
        public string LogoUrl { get; set; }
        public int RegisteredUsersCount { get; set; }
        public DateTime StartDate { get; set; }
    }
    public class GlobalChallengeLeaderboardViewModelContractData
    {
        public bool ShowFriendsOnly { get; set; }
        public List<ArApp.Bff.Model.Response.GlobalChallengeLeaderboardEntryContractData> Entries { get; set; }
        public ArApp.Bff.Model.UnitSystems UnitSystem { get; set; }
        public ArApp.Bff.Model.Response.GlobalChallengeLeaderboardEntryContractData UserEntry { get; set; }
    }
    public class GlobalChallengeProgressViewModelContractData
    {
        public double CurrentMeters { get; set; }
        public List<ArApp.Bff.Model.Response.GlobalChallengeStageContractData> Stages { get; set; }
    }
    public class GlobalChallengeSpecialRewardViewModelContractData
    {
        public bool Joined { get; set; }
        public List<int> UserCompletedStageIndices { get; set; }
        public string WebUrl { get; set; }
        public ArApp.Bff.Model.Response.GlobalChallengeRealRewardsContractData PromoReward { get; set; }
        public List<ArApp.Bff.Model.Response.GlobalChallengeStageContractData> Stages { get; set; }
    }
    public class GlobalChallengeStageTileViewModelContractData
    {
        public string BadgeUrl { get; set; }
        public string Description { get; set; }
        public bool HasUserJoined { get; set; }
        public string Id { get; set; }
        public bool IsFinalStage { get; set; }
        public double MetersContributed { get; set; }
        public int StageCount { get; set; }
        public int StageIndex { get; set; }
        public double TargetMeters { get; set; }
        public string Title { get; set; }
        public bool UserCompleted { get; set; }
        public int UserCompletedStagesCount { get; set; }
        public bool UserRewardClaimed { get; set; }
        public string WebUrl { get; set; }
        public List<ArApp.Bff.Model.Response.GlobalChallengeRealRewardsContractData> RealRewards { get; set; }
        public ArApp.Bff.Model.Response.GlobalChallengeStageStateContractType State { get; set; }
        public ArApp.Bff.Model.Response.GlobalChallengeVirtualRewardsContractData VirtualRewards { get; set; }
    }
    public class GlobalChallengeTileViewModelContractData
    {
        public string ChallengeId { get; set; }
        public double CurrentMeters { get; set; }
        public double CurrentStageUserContributedMeters { get; set; }
        public bool Finished { get; set; }
        public string ImageUrl { get; set; }
        public bool Joined { get; set; }
        public string LogoUrl { get; set; }
        public double MetersPerTierToQualify { get; set; }
        public int RegisteredUsersCount { get; set; }
        public List<ArApp.Bff.Model.Response.GlobalChallengeStageContractData> Stages { get; set; }
    }
}
