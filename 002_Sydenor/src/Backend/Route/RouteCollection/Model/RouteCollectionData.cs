/*
 * JSON models for route collections: the base class holds a collection's summary fields, and the
 * detail subclass adds its route overviews and implements ICollectionDetailData.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.ContentProvider.Collection;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Route.RouteCollection.Model
{
    public class RouteCollectionData
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("slug")] public string Slug { get; set; }
        [JsonPropertyName("collectionType")] public string CollectionType { get; set; }
        [JsonPropertyName("isEditable")] public bool IsEditable { get; set; }
        /// <summary>
        /// Read as sent by the server; nothing here ties it to the length of Routes.
        /// </summary>
        [JsonPropertyName("itemsCount")] public int ItemsCount { get; set; }
        [JsonPropertyName("thumbnails")] public RouteThumbnailsData Thumbnails { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
    }
    
    public class RouteCollectionDetailData : RouteCollectionData, ICollectionDetailData
    {
        [JsonPropertyName("routes")] public RouteOverviewData[] Routes { get; set; }
    }
}
