/*
 * Rider label visibility; Unset, the zero default, is kept apart from Show and Hide.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderLabelsVisibility
    {
        Unset,
        Show,
        Hide
    }
}
