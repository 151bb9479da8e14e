/*
 * Copies the challenge buttons contract into an immutable view model, renaming IsJoined to Joined
 * and converting the contract's unit system into the app's own UnitSystem type.
 */
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.User.Util;

using PeldaRia.Utils.Units;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeButtonsViewModel : IContentData
    {
        public bool Joined { get; }
        public bool IsCompleted { get; }
        public string StageBadgeUrl { get; }
        public double MetersPerTierToQualify { get; }
        public double CurrentStageUserContributedMeters { get; }
        public string WebUrl { get; }
        public UnitSystem UnitSystem { get; }
        
        public GlobalChallengeButtonsViewModel(GlobalChallengeButtonsViewModelContractData data)
        {
            Joined = data.IsJoined;
            IsCompleted = data.IsCompleted;
            StageBadgeUrl = data.StageBadgeUrl;
            MetersPerTierToQualify = data.MetersPerTierToQualify;
            CurrentStageUserContributedMeters = data.CurrentStageUserContributedMeters;
            WebUrl = data.WebUrl;
            // Only the unit enum is converted, via ToSydenorUnitSystem; the meter values above are
            // copied unchanged.
            UnitSystem = data.UnitSystem.ToSydenorUnitSystem();
        }
    }
}
