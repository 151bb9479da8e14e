/*
 * Message naming one route collection, by slug, to refresh.
 */
namespace Sydenor.Backend.Route.Messages
{
    public class RouteCollectionRefreshMessage
    {
        public string Slug { get; }

        public RouteCollectionRefreshMessage(string slug)
        {
            Slug = slug;
        }
    }
}
