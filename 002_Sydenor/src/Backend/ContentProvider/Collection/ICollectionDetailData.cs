/*
 * Read-only collection details: the name, slug, type string, item count and description.
 */
namespace Sydenor.Backend.ContentProvider.Collection
{
    public interface ICollectionDetailData
    {
        string Name { get; }
        string Slug { get; }
        string CollectionType { get; }
        int ItemsCount { get; }
        string Description { get; }
    }
}
