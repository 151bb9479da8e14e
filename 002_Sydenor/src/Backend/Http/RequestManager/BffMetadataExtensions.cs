/*
 * Converts the client's response metadata into ApiOperationResponseMetadata, mapping ContentLength
 * to ContentSize and keeping null as null.
 */
using ArApp.Bff.Client;

namespace Sydenor.Backend.Http.RequestManager
{
    public static class BffMetadataExtensions
    {
        public static ApiOperationResponseMetadata FromBffMetadata(this BffResponseMetadata metadata)
        {
            return metadata == null ? null : new ApiOperationResponseMetadata { ETag = metadata.ETag, ContentSize = metadata.ContentLength };
        }
    }
}
