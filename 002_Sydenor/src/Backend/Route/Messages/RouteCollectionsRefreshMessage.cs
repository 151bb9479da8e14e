/*
 * Carries no data, so receivers can only go by its type.
 */
namespace Sydenor.Backend.Route.Messages
{
    public class RouteCollectionsRefreshMessage
    {
    }
}
