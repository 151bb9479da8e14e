/*
 * Builds a custom tile's display data from its contract. It parses hex colour strings into Unity
 * colours and wraps the action URL in a RemoteAppAction. The base receives an empty string and
 * null, and analytics identify the tile as "custom-tile" together with its Id.
 */
using ArApp.Bff.Model.Content.Response.Common;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Utils;
using PeldaRia.Analytics;
using UnityEngine;

namespace Sydenor.Backend.Content.Model
{
    public sealed class CustomTileViewModel : BaseTileViewModel
    {
        public string Id { get; }

        public Color BackgroundHighlightColor { get; }

        public string TitleText { get; }
        public string TitleIconUrl { get; }
        public Color TitleColor { get; }
        public string DescriptionText { get; }
        public string DescriptionIconUrl { get; }
        public Color DescriptionColor { get; }
        public Color DescriptionBackgroundColor { get; }
        public string TopIconUrl { get; }
        public RemoteAppAction RemoteAction { get; }
        
        // analytics
        public override IAddressableViewAnalyticsData Analytics { get; }

        public CustomTileViewModel(CustomTileViewModelContractData data) : base(string.Empty, null)
        {
            Id = data.Id;
            // The highlight colour is parsed with no fallback, so a null or empty value goes
            // straight to ColorUtils.FromHex.
            BackgroundHighlightColor = ColorUtils.FromHex(data.BackgroundHighlightColor);
            TitleText = data.TitleText;
            TitleIconUrl = data.TitleIconUrl;
            // Null or empty colours fall back to defaults: the title and description colours
            // become white, and the description background becomes clear, meaning fully
            // transparent.
            TitleColor = string.IsNullOrEmpty(data.TitleColor) ? Color.white : ColorUtils.FromHex(data.TitleColor);
            DescriptionText = data.DescriptionText;
            DescriptionIconUrl = data.DescriptionIconUrl;
            DescriptionColor = string.IsNullOrEmpty(data.DescriptionColor) ? Color.white : ColorUtils.FromHex(data.DescriptionColor);
            DescriptionBackgroundColor = string.IsNullOrEmpty(data.DescriptionBackgroundColor) ? Color.clear : ColorUtils.FromHex(data.DescriptionBackgroundColor);
            TopIconUrl = data.TopIconUrl;
            RemoteAction = new RemoteAppAction(data.AppActionUrl);
            Analytics = new TileAddressableAnalyticsData("custom-tile", Id);
        }
    }
}
