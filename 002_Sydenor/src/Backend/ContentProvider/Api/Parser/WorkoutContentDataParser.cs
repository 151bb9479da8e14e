/*
 * Deserializes workout and workout collection JSON into contract types, chosen first by entity
 * type and then by container type, using System.Text.Json with the caller's options. Workouts
 * support the widest set of containers here (Header, Table, Buttons, Chart and Tile), while
 * collections support only Tile. Unknown entity or container types throw the matching
 * not-supported exception, and the result is returned as object for the caller to cast.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Workout;
using ArApp.Bff.Model.Content.Response.Workout.Collection;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class WorkoutContentDataParser : IContentDataParser
    {
        /// <summary>
        /// This must list the same entity types as the switch in Parse; a type added to only one of
        /// them is either never offered to this parser or accepted and then thrown on.
        /// </summary>
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Workout ||
                   entityType == ContentEntityType.WorkoutCollection;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            return entityType switch
            {
                ContentEntityType.Workout => ParseWorkout(dataJson, containerType, options),
                ContentEntityType.WorkoutCollection => ParseWorkoutCollection(dataJson, containerType, options),
                _ => throw new ContentEntityTypeNotSupportedException(entityType.ToString())
            };
        }

        private object ParseWorkoutCollection(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // A collection with any container other than Tile, such as Header, throws
            // ContentDataContainerTypeNotSupportedException.
            return containerType switch
            {
                ContentDataContainerType.Tile =>
                    dataJson.Deserialize<WorkoutCollectionTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }

        private object ParseWorkout(JsonElement dataJson, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            // Header, Table, Buttons and Chart have no counterpart for collections, so the same
            // container value can succeed here and fail in ParseWorkoutCollection.
            return containerType switch
            {
                ContentDataContainerType.Header =>
                    dataJson.Deserialize<WorkoutHeaderViewModelContractData>(options),
                ContentDataContainerType.Table => dataJson.Deserialize<WorkoutTableViewModelContractData>(options),
                ContentDataContainerType.Buttons => dataJson.Deserialize<WorkoutButtonsViewModelContractData>(options),
                ContentDataContainerType.Chart => dataJson.Deserialize<WorkoutChartViewModelContractData>(options),
                ContentDataContainerType.Tile => dataJson.Deserialize<WorkoutTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
