/*
 * Turns promo tile contract data into a title, a description, a background image URL and a
 * RemoteAppAction built from the link. Null data is rejected with ArgumentNullException.
 */
using System;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sys;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Content.Model
{
    public sealed class PromoTileViewModel : BaseTileViewModel
    {
        public string Title { get; }
        public string  Description { get; }
        public RemoteAppAction RemoteAction { get; }
        
        public string BackgroundImageUrl { get; }
        
        // analytics
        public override IAddressableViewAnalyticsData Analytics { get; }
        

        /// <summary>
        /// Like the custom tile, this passes an empty string and null to the base.
        /// </summary>
        public PromoTileViewModel(PromoTileViewModelContractData data) : base(string.Empty, null)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }
            
            Title = data.Title;
            Description = data.Description;
            RemoteAction = new RemoteAppAction(data.Link);
            BackgroundImageUrl = data.BackgroundImageUrl;
            // Analytics use the title as the tile identifier, so two promo tiles with the same
            // title report the same value.
            Analytics = new TileAddressableAnalyticsData("promo-tile", data.Title);
        }
    }
}
