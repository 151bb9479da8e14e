/*
 * Opens the collection detail screen for a collection deep link, built from the message's slug and
 * collection type; derived resolvers for specific collection messages can reuse this unchanged.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class BaseShowCollectionResolver<T> : DeepLinkMessageResolverBase<T> where T : BaseShowCollectionDeepLinkMessage
    {
        protected override void Resolve(T message)
        {
            Screens.NavigateTo(new CollectionDetailScreenAddress(message.CollectionSlug, message.CollectionType));
        }
    }
}
