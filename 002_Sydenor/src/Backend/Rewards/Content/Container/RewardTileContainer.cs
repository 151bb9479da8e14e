/*
 * Wraps a reward tile view model in a tile container whose address extends the parent's with the
 * container type name and the reward's id.
 */
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Rewards.Content.Container
{
    public class RewardTileContainer : TileContainer<RewardTileViewModel>
    {
        public RewardTileContainer(IAddressable parentAddress, RewardTileViewModel reward)
            : base(parentAddress.WithComponent($"{typeof(RewardTileContainer)}-{reward.Id}"),
                reward)
        {
        }
    }
}
