/*
 * Tile view model for an achievement reward, which is either an avatar part item or an avatar
 * preset, chosen by the constructor called. The reward that is not passed stays null, so callers
 * must check both properties. Every instance shares the class name as ContentId and the
 * AchievementReward data type, and its analytics are keyed by the reward's Id.
 */
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Enums;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Career.Achievements.Model;

public class AchievementRewardViewModel : BaseTileViewModel
{
	public override IAddressableViewAnalyticsData Analytics { get; }
	public override string ContentId { get; }
	public override ContentDataType DataType { get; }
	public AvatarPartItem ItemReward { get; }
	public AvatarPresetData PresetReward { get; }
	public bool RewardUnlocked { get; }

	public AchievementRewardViewModel(AvatarPartItem itemReward, bool unlocked, string recommendationId = null, string captionTag = null) : base(recommendationId, captionTag)
	{
		ItemReward = itemReward;
		RewardUnlocked = unlocked;

		ContentId = nameof(AchievementRewardViewModel);
		DataType = ContentDataType.AchievementReward;

		// Reading ItemReward.Id here means a null item throws NullReferenceException during
		// construction.
		Analytics = new TileAddressableAnalyticsData(DataType, ItemReward.Id);
	}

	public AchievementRewardViewModel(AvatarPresetData presetReward, bool unlocked, string recommendationId = null, string captionTag = null) : base(recommendationId, captionTag)
	{
		PresetReward = presetReward;
		RewardUnlocked = unlocked;

		ContentId = nameof(AchievementRewardViewModel);
		DataType = ContentDataType.AchievementReward;

		// A null preset fails here in the same way, since its Id is read for analytics.
		Analytics = new TileAddressableAnalyticsData(DataType, PresetReward.Id);
	}
}
