/*
 * Home page tile view model for a challenge. It is built either from tile contract data or from an
 * existing ChallengeItem, and both routes set analytics to "challenge" with the item id.
 */
using ArApp.Bff.Model.Content.Response.Challenge;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Challenge.Models
{
    /// <summary>
    /// View Model for a challenge tile on home page
    /// </summary>
    public class ChallengeTileViewModel : BaseTileViewModel
    {
        /// <summary>
        /// data.CaptionTag is read in the base call, so null data throws NullReferenceException.
        /// The recommendation id is empty.
        /// </summary>
        public ChallengeTileViewModel(ChallengeTileViewModelContractData data) : base("", data.CaptionTag)
        {
            this.Data = new ChallengeItem(data);
            this.Analytics = new TileAddressableAnalyticsData("challenge", this.Data.Id);
        }

        /// <summary>
        /// Wraps an already built item. A null item throws NullReferenceException when Data.Id is
        /// read for analytics.
        /// </summary>
        public ChallengeTileViewModel(ChallengeItem data, string recommendationId = null, string captionTag = null) :
            base(recommendationId, captionTag)
        {
            this.Data = data;
            this.Analytics = new TileAddressableAnalyticsData("challenge", this.Data.Id);
        }

        public ChallengeItem Data { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
