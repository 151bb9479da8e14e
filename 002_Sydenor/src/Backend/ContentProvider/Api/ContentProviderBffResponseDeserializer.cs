/*
 * Converts a BFF content response into a tree of content containers, choosing the shape by which
 * properties are present. An object without address becomes an AddressNotBffSupportedContainer.
 * One with compositeContainerType becomes a composite whose children are read recursively, and any
 * other object becomes a data container. ParseContentData gives each data container a typed
 * payload. An unsupported entity or container type drops just that container with a warning; other
 * errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.ContentProvider.Api.Parser;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using PeldaRia.Logging;

namespace Sydenor.Backend.ContentProvider.Api
{
    public class ContentProviderBffResponseDeserializer : JsonConverter<IContentContainerContractData>
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Checked in array order and the first match wins, so if two parsers accepted the same
        /// entity type the earlier one would be used. A type that no parser accepts makes
        /// ParseContentData throw.
        /// </summary>
        private static readonly IContentDataParser[] Parsers = new IContentDataParser[]
        {
            new RouteContentDataParser(),
            new WorkoutContentDataParser(),
            new ControlWorkoutContentDataParser(),
            new TrainingPlanContentDataParser(),
            new EventContentDataParser(),
            new TrialChallengeContentDataParser(),
            new ChallengeContentDataParser(),
            new LongTermChallengeContentDataParser(),
            new RewardContentDataParser(),
            new AchievementContentDataParser(),
            new GlobalChallengeContentDataParser(),
            new WeeklyGoalsContentDataParser(),
            new QuestLogContentDataParser(),
            new FriendContentDataParser(),
            new SpecialContentDataParser(),
        };

        public override bool CanConvert(Type objectType)
        {
            // Matches only the interface itself, so the Deserialize calls below that target the
            // concrete container classes do not come back into this converter.
            return objectType == typeof(IContentContainerContractData);
        }
        
        public override IContentContainerContractData? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var root = JsonDocument.ParseValue(ref reader).RootElement;

            if (root.TryGetProperty("address", out _) == false)
            {
                return new AddressNotBffSupportedContainer();
            }
            if (!root.TryGetProperty("compositeContainerType", out _))
            {
                return ReadDataContainer(root, options);
            }

            return ReadCompositeContainer(root, options);
        }
        
        /// <summary>
        /// Deserializes the composite's own fields, then rebuilds Containers from the raw
        /// containers array so each child gets the same composite-or-data choice as the root;
        /// children are not checked for address. If containers is missing or not an array,
        /// Containers keeps what plain deserialization set.
        /// </summary>
        private IContentContainerContractData ReadCompositeContainer(JsonElement root, JsonSerializerOptions options)
        {
            var composite = JsonSerializer.Deserialize<ContentCompositeContainerContractData>(root, options);
            if (root.TryGetProperty("containers", out var containersArray) &&
                containersArray.ValueKind == JsonValueKind.Array)
            {
                var containersList = new List<IContentContainerContractData>();
                
                foreach (var childContainerJson in containersArray.EnumerateArray())
                {
                    IContentContainerContractData? child = null;
                    
                    if (childContainerJson.TryGetProperty("compositeContainerType", out _))
                    {
                        child = ReadCompositeContainer(childContainerJson, options);
                    }
                    else 
                    {
                        child = ReadDataContainer(childContainerJson, options);
                    }

                    // A null child means its type was unsupported and it is left out, so three
                    // children with one unknown type give a list of two.
                    if(child != null)
                        containersList.Add(child);
                }

                composite.Containers = containersList;
            }

            return composite;
        }

        /// <summary>
        /// Deserializes the container's metadata first, then replaces Data with the typed object
        /// chosen from its EntityType and DataContainerType. The two not-supported exceptions
        /// become a warning and a null return, so one unknown container does not fail the whole
        /// response.
        /// </summary>
        private static IContentContainerContractData? ReadDataContainer(JsonElement dataContainer, JsonSerializerOptions options)
        {
            var container = JsonSerializer.Deserialize<ContentDataContainerContractData>(dataContainer, options);
            try
            {
                container.Data = ParseContentData(
                    dataContainer.GetProperty("data"),
                    container.EntityType,
                    container.DataContainerType,
                    options);
            }
            catch (ContentEntityTypeNotSupportedException ex)
            {
                Log.Warn(ex, "Unknown content entity type in BFF response [Address: {@Address}, Type: {Err}]",
                    container.Address, ex.ContentEntityType);
                return null;
            }
            catch (ContentDataContainerTypeNotSupportedException ex)
            {
                Log.Warn(ex, "Unknown content data container type in BFF response [Address: {@Address}, Type: {Err}]",
                    container.Address, ex.ContentDataContainerType);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to deserialize content container from BFF response [Address: {@Address}]", container.Address);
                // Any other failure, such as a missing data property, is logged with the address
                // and then propagates, which aborts the whole read.
                throw;
            }

            return container;
        }
        
        /// <summary>
        /// Also called by ContentContractDataBffResponseDeserializer, so both converters share one
        /// parser list.
        /// </summary>
        public static object ParseContentData(JsonElement dataJson, ContentEntityType entityType, 
            ContentDataContainerType containerType, JsonSerializerOptions options)
        {
            var parser = Parsers.FirstOrDefault(b => b.CanParse(entityType));
            if (parser != null)
            {
                return parser.Parse(dataJson, entityType, containerType, options);
            }

            throw new ContentEntityTypeNotSupportedException(entityType.ToString());
        }

        public override void Write(Utf8JsonWriter writer, IContentContainerContractData value, JsonSerializerOptions options)
        {
            throw new InvalidOperationException("This converter is read-only.");
        }
    }
}
