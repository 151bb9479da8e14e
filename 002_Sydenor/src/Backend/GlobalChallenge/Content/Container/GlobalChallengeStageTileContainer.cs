/*
 * Wraps one stage view model in a tile container whose address is derived from the parent address
 * rather than passed in.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.GlobalChallenge.Model;

namespace Sydenor.Backend.GlobalChallenge.Content.Container
{
    public class GlobalChallengeStageTileContainer : TileContainer<GlobalChallengeStageViewModel>
    {
        /// <summary>
        /// The new address component is this container's full type name, a hyphen, then the stage
        /// model's ToString() result, so two stage models with the same string form get the same
        /// address.
        /// </summary>
        public GlobalChallengeStageTileContainer(IAddressable parentAddress, GlobalChallengeStageViewModel challengeData)
            : base(parentAddress.WithComponent($"{typeof(GlobalChallengeStageTileContainer)}-{challengeData}"), challengeData)
        {
        }
    }
}
