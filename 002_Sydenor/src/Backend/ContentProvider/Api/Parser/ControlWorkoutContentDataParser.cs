/*
 * Turns a control-workout content block into its typed contract for the requested container. Power
 * and slope workouts share the same two containers, header and buttons, and the entity type picks
 * the slope or power class. Any other container throws
 * ContentDataContainerTypeNotSupportedException, and CanParse limits use of this parser to those
 * two entity types.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.ControlWorkout;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Power and slope control workouts, each with a header and buttons.
    /// </summary>
    public class ControlWorkoutContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.PowerControlWorkout ||
                   entityType == ContentEntityType.SlopeControlWorkout;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            var isSlope = entityType == ContentEntityType.SlopeControlWorkout;
            // Parse doesn't check the entity type again, so anything other than slope is read as
            // power.
            return containerType switch
            {
                ContentDataContainerType.Header => isSlope ? dataJson.Deserialize<SlopeControlWorkoutHeaderViewModelContractData>(options) : dataJson.Deserialize<PowerControlWorkoutHeaderViewModelContractData>(options),
                ContentDataContainerType.Buttons => isSlope ? dataJson.Deserialize<SlopeControlWorkoutButtonsViewModelContractData>(options) : dataJson.Deserialize<PowerControlWorkoutButtonsViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
