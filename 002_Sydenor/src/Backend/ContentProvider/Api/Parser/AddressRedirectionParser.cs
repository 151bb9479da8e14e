/*
 * Deserializes content JSON into a ContentAddress when the entity type is Address.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    public class AddressRedirectionParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Address;
        }

        /// <summary>
        /// The container type is ignored, and any other entity type throws
        /// ContentEntityTypeNotSupportedException, which CanParse lets callers avoid.
        /// </summary>
        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType _, JsonSerializerOptions options)
        {
            if (entityType == ContentEntityType.Address)
            {
                return JsonSerializer.Deserialize<ContentAddress>(dataJson, options);
            }

            throw new ContentEntityTypeNotSupportedException(entityType.ToString());
        }
    }
}
