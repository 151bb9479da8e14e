/*
 * Tile containers for achievements and their rewards, each built on TileContainer with an address
 * derived from its parent's. Achievement tiles get a per-achievement address part and an
 * "achievement-id" parameter; reward tiles append a component named after their type.
 */
using Sydenor.Backend.Career.Achievements.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;

namespace Sydenor.Backend.Career.Achievements.Content.Container
{
	public class AchievementTileContainer : TileContainer<AchievementViewModel>
	{
        private const string AchievementIdParameter = "achievement-id";
		
	    public AchievementTileContainer(IAddressable address, AchievementViewModel data) : 
	        base(CreateAchievementTileAddress(data, address), data)
	    {
	    }

	    /// <summary>
	    /// typeof in the string gives the full type name, so id "42" yields
	    /// "Sydenor.Backend.Career.Achievements.Content.Container.AchievementTileContainer-42" as a
	    /// relative part, attached under the parent when one is given, then tagged
	    /// achievement-id=42.
	    /// </summary>
	    private static IAddressable CreateAchievementTileAddress(AchievementViewModel achievement, IAddressable parentAddress = null)
	    {
		    var tmpAddress = new ContentContainerAddress($"{typeof(AchievementTileContainer)}-{achievement.Data.Id}", 
			    relativeType: AddressType.RelativeAddress);
		    if (parentAddress != null)
		    {
			    tmpAddress = parentAddress.WithRelativePart(tmpAddress);
		    }
		    return tmpAddress.WithUpdatedParameter(AchievementIdParameter, achievement.Data.Id);
	    }
    }

    public class AchievementRewardTileContainer : TileContainer<AchievementRewardViewModel>
    {
	    public AchievementRewardTileContainer(IAddressable parentAddress, AchievementRewardViewModel reward) : 
		    base(parentAddress.WithComponent($"{typeof(AchievementRewardTileContainer)}"), reward)
	    {
	    }
    }
}
