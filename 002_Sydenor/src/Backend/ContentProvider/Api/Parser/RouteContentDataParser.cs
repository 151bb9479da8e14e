/*
 * Deserializes the JSON data of three route-related entity types into their view contracts. Parse
 * first settles the two tile-only entities, then treats everything else as a plain route whose
 * contract depends on the container. An unsupported combination throws
 * ContentDataContainerTypeNotSupportedException naming the container.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Routes with their detail containers, route collection tiles and segment leaderboard tiles.
    /// </summary>
    public class RouteContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Route ||
                   entityType == ContentEntityType.RouteCollectionTile ||
                   entityType == ContentEntityType.RouteSegmentLeaderboardTile;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // These checks must come before the switch, because both entities use the Tile
            // container, which the switch would map to RouteTileViewModelContractData; for
            // example, a RouteCollectionTile with a Header container throws instead of getting
            // route header data.
            if (entityType == ContentEntityType.RouteCollectionTile)
                return containerType == ContentDataContainerType.Tile ? dataJson.Deserialize<RouteCollectionTileViewModelContractData>(options) : throw new ContentDataContainerTypeNotSupportedException(containerType.ToString());
            if (entityType == ContentEntityType.RouteSegmentLeaderboardTile)
                return containerType == ContentDataContainerType.Tile ? dataJson.Deserialize<RouteSegmentLeaderboardTileViewModelContractData>(options) : throw new ContentDataContainerTypeNotSupportedException(containerType.ToString());

            // Any entity other than the two tiles reaches this switch, since Parse does not
            // recheck what CanParse accepted; Chart maps to the profile contract and Video to the
            // shared video contract.
            return containerType switch
            {
                ContentDataContainerType.Header => dataJson.Deserialize<RouteHeaderViewModelContractData>(options),
                ContentDataContainerType.Table => dataJson.Deserialize<RouteTableViewModelContractData>(options),
                ContentDataContainerType.Chart => dataJson.Deserialize<RouteProfileViewModelContractData>(options),
                ContentDataContainerType.Buttons => dataJson.Deserialize<RouteButtonsViewModelContractData>(options),
                ContentDataContainerType.Video => dataJson.Deserialize<VideoViewModelContractData>(options),
                ContentDataContainerType.Tile => dataJson.Deserialize<RouteTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
