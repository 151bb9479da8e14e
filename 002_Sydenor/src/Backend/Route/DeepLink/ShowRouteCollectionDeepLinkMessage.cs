/*
 * Deep-link message for the "show-route-collection" action, handing the URI to the collection base
 * class and reporting "Route" as its collection type.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using System;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.DeepLink
{
    public class ShowRouteCollectionDeepLinkMessage : BaseShowCollectionDeepLinkMessage
    {
        public const string UriHostAction = "show-route-collection";

        public ShowRouteCollectionDeepLinkMessage(Uri uri) : base(uri, UriHostAction)
        {
        }

        public override string CollectionType => "Route";
    }
}
