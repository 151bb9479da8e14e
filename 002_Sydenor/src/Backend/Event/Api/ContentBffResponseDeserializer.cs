/*
 * Reads legacy content entries from JSON as ContentContractDataOld, choosing the payload type from
 * the entry's contentType string. Read buffers the current value into a JsonDocument and maps
 * contentType to a ContentType. ParseContentBasedOnType then deserializes the data property into
 * the matching contract type with the same options. Unknown types and any parse failure are logged
 * and yield null rather than throwing, and writing is not supported.
 */
using System;
using System.Text.Json;
using ArApp.Bff.Model.Response;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.ContentProvider.Api.Parser;
using Sydenor.Backend.FeaturedContent.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Event.Api
{
    [Obsolete("This deserializer together with contract data is deprecated and will be removed in the future. Use ContentContractData instead, but be aware of backward compatibility issues!")]
    public class ContentBffResponseDeserializer : System.Text.Json.Serialization.JsonConverter<ContentContractDataOld>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ContentContractDataOld);
        }
        
        public override ContentContractDataOld Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue consumes the whole current value from the reader, so the reader ends past
            // this entry even when null is returned below.
            JsonElement root = JsonDocument.ParseValue(ref reader).RootElement;
            // Declared outside the try so the catch can log the type; it stays Unknown if the
            // failure happens before conversion.
            ContentType tileType = ContentType.Unknown;
            try
            {
                // A missing contentType property makes GetProperty throw, which the catch turns
                // into a logged null.
                string type = root.GetProperty("contentType").GetString() ?? string.Empty;
                // A failed conversion drops the entry with a warning instead of an exception.
                if (!EnumUtils<ContentType>.TryConvert(type, out tileType, false, true))
                {
                    Log.Warn("Unknown content type: {Type}", type);
                    return null;
                }
                // The caption is optional and stays null when absent, while a missing data
                // property throws and is caught below.
                string caption = root.TryGetProperty("contentCaptionTag", out var captionElem) ? captionElem.GetString() : null;
                object content = ParseContentBasedOnType(root.GetProperty("data"), tileType, options);
                return new ContentContractDataOld
                {
                    ContentCaptionTag = caption,
                    Data = content
                };
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "The content could not be parsed! Tile: {Type} Err: {Err}", tileType, ex.Message);
                return null;
            }
        }

        private static object ParseContentBasedOnType(JsonElement dataJson, ContentType type, JsonSerializerOptions options)
        {
            // Unknown and any unlisted value throw, and Read's catch turns that into null.
            object content = type switch
            {
                ContentType.Route => dataJson.Deserialize<RouteContractData>(options),
                ContentType.Workout => dataJson.Deserialize<WorkoutContractData>(options),
                ContentType.TrainingPlan => dataJson.Deserialize<TrainingPlanContractData>(options),
                ContentType.Event => dataJson.Deserialize<EventContractData>(options),
                ContentType.Unknown => throw new ArgumentOutOfRangeException(nameof(type), $"Unknown type of content: {type}!"),
                _ => throw new ArgumentOutOfRangeException(nameof(type), $"Unknown type of content: {type}!")
            };
            return content;
        }

        public override void Write(Utf8JsonWriter writer, ContentContractDataOld value, JsonSerializerOptions options)
        {
            // Serializing ContentContractDataOld with options holding this converter always
            // throws.
            throw new InvalidOperationException("This converter is read-only.");
        }
    }
}
