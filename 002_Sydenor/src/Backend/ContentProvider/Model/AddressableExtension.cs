/*
 * Reads the sort key and sort order from an address's parameters.
 */
using Sydenor.Backend.Sort;

namespace Sydenor.Backend.ContentProvider.Model
{
    public static class AddressableExtension
    {
        public static (string sortKey, SortOrder sortOrder) GetSortSettings(this IAddressable address, SortOrder defaultOrder = SortOrder.Descending)
        {
            // The TryGetParameter results are ignored, and the order string is turned into a
            // SortOrder by ToSortOrder, falling back on defaultOrder, which is Descending unless
            // the caller passes another.
            address.TryGetParameter("sort-settings-sort-key", out string sortKey);
            address.TryGetParameter("sort-settings-sort-order", out string sortOrder);
            
            return (sortKey, sortOrder.ToSortOrder(defaultOrder));
        }
    }
}
