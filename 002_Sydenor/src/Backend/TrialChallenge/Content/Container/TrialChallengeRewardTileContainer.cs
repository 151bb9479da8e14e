/*
 * Wraps a trial challenge reward view model in a tile container. Its address is the parent address
 * extended by one component: this container type's full name.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge.Content.Container
{
    public class TrialChallengeRewardTileContainer : TileContainer<TrialChallengeRewardViewModel>
    {
        public TrialChallengeRewardTileContainer(IAddressable parentAddress, TrialChallengeRewardViewModel data) : base(
            parentAddress.WithComponent(typeof(TrialChallengeRewardTileContainer).ToString()), data)
        {
        }
    }
}
