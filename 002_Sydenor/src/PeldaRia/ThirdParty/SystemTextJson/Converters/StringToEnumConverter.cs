using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters
{
    /// <summary>
    /// An enum written as its name and read from its name in any case, or from its number; a name
    /// that fits no value reads as the default.
    /// </summary>
    public class StringToEnumConverter<T> : JsonConverter<T> where T : struct, Enum
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var number))
            {
                return (T)Enum.ToObject(typeof(T), number);
            }
            return reader.TokenType == JsonTokenType.String && Enum.TryParse<T>(reader.GetString(), true, out var value) ? value : default;
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
    }

    /// <summary>
    /// A TimeSpan as a number of ticks (10,000,000 a second).
    /// </summary>
    public class TimeSpanFromTicksConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.TokenType == JsonTokenType.Null ? TimeSpan.Zero : TimeSpan.FromTicks(reader.GetInt64());

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options) => writer.WriteNumberValue(value.Ticks);
    }

    /// <summary>
    /// An array whose items may be null, strings or other values; each other value reads as its JSON text.
    /// </summary>
    public class NullableStringArrayConverter : JsonConverter<string[]>
    {
        public override string[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }
            using var document = JsonDocument.ParseValue(ref reader);
            if (document.RootElement.ValueKind != JsonValueKind.Array)
            {
                return new[] { ItemText(document.RootElement) };
            }
            var items = new string[document.RootElement.GetArrayLength()];
            var i = 0;
            foreach (var item in document.RootElement.EnumerateArray())
            {
                items[i++] = ItemText(item);
            }
            return items;
        }

        public override void Write(Utf8JsonWriter writer, string[] value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, options);

        private static string ItemText(JsonElement item) => item.ValueKind switch
        {
            JsonValueKind.Null => null,
            JsonValueKind.String => item.GetString(),
            _ => item.GetRawText()
        };
    }
}
