/*
 * Converts the special-reward contract into a read-only view model holding the join flag, web
 * link, promotional reward, stages converted through GlobalChallengeConverter, and the user's
 * completed stage indices.
 */
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeSpecialRewardViewModel : IContentData
    {
        public bool Joined { get; }
        public string WebUrl { get; }
        public GlobalChallengeRealRewardsData PromoReward { get; }
        public List<GlobalChallengeStageData> Stages { get; }
        public List<int> UserCompletedStageIndices { get; }
        
        public GlobalChallengeSpecialRewardViewModel(GlobalChallengeSpecialRewardViewModelContractData data)
        {
            Joined = data.Joined;
            WebUrl = data.WebUrl;
            PromoReward = GlobalChallengeConverter.ConvertToModel(data.PromoReward);
            // Stages keep their contract order; a null list throws, because ConvertAll is called
            // on it directly.
            Stages = data.Stages.ConvertAll(stage => GlobalChallengeConverter.ConvertToModel(stage));
            // The indices are taken from the contract as they are, with no conversion.
            UserCompletedStageIndices = data.UserCompletedStageIndices;
        }
    }
}
