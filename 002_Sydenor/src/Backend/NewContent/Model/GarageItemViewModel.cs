/*
 * Tile view model for one avatar part, adding the part and its analytics data to the base tile
 * fields.
 */
using PeldaRia.Analytics;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.NewContent.Model
{
    /// <summary>
    /// Tile model of a new garage item (avatar part).
    /// </summary>
    public class GarageItemViewModel : BaseTileViewModel
    {
        public GarageItemViewModel(AvatarPartItem data, string recommendationId = null, string captionTag = null)
            : base(recommendationId, captionTag)
        {
            Data = data;
            // Reads data.Id here, so data must not be null; analytics use the fixed kind
            // "garage-item" and the part id.
            Analytics = new TileAddressableAnalyticsData("garage-item", data.Id);
        }

        public AvatarPartItem Data { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }

        public override string ToString() => Data.Id;
    }
}
