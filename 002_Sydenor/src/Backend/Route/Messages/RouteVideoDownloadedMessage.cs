// ReSharper disable once CheckNamespace

namespace Sydenor.Backend.Route.Messages
{
    public class RouteVideoDownloadedMessage
    {
        /// <summary>
        /// RouteId has a public setter and can change after construction, while Removed is fixed by
        /// the constructor.
        /// </summary>
        public int RouteId { get; set; }
        public bool Removed { get; }

        public RouteVideoDownloadedMessage(int routeId, bool removed)
        {
            RouteId = routeId;
            Removed = removed;
        }
    }
}
