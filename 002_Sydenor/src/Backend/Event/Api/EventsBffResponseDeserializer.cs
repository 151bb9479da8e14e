/*
 * Turns a JSON event-detail payload into an EventDetailContractDataWrapper. It reads the numeric
 * "eventType" field and uses it to choose which contract class the "data" field is deserialized
 * into. Read parses the whole value into a JsonDocument and passes the root to
 * ParseEventDetailData, which returns the typed data that Read then wraps. Writing is not
 * supported.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;
using ArApp.Bff.Model.Response;


namespace Sydenor.Backend.Event.Api
{
    using EventModel = ArApp.Bff.Model.Response.EventType;


    public class EventsBffResponseDeserializer : JsonConverter<EventDetailContractDataWrapper>
    {
        /// <summary>
        /// Matches only the exact wrapper type, so the nested Deserialize calls for the data
        /// classes below are not routed back into this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EventDetailContractDataWrapper);
        }


        public override EventDetailContractDataWrapper Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var parsedObject = JsonDocument.ParseValue(ref reader);
            var data = ParseEventDetailData(parsedObject.RootElement, options);
            return new EventDetailContractDataWrapper
                   {
                       EventType = data.Type,
                       Data = data
                   };
        }


        private static EventDetailContractData ParseEventDetailData([NotNull] JsonElement parsedObject, JsonSerializerOptions options)
        {
            var eventTypeNumeric = parsedObject.GetProperty("eventType").GetInt32();

            // Rejects numbers that have no enum member before the cast, so a value such as 99
            // fails here with the number in the message.
            if (!Enum.IsDefined(typeof(EventModel), eventTypeNumeric))
            {
                throw new ArgumentOutOfRangeException("contentType", $"Unknown type of event: {eventTypeNumeric}!");
            }

            var eventDataJson = parsedObject.GetProperty("data");

            var eventType = (EventModel) eventTypeNumeric;

            EventDetailContractData eventDetailData = null;
            switch (eventType)
            {
                case EventModel.Race:
                    eventDetailData = JsonSerializer.Deserialize<EventDetailContractData>(eventDataJson, options);
                    break;
                case EventModel.GroupRide:
                    eventDetailData = JsonSerializer.Deserialize<EventGroupRideDetailContractData>(eventDataJson, options);
                    break;
                // A value that is defined in the enum but has no case above, such as SelfPacedGPS,
                // still fails here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventDataJson), $"Unknown event type: {eventDataJson}!");
            }

            return eventDetailData;
        }


        public override void Write(Utf8JsonWriter writer, EventDetailContractDataWrapper value, JsonSerializerOptions options)
        {
            throw new InvalidOperationException("This converter is read-only.");
        }
    }
}
