/*
 * Converts JSON text into a dynamic object tree. Objects become ExpandoObject instances keyed by
 * property name, and arrays become List<object>. Scalars become string, long, double, bool or
 * null. ParseElement recurses over the JsonDocument elements and returns plain CLR values, so the
 * tree stays usable after the document is disposed.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;

namespace Sydenor.Backend.Updater
{
    public static class ExpandoObjectHelper
    {
        public static ExpandoObject FromJson(string jsonString)
        {
            using var document = JsonDocument.Parse(jsonString);
            // A root that is not a JSON object becomes null through the as cast, while invalid
            // JSON throws from Parse.
            return ParseElement(document.RootElement) as ExpandoObject;
        }
        
        private static object ParseElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    IDictionary<string, object> expando = new ExpandoObject();
                    foreach (var property in element.EnumerateObject())
                    {
                        // A repeated property name keeps the last value, because the indexer
                        // overwrites earlier ones.
                        expando[property.Name] = ParseElement(property.Value);
                    }
                    return expando;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(ParseElement(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    // Integers that fit in a long stay long; other numbers become double, so 3
                    // gives 3L and 3.5 gives 3.5.
                    if (element.TryGetInt64(out long longValue))
                    {
                        return longValue;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                case JsonValueKind.Null:
                    return null;
                default:
                    throw new System.InvalidOperationException($"Unsupported JsonValueKind: {element.ValueKind}");
            }
        }
    }
}
