/*
 * Converts a sequence of challenge items into tile containers addressed under a shared parent
 * address. It can also append a show-more entry after the tiles. An empty sequence yields an empty
 * list, or just the show-more entry when requested.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge.Content.Container;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Challenge.Content
{
    public static class ChallengeContentExtension
    {
        public static List<IContentContainer> ToContainerData(
            this IEnumerable<ChallengeItem> challenges, IAddressable address, bool showMore = false)
        {

            // Each item is wrapped in a ChallengeTileViewModel with a null recommendation id and
            // the translated caption tag "TileSydenorRecommendedTag". It is then placed in a
            // ChallengeTileContainer under the given address, keeping input order.
            var containerList = challenges.Select(c => new ChallengeTileContainer(
                address,
                new ChallengeTileViewModel(
                    c,
                    null,
                    I18n.Get("TileSydenorRecommendedTag"))
            ) as IContentContainer).ToList();

            // Runs after every tile is added, so the show-more entry comes last.
            if (showMore)
            {
                containerList.AddShowMore(address);
            }

            return containerList;
        }
    }
}
