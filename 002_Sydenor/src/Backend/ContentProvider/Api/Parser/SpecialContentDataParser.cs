/*
 * Deserializes redirections, custom tiles and promo tiles, choosing the contract by entity type
 * alone, so the container type argument plays no part; a redirection yields a ContentAddress.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Common;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Redirections (the data is the target address), custom tiles and promo tiles.
    /// </summary>
    public class SpecialContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.AddressRedirection ||
                   entityType == ContentEntityType.CustomTile ||
                   entityType == ContentEntityType.PromoTile;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // One entity always maps to one contract in every container; an entity CanParse
            // rejects throws ContentEntityTypeNotSupportedException, unlike the container
            // exception of the other parsers.
            return entityType switch
            {
                ContentEntityType.AddressRedirection => dataJson.Deserialize<ContentAddress>(options),
                ContentEntityType.CustomTile => dataJson.Deserialize<CustomTileViewModelContractData>(options),
                ContentEntityType.PromoTile => dataJson.Deserialize<PromoTileViewModelContractData>(options),
                _ => throw new ContentEntityTypeNotSupportedException(entityType.ToString())
            };
        }
    }
}
