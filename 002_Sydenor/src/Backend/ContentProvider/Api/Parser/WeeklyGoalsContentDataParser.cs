/*
 * Deserializes weekly goals JSON into the contract type chosen by the container type: an overview
 * tile, a header or a table. It claims only the WeeklyGoals entity type, and any other entity or
 * container type throws a not-supported exception.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.WeeklyGoals;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class WeeklyGoalsContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.WeeklyGoals;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Parse checks the entity type itself as well, so a call that skips CanParse with
            // another type throws instead of deserializing.
            return entityType switch
            {
                ContentEntityType.WeeklyGoals => ParseWeeklyGoals(dataJson, containerType, options),
                _ => throw new ContentEntityTypeNotSupportedException(entityType.ToString())
            };
        }

        private object ParseWeeklyGoals(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Buttons and Chart containers are not handled for weekly goals and reach the
            // exception.
            return containerType switch
            {
                ContentDataContainerType.Tile =>
                    dataJson.Deserialize<WeeklyGoalsOverviewTileViewModelContractData>(options),
                ContentDataContainerType.Header =>
                    dataJson.Deserialize<WeeklyGoalsHeaderViewModelContractData>(options),
                ContentDataContainerType.Table =>
                    dataJson.Deserialize<WeeklyGoalsTableViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
