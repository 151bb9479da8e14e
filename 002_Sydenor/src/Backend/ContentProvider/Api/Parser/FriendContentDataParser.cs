/*
 * Turns a friend content block into the friends header or friend tile contract, chosen by
 * container, and throws ContentDataContainerTypeNotSupportedException for any other container;
 * CanParse accepts only the friend entity type.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Friend;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Friends: the list header and the friend tiles.
    /// </summary>
    public class FriendContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Friend;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The entity type isn't checked again here, so the container alone picks the class.
            return containerType switch
            {
                ContentDataContainerType.Header => dataJson.Deserialize<FriendsHeaderViewModelContractData>(options),
                ContentDataContainerType.Tile => dataJson.Deserialize<FriendTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
