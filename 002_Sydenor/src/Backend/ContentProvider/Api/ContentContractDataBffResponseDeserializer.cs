/*
 * Turns one JSON object holding entityType, dataContainerType and data into a ContentContractData.
 * It reads the two integer codes as enum values and hands the data element to the shared parser
 * list in ContentProviderBffResponseDeserializer.ParseContentData. Reading is the only direction,
 * since writing throws. Any failure while reading is logged as a warning and yields null instead
 * of an exception.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Content;
using PeldaRia.Logging;

namespace Sydenor.Backend.ContentProvider.Api
{
    public class ContentContractDataBffResponseDeserializer : JsonConverter<ContentContractData>
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ContentContractData);
        }
        
        public override ContentContractData? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // ParseValue consumes the whole JSON value and leaves the reader past it, which a
            // converter must do even when it returns null.
            var root = JsonDocument.ParseValue(ref reader).RootElement;
            // Declared before the try so that the warning can log whichever codes were read before
            // a failure; otherwise they stay at the enum default.
            var entityType = default(ContentEntityType);
            var containerType = default(ContentDataContainerType);

            try
            {
                entityType = (ContentEntityType)root.GetProperty("entityType").GetInt32();
                containerType = (ContentDataContainerType)root.GetProperty("dataContainerType")
                    .GetInt32();
                var data = ContentProviderBffResponseDeserializer.ParseContentData(
                    root.GetProperty("data"),
                    entityType,
                    containerType,
                    options);

                return new ContentContractData
                {
                    EntityType = entityType,
                    DataContainerType = containerType,
                    Data = data
                };
            }
            catch (Exception ex)
            {
                Log.Warn(ex,
                    "The content could not be parsed! Entity: {EntityType}, ContainerType: {Type}, Err: {Err}",
                    entityType, containerType, ex.Message);
                return null;
            }
        }

        public override void Write(Utf8JsonWriter writer, ContentContractData value, JsonSerializerOptions options)
        {
            throw new InvalidOperationException("This converter is read-only.");
        }
    }
}
