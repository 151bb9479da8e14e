/*
 * Deserializes reward content into RewardTileViewModelContractData; CanParse accepts only the
 * Reward entity type, and Parse accepts only the Tile container.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Common;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Reward tiles.
    /// </summary>
    public class RewardContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Reward;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Any other container, such as Header, throws with the container name rather than
            // returning null.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<RewardTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
