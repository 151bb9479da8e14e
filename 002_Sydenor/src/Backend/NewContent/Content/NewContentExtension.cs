/*
 * Turns avatar parts into garage tile containers for a new-content list, one per part in the given
 * order, all sharing the same address.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.NewContent.Content.Container;
using Sydenor.Backend.NewContent.Model;

namespace Sydenor.Backend.NewContent.Content
{
    public static class NewContentExtension
    {
        public static List<IContentContainer> ToContainerData(this IEnumerable<AvatarPartItem> parts, IAddressable address, bool addShowMore = false)
        {
            var containers = parts.Select(part => new NewContentGarageItemTileContainer(address, new GarageItemViewModel(part))).ToList<IContentContainer>();

            // The show-more entry, when asked for, is added after all part tiles.
            if (addShowMore)
            {
                containers.AddShowMore(address);
            }

            return containers;
        }
    }
}
