using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sydenor.PeldaRia.ThirdParty.SystemTextJson
{
    /// <summary>
    /// Reads a JSON null as the type's default instead of failing.
    /// </summary>
    public class NullSkipConverter<T> : JsonConverter<T>
    {
        public override bool HandleNull => true;

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.TokenType == JsonTokenType.Null ? default : JsonSerializer.Deserialize<T>(ref reader, options);

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, options);
    }

    /// <summary>
    /// Enums as camelCase names.
    /// </summary>
    public class CamelCaseEnumConverter : JsonStringEnumConverter
    {
        public CamelCaseEnumConverter() : base(JsonNamingPolicy.CamelCase)
        {
        }
    }
}
