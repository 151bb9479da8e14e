/*
 * Wraps an existing ChallengeItem as a tile view model with an optional recommendation id and
 * caption tag. Analytics are tagged "challenge" with the item id, so a null item throws
 * NullReferenceException.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Challenge.Models
{
    public sealed class ChallengeViewModel : BaseTileViewModel
    {
        public ChallengeViewModel(ChallengeItem data, string recommendationId = null, string captionTag = null) : base(recommendationId, captionTag)
        {
            this.Data = data;
            this.Analytics = new TileAddressableAnalyticsData("challenge", this.Data.Id);
        }

        public ChallengeItem Data { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
