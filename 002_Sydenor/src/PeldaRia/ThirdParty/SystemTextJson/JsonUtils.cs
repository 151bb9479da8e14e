using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sydenor.PeldaRia.ThirdParty.SystemTextJson
{
    /// <summary>
    /// JSON with the app's options: camelCase names written, names read in any case, public fields
    /// included, numbers also read from strings.
    /// </summary>
    public static class JsonUtils
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        public static string ToJSON(this object value, JsonSerializerOptions options = null) =>
            JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), options ?? Options);

        public static string ToNiceJSON(object value, JsonSerializerOptions options = null) =>
            ToJSON(value, new JsonSerializerOptions(options ?? Options) { WriteIndented = true });

        public static T ToObject<T>(string json, JsonSerializerOptions options = null) => JsonSerializer.Deserialize<T>(json, options ?? Options);

        /// <summary>
        /// A JSON object as plain values: objects as dictionaries, arrays as lists, numbers as double.
        /// </summary>
        public static IDictionary<string, object> ToDictionary(string json)
        {
            using var document = JsonDocument.Parse(json);
            return (IDictionary<string, object>)ToPlain(document.RootElement);
        }

        /// <summary>
        /// A copy of the app's options with the changes made by configure.
        /// </summary>
        public static JsonSerializerOptions MakeCopy(Action<JsonSerializerOptions> configure)
        {
            var copy = new JsonSerializerOptions(Options);
            configure?.Invoke(copy);
            return copy;
        }

        private static object ToPlain(JsonElement element) => element.ValueKind switch
        {
            JsonValueKind.Object => element.EnumerateObject().ToDictionary(p => p.Name, p => ToPlain(p.Value)),
            JsonValueKind.Array => element.EnumerateArray().Select(ToPlain).ToList(),
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };
    }

    public static class JsonOptionsProvider
    {
        public static JsonSerializerOptions GetMutableCopy() => new JsonSerializerOptions(JsonUtils.Options);
    }
}
