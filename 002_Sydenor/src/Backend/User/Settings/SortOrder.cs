/*
 * Sort direction for user settings; Ascending is zero, so it is the default value.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
