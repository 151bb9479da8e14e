/*
 * Wraps an event tile view model in a tile container. Its address adds a component built from this
 * type's full name and the event id, so each event's tile gets its own address.
 */
using JetBrains.Annotations;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Model;


namespace Sydenor.Backend.Event.Content.Container
{
    public class EventTileContainer : TileContainer<EventTileViewModel>
    {
        public EventTileContainer([NotNull] IAddressable parentAddress, [NotNull] EventTileViewModel eventModel)
            : base(parentAddress.WithComponent($"{typeof(EventTileContainer)}-{eventModel.EventId}"), eventModel)
        {
        }
    }
}
