/*
 * Intercepts each NotificationContractData that System.Text.Json reads and runs the default
 * deserialization on a copy of the options. It then applies the type check and payload cleanup
 * before returning the result.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Notification.Model;

namespace Sydenor.Backend.Notification.Api
{
    /// <summary>
    /// Read-only converter that checks the numeric type of a notification and keeps only the
    /// payload that belongs to that type.
    /// </summary>
    public class NotificationsBffResponseDeserializer : JsonConverter<NotificationContractData>
    {
        public override NotificationContractData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The copy has this converter removed; otherwise the inner Deserialize would call Read
            // again and recurse without end.
            var inner = new JsonSerializerOptions(options);
            foreach (var c in inner.Converters.OfType<NotificationsBffResponseDeserializer>().ToList())
                inner.Converters.Remove(c);
            var data = JsonSerializer.Deserialize<NotificationContractData>(ref reader, inner);
            if (data == null)
                return null;
            // Type arrives as a raw number, and a value with no NotificationType member throws
            // instead of being passed on.
            if (!Enum.IsDefined(typeof(NotificationType), data.Type))
                throw new ArgumentOutOfRangeException(nameof(data.Type), $"Unknown type of notification: {data.Type}!");
            var type = (NotificationType)data.Type;
            // For example, an EntityCompleted notification that also carries user stats keeps its
            // pop-up payload but loses UserStats.
            if (type != NotificationType.UserStatsOverview && data.NotificationCenter != null)
                data.NotificationCenter.UserStats = null;
            if (type != NotificationType.EntityCompleted && data.PopUp != null)
                data.PopUp.EntityCompleted = null;
            return data;
        }

        public override void Write(Utf8JsonWriter writer, NotificationContractData value, JsonSerializerOptions options) =>
            throw new InvalidOperationException("This converter is read-only.");
    }
}
