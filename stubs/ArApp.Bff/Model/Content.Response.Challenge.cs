// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Challenge): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Challenge
{
    public class ChallengeButtonsViewModelContractData
    {
        public DateTime EndDateTime { get; set; }
        public string Id { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsSigned { get; set; }
        public DateTime StartDateTime { get; set; }
        public List<ArApp.Bff.Model.Response.ChallengeContractSegmentItemData> ChallengeSegments { get; set; }
    }
    public class ChallengeHeaderViewModelContractData
    {
        public int Coins { get; set; }
        public string Description { get; set; }
        public DateTime EndDateTime { get; set; }
        public int Experience { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsSigned { get; set; }
        public string LogoUrl { get; set; }
        public RewardAvatarPartContractData PartRewardsPreview { get; set; }
        public int RegisteredCount { get; set; }
        public DateTime StartDateTime { get; set; }
        public string Title { get; set; }
        public List<ArApp.Bff.Model.Response.ChallengeContractSegmentItemData> ChallengeSegments { get; set; }
    }
    public class ChallengeTileViewModelContractData
    {
        public string CaptionTag { get; set; }
        public int Coins { get; set; }
        public string Description { get; set; }
        public DateTime EndDateTime { get; set; }
        public int Experience { get; set; }
        public string Id { get; set; }
        public string LogoUrl { get; set; }
        public RewardAvatarPartContractData PartRewardsPreview { get; set; }
        public int RegisteredCount { get; set; }
        public DateTime StartDateTime { get; set; }
        public ChallengeContractStatus Status { get; set; }
        public string Title { get; set; }
        public List<ArApp.Bff.Model.Response.ChallengeContractSegmentItemData> ChallengeSegments { get; set; }
        public ArApp.Bff.Model.Response.ChallengeContractUserStatus UserStatus { get; set; }
    }
}
