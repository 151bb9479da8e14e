/*
 * Builds the tile model for one challenge stage from its contract, copying identity, progress and
 * user flags, converting rewards into local models and mapping the contract state onto the local
 * state enum. It also sets the tile's analytics data at construction, keyed by stage index or by a
 * final marker. Missing reward data is replaced with empty objects, so VirtualRewards and
 * RealRewards are never null once the constructor returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;
using DataTile = Sydenor.Backend.AnalyticsNew.Common.TileAddressableAnalyticsData;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeStageViewModel : BaseTileViewModel
    {
        /// <summary>
        /// Used in place of the stage index as the analytics identifier for the final stage, so the
        /// final stage reports the same identifier regardless of its index.
        /// </summary>
        public const string FinalStageAnalyticName = "final";
        
        public GlobalChallengeVirtualRewardsData VirtualRewards { get; private set; }
        public List<GlobalChallengeRealRewardsData> RealRewards { get; private set; }
        public int StageIndex { get; }
        public int StageCount { get; private set; }
        public int CompletedStages { get; private set; }
        public double MetersContributed { get; private set; }
        public double TargetMeters { get; private set; }
        
        public GlobalChallengeStageState State { get; private set; }
        public bool IsFinalStage { get; }
        public bool IsUserCompleted { get; private set; }
        public bool HasUserJoined { get; private set; }
        public string BadgeUrl { get; private set; }
        public string WebUrl { get; private set; }
        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public bool IsUserRewardClaimed { get; private set; }
        public override IAddressableViewAnalyticsData Analytics { get; }
        
        public GlobalChallengeStageViewModel(GlobalChallengeStageTileViewModelContractData data) : base(string.Empty, null)
        {
            // A null contract is rejected up front rather than failing on the first property read.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            
            Id = data.Id;
            Title = data.Title;
            Description = data.Description;
            IsFinalStage = data.IsFinalStage;
            
            // StageIndex and IsFinalStage are get-only, so they can only be set here; the other
            // properties have private setters.
            StageIndex = data.StageIndex;
            StageCount = data.StageCount;
            CompletedStages = data.UserCompletedStagesCount;
            HasUserJoined = data.HasUserJoined;
            
            // The explicit null check keeps ConvertToModel from receiving null, and the ??
            // fallback also covers a converter that returns null, so VirtualRewards always ends up
            // non-null.
            VirtualRewards = (data.VirtualRewards == null ? null : GlobalChallengeConverter.ConvertToModel(data.VirtualRewards)) ?? new GlobalChallengeVirtualRewardsData();
            // The ! only silences the nullable warning, so a null item in the list is still passed
            // to the converter. A missing list becomes an empty list.
            RealRewards = data.RealRewards?.Select(r => GlobalChallengeConverter.ConvertToModel(r!)).ToList() ?? new List<GlobalChallengeRealRewardsData>();
            
            TargetMeters = data.TargetMeters;
            MetersContributed = data.MetersContributed;
            IsUserCompleted = data.UserCompleted;
            IsUserRewardClaimed = data.UserRewardClaimed;
            BadgeUrl = data.BadgeUrl;
            WebUrl = data.WebUrl;
            State = ConvertState(data.State);
            
            // Example: a non-final stage with StageIndex 2 reports "2", while the final stage
            // reports "final" whatever its index.
            Analytics = new DataTile("global-challenge-stage", IsFinalStage ? FinalStageAnalyticName : StageIndex.ToString());
        }
        
        /// <summary>
        /// Any contract value other than Locked, Active or Completed, such as an undefined enum
        /// value, falls back to Locked.
        /// </summary>
        private static GlobalChallengeStageState ConvertState(GlobalChallengeStageStateContractType contractState)
        {
            return contractState switch
            {
                GlobalChallengeStageStateContractType.Locked => GlobalChallengeStageState.Locked,
                GlobalChallengeStageStateContractType.Active => GlobalChallengeStageState.Active,
                GlobalChallengeStageStateContractType.Completed => GlobalChallengeStageState.Completed,
                _ => GlobalChallengeStageState.Locked
            };
        }
    }
}
