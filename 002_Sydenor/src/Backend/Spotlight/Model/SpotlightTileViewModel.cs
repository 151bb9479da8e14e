/*
 * Maps a spotlight contract to tile data: the texts, a New flag that is always set, and the
 * address of the detail screen the tile opens. The analytics data is built from "spotlight-tile"
 * and the spotlight title.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Spotlight.Content.Container;
using PeldaRia.Analytics;

#nullable enable

namespace Sydenor.Backend.Spotlight.Model
{
    public sealed class SpotlightTileViewModel : BaseTileViewModel
    {
        public string Title { get; }
        public string Subtitle { get; }
        public string Description { get; }
        public bool IsNew { get; }
        public IScreenAddress Address { get; }

        public SpotlightTileViewModel(SpotlightContractData data) : base(string.Empty, null)
        {
            Title = data.Title;
            Subtitle = data.Subtitle;
            Description = data.Description;
            IsNew = true;
            // Every tile points to the same parameterless detail address, so the address does not
            // tell which spotlight was tapped.
            Address = new SpotlightDetailScreenAddress();
            Analytics = new TileAddressableAnalyticsData("spotlight-tile", data.Title);
        }

        public override IAddressableViewAnalyticsData? Analytics { get; }
    }
}
