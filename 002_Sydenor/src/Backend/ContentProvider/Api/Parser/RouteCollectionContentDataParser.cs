/*
 * Turns the data element of a route collection content entry into a typed tile view model:
 * CanParse accepts only the RouteCollection entity type, and Parse handles only the Overview
 * container.
 */
using System;
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Route;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class RouteCollectionContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType) => entityType == ContentEntityType.RouteCollection;
        
        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType, JsonSerializerOptions options)
        {
            // Any other container type throws instead of returning null; entityType is not read
            // here, since the type check lives in CanParse.
            var content = containerType switch
            {
                ContentDataContainerType.Overview => dataJson.Deserialize<RouteCollectionTileViewModelContractData>(options),
                _ => throw new ArgumentOutOfRangeException($"Unknown container type: {containerType}")
            };

            return content;
        }
    }
}
