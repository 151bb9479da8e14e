/*
 * Defines a content container for creating an event; it carries an address but no data, since null
 * is passed as its content.
 */
using JetBrains.Annotations;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;


namespace Sydenor.Backend.Event.Content.Container
{
    public class EventCreateContainer : BaseDataContentContainer<IContentData>
    {
        public EventCreateContainer([NotNull] IAddressable address) : base(address, null)
        {
        }
    }
}
