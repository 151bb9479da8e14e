/*
 * Builds the list of content containers for a sequence of events, one tile per event under a
 * shared parent address, optionally ending with a show-more entry.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Model;


namespace Sydenor.Backend.Event.Content
{
    public static class EventContentExtension
    {
        public static List<IContentContainer> ToContainerData(
            [NotNull] this IEnumerable<EventOverview> events,
            [NotNull] IAddressable address,
            bool addShowMore = false,
            [CanBeNull] string captionTag = null
        )
        {
            // Every tile gets the same caption tag, and ToList runs the projection now, so the
            // events are enumerated once, here.
            var containers = events
                             .Select(
                                 e => new EventTileContainer(
                                     address,
                                     new EventTileViewModel(e, captionTag)
                                 )
                             )
                             .ToList<IContentContainer>();

            // The show-more item is appended after all the tiles.
            if (addShowMore)
            {
                containers.AddShowMore(address);
            }

            return containers;
        }
    }
}
