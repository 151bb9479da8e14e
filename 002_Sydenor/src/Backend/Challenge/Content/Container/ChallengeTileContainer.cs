/*
 * Tile container for a single challenge, addressed as a child component of its parent address.
 */
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Challenge.Content.Container
{
    public class ChallengeTileContainer : TileContainer<ChallengeTileViewModel>
    {
        /// <summary>
        /// The component name is the full type name joined to the challenge id with a hyphen, for
        /// example "Sydenor.Backend.Challenge.Content.Container.ChallengeTileContainer-42".
        /// </summary>
        public ChallengeTileContainer(ContentProvider.IAddressable parentAddress, ChallengeTileViewModel challenge) : base(
            parentAddress
                .WithComponent(string.Format("{0}-{1}", typeof(ChallengeTileContainer), challenge.Data.Id)), challenge)
        {
        }
    }
}
