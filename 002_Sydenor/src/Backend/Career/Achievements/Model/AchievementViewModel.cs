/*
 * Tile view model for one achievement, holding its data, unlock state and optional reward item and
 * preset. The unit system defaults to Metric.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Career.Achievements.Model;

using AnalyticsNew.Common;
using ContentProvider.Enums;

public class AchievementViewModel : BaseTileViewModel
{
	public override IAddressableViewAnalyticsData Analytics { get; }
	public override string ContentId { get; }
	public override ContentDataType DataType { get; }
	public CareerAchievementData Data { get; }
	public bool IsUnlocked { get; }
	public AvatarPartItem RewardItem { get; }
	public AvatarPresetData RewardPreset { get; }
	public UnitSystem UnitSystem { get; }

	public AchievementViewModel(CareerAchievementData data, bool isUnlocked, AvatarPartItem rewardItem, AvatarPresetData rewardPreset, string recommendationId = "", string captionTag = null, UnitSystem unitSystem = UnitSystem.Metric) : base(recommendationId, captionTag)
	{
		Data = data;
		IsUnlocked = isUnlocked;
		RewardItem = rewardItem;
		RewardPreset = rewardPreset;

		ContentId = nameof(AchievementViewModel);
		DataType = ContentDataType.Achievement;

		// Data.Id is read here, so a null data argument throws during construction, while null
		// reward arguments are stored unchecked.
		Analytics = new TileAddressableAnalyticsData(DataType, Data.Id);

		UnitSystem = unitSystem;
	}
}
