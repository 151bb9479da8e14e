/*
 * Prepares the data that a route collection tile shows, either from a RouteCollection model or
 * directly from a tile contract. For the built-in collection types the name and description come
 * from translations; otherwise the backend text is used. Both paths set analytics with the slug as
 * identifier, and only the contract path can attach a remote link action.
 */
using System;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sys;
using PeldaRia.Analytics;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.RouteCollection.Model
{
    /// <summary>
    /// Tile view model for RouteCollectionTile.
    /// </summary>
    public sealed class RouteCollectionTileViewModel : BaseTileViewModel
    {
        public string Name { get; }
        public string Slug { get; }
        public RouteCollectionType CollectionType { get; }
        public int ItemsCount { get; }
        public string Thumbnail { get; }
        public string IconUrl { get; }
        public RemoteAppAction RemoteAction { get; }
        public string Description { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RouteCollectionTileViewModel(RouteCollection data, string recommendationId = null)
            : base(recommendationId)
        {
            Name = RouteCollectionUtils.GetCollectionName(data.CollectionType) ?? data.Name;
            Slug = data.Slug;
            CollectionType = data.CollectionType;
            ItemsCount = data.ItemsCount;
            // Medium thumbnail URL, or null when the thumbnails or their medium size are absent.
            Thumbnail = data.Thumbnails?.Medium?.ToString();
            Analytics = new TileAddressableAnalyticsData("route-collection-tile", Slug);
            IconUrl = data.IconUrl;
            // Created collections have a translated name but no translated description, so their
            // backend description is kept.
            Description = RouteCollectionUtils.GetCollectionDescription(data.CollectionType) ?? data.Description;
        }

        /// <summary>
        /// Constructor from contract data.
        /// </summary>
        public RouteCollectionTileViewModel(RouteCollectionTileViewModelContractData data) : base(string.Empty)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            // CollectionType is converted first because the name and description lookups below
            // depend on it.
            CollectionType = EnumUtils<RouteCollectionType>.Convert(
                data.CollectionType,
                RouteCollectionType.Unknown,
                ignoreCase: true,
                trim: true);
            Name = RouteCollectionUtils.GetCollectionName(CollectionType) ?? data.Name;
            Slug = data.Slug;
            ItemsCount = data.ItemsCount;
            Thumbnail = data.Thumbnail;
            Analytics = new TileAddressableAnalyticsData("route-collection-tile", Slug);
            IconUrl = data.IconUrl;
            // An empty or missing link leaves RemoteAction null; the model-based constructor never
            // sets it.
            RemoteAction = !string.IsNullOrEmpty(data.LinkUrl) ? new RemoteAppAction(data.LinkUrl, null) : null;
            Description = RouteCollectionUtils.GetCollectionDescription(CollectionType) ?? data.Description;
        }
    }
}
