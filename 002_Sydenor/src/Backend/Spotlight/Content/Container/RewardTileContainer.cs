/*
 * Wraps a RewardTileViewModel in a tile container whose address is the parent address extended by
 * a component named after this class's full type name.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Spotlight.Model;

#nullable enable

namespace Sydenor.Backend.Spotlight.Content.Container
{
    public class RewardTileContainer : TileContainer<RewardTileViewModel>
    {
        /// <summary>
        /// The component string is the same for every instance, so it does not depend on the reward
        /// data.
        /// </summary>
        public RewardTileContainer(IAddressable parentAddress, RewardTileViewModel data)
            : base(parentAddress.WithComponent($"{typeof(RewardTileContainer)}"), data)
        {
        }
    }
}
