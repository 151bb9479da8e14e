/*
 * Builds the tile model for a whole challenge from its contract. It copies the challenge id,
 * images, join and finish flags, registered-user count and meter totals, converts the stages
 * through GlobalChallengeConverter and sets analytics data keyed by the challenge id.
 */
using System.Collections.Generic;
using System.Linq;

using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;
using DataTile = Sydenor.Backend.AnalyticsNew.Common.TileAddressableAnalyticsData;
using PeldaRia.Analytics;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeViewModel : BaseTileViewModel
    {
        public string ChallengeId { get; }
        public string ImageUrl { get; }
        public string LogoUrl { get; }
        public bool Joined { get; }
        public bool Finished { get; }
        public int RegisteredUsersCount { get; }
        public double CurrentStageUserContributedMeters { get; }
        public double CurrentMeters { get; }
        public double MetersPerTierToQualify { get; }
        public List<GlobalChallengeStageData> Stages { get; }
        public override IAddressableViewAnalyticsData Analytics { get; }
        
        
        public GlobalChallengeViewModel(GlobalChallengeTileViewModelContractData data) : base(string.Empty, null)
        {
            ChallengeId = data.ChallengeId;
            ImageUrl = data.ImageUrl;
            LogoUrl = data.LogoUrl;
            Joined = data.Joined;
            Finished = data.Finished;
            RegisteredUsersCount = data.RegisteredUsersCount;
            CurrentStageUserContributedMeters = data.CurrentStageUserContributedMeters;
            MetersPerTierToQualify = data.MetersPerTierToQualify;
            // ToList() lets this accept any enumerable stage collection, and ConvertAll then maps
            // each stage in order; a null Stages collection throws.
            Stages = data.Stages.ToList().ConvertAll(stage => GlobalChallengeConverter.ConvertToModel(stage));
            CurrentMeters = data.CurrentMeters;
            // The analytics tile type is "global-challenge", with the contract's challenge id as
            // its identifier.
            Analytics = new DataTile("global-challenge", data.ChallengeId);
        }
    }
}
