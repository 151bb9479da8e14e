/*
 * Parsers report whether they handle an entity type, then turn a JSON element into an untyped
 * object using the given serializer options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Content;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public interface IContentDataParser
    {
        bool CanParse(ContentEntityType entityType);

        object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType container,
            JsonSerializerOptions options);
    }
}
