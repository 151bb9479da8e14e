/*
 * Wraps long-term challenge data for display, together with the user's unit system and
 * yearly-subscription flag, and ties the tile's analytics to the challenge Id. The second
 * constructor builds from a contract object: it converts that object's data and always uses metric
 * units with an empty recommendation Id.
 */
using ArApp.Bff.Model.Content.Response.LongTermChallenge;
using PeldaRia.Analytics;
using PeldaRia.Utils.Units;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.LongTermChallenge.Model
{
    /// <summary>
    /// The long-term challenge as its tile and detail page show it.
    /// </summary>
    public class LongTermChallengeViewModel : BaseTileViewModel
    {
        public LongTermChallengeViewModel(LongTermChallengeData data, UnitSystem unitSystem, bool hasYearlySubscription,
            string recommendationId = null, string captionTag = null) : base(recommendationId, captionTag)
        {
            Data = data;
            UnitSystem = unitSystem;
            HasYearlySubscription = hasYearlySubscription;
            // data must not be null here, because its Id is read for the analytics key.
            Analytics = new TileAddressableAnalyticsData("long-term-challenge", data.Id);
        }

        public LongTermChallengeViewModel(LongTermChallengeViewModelContractData data)
            : this(data.Data.ConvertToModel(), UnitSystem.Metric, data.HasYearlySubscription, "", data.CaptionTag)
        {
        }

        public LongTermChallengeData Data { get; }
        public UnitSystem UnitSystem { get; }
        public bool HasYearlySubscription { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
