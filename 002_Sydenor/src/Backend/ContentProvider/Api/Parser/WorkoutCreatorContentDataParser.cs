/*
 * Turns the data element of a workout creator content entry into a typed tile view model: CanParse
 * accepts only the WorkoutCreator entity type, and Parse handles only the Overview container.
 */
using System;
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Workout;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class WorkoutCreatorContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType) => entityType == ContentEntityType.WorkoutCreator;
        
        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType, JsonSerializerOptions options)
        {
            // Any other container type throws instead of returning null; entityType is not read
            // here, since the type check lives in CanParse.
            var content = containerType switch
            {
                ContentDataContainerType.Overview => dataJson.Deserialize<WorkoutCreatorTileViewModelContractData>(options),
                _ => throw new ArgumentOutOfRangeException($"Unknown container type: {containerType}")
            };

            return content;
        }
    }
}
