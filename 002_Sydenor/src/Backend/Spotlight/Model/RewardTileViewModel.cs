/*
 * Maps a spotlight reward contract to the data a reward tile shows: title, image URL, entity name
 * and deep link URL. The base gets an empty string and null, and the analytics data is built from
 * "reward" and an empty string.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

#nullable enable

namespace Sydenor.Backend.Spotlight.Model
{
    public class RewardTileViewModel : BaseTileViewModel
    {
        public override IAddressableViewAnalyticsData? Analytics { get; }
        public string Title { get; }
        public string ImageUrl { get; }
        public string EntityName { get; }
        public string DeeplinkUrl { get; }

        public RewardTileViewModel(SpotlightRewardContractData container) : base(string.Empty, null)
        {
            Analytics = new TileAddressableAnalyticsData("reward", string.Empty);
            Title = container.Title;
            // The contract's Url is the image the reward tile draws, both as the reward image and
            // as its blurred background.
            ImageUrl = container.Url;
            EntityName = container.EntityName;
            DeeplinkUrl = container.Deeplink;
        }
    }
}
