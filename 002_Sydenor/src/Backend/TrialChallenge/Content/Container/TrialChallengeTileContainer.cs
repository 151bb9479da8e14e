/*
 * Wraps the trial challenge overview tile in a tile container. It is addressed under its parent by
 * this container type's full name, with no per-instance part.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge.Content.Container
{
    public class TrialChallengeTileContainer : TileContainer<TrialChallengeViewModel>
    {
        public TrialChallengeTileContainer(IAddressable parentAddress, TrialChallengeViewModel challenge) : base(
            parentAddress.WithComponent($"{typeof(TrialChallengeTileContainer)}"), challenge)
        {
        }
    }
}
