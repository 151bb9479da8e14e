/*
 * Wraps an achievement tile view model in a container whose address is built from the achievement
 * id.
 */
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Achievement.Content.Container
{
    public class AchievementTileContainer : TileContainer<AchievementTileViewModel>
    {
        public AchievementTileContainer(IAddressable address, AchievementTileViewModel data) 
            : base(CreateAchievementTileAddress(data, address), data)
        {
        }
        
        /// <summary>
        /// Builds a relative address from the type name plus "-" and the achievement id, so tiles
        /// for different ids get different addresses. If a parent is given, the address is attached
        /// with WithRelativePart; otherwise it is returned as built.
        /// </summary>
        private static IAddressable CreateAchievementTileAddress(AchievementTileViewModel achievement, IAddressable parentAddress = null)
        {
            IAddressable tileAddress = new ContentContainerAddress($"{typeof(AchievementTileContainer)}-{achievement.Id}", null, AddressType.RelativeAddress);
            
            if (parentAddress != null)
            {
                tileAddress = parentAddress.WithRelativePart(tileAddress);
            }
            
            return tileAddress;
        }
    }
}
