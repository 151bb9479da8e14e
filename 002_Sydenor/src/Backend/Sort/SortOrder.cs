/*
 * Ascending is zero, so a default value sorts ascending.
 */
namespace Sydenor.Backend.Sort
{
    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }
}
