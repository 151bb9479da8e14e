/*
 * Wraps a reward tile view model in a tile container. Its address is the parent address extended
 * with this class's full type name.
 */
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Achievement.Content.Container
{
    public class AchievementRewardTileContainer : TileContainer<AchievementRewardTileViewModel>
    {
        public AchievementRewardTileContainer(IAddressable parentAddress, AchievementRewardTileViewModel rewardTile) 
            : base(parentAddress.WithComponent($"{typeof(AchievementRewardTileContainer)}"), rewardTile)
        {
        }
    }
}
