/*
 * Wraps a challenge view model in a tile container, giving it an address nested under the parent
 * address.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge.Content.Container
{
    /// <summary>
    /// Represents a container for displaying a single global challenge tile.
    /// </summary>
    public class GlobalChallengeTileContainer : TileContainer<GlobalChallengeViewModel>
    {
        /// <summary>
        /// Uses the same address scheme as the stage tile: this container's full type name, a
        /// hyphen and challengeData's ToString(), appended to the parent as one component.
        /// </summary>
        public GlobalChallengeTileContainer(IAddressable parentAddress, GlobalChallengeViewModel challengeData) 
            : base(parentAddress.WithComponent($"{typeof(GlobalChallengeTileContainer)}-{challengeData}"), challengeData)
        {
        }
    }
}
