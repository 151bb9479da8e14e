/*
 * Deserializes quest log content into a list of quest contract data when the container is a tile;
 * CanParse accepts only the QuestLog entity type, and any other container raises
 * ContentDataContainerTypeNotSupportedException.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// The quest log tile, whose data is the list of quests.
    /// </summary>
    public class QuestLogContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.QuestLog;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The entity type argument is ignored, so only the container decides; a JSON null
            // yields a null list, not an empty one.
            return containerType switch
            {
                ContentDataContainerType.Tile => dataJson.Deserialize<List<QuestContractData>>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
