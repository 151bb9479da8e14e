/*
 * Deserializes training plan content, the only entity type CanParse accepts, into a header,
 * buttons or tile contract chosen by the container type; other containers throw
 * ContentDataContainerTypeNotSupportedException.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Training plans: header, buttons and tile.
    /// </summary>
    public class TrainingPlanContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.TrainingPlan;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // The entity type argument is not consulted, so a caller that skips CanParse still
            // gets training plan contracts for these three containers.
            return containerType switch
            {
                ContentDataContainerType.Header => dataJson.Deserialize<TrainingPlanHeaderViewModelContractData>(options),
                ContentDataContainerType.Buttons => dataJson.Deserialize<TrainingPlanButtonsViewModelContractData>(options),
                ContentDataContainerType.Tile => dataJson.Deserialize<TrainingPlanTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
