using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Route.RouteSegments.Deeplink
{
    /// <summary>
    /// Deeplink message for Trophies page.
    /// </summary>
    public class ShowRouteSegmentsTrophiesDeeplinkMessage : BaseSydenorDeepLinkMessage
    {
        /// <inheritdoc />
        public const string UriHostAction = "show-route-segments-trophies";

        /// <inheritdoc />
        public ShowRouteSegmentsTrophiesDeeplinkMessage(Uri uri)
            : base(
                UriHostAction,
                uri)
        {
        }
    }
}
