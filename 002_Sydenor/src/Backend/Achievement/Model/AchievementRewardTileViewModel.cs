/*
 * Tile view model for an achievement reward, built from a contract that may carry an avatar part,
 * a preset or neither.
 */
using ArApp.Bff.Model.Content.Response.Achievement;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Achievement.Model
{
    public class AchievementRewardTileViewModel : BaseTileViewModel
    {
        public override IAddressableViewAnalyticsData Analytics
        {
            get;
        }
        
        public PartDetailData ItemReward
        {
            get;
        }

        public AvatarPresetData PresetReward
        {
            get;
        }
        
        public bool RewardUnlocked
        {
            get;
        }

        public AchievementRewardTileViewModel(AchievementRewardTileViewModelContractData container) : base(null, null)
        {
            // Each reward is converted only when present, so a missing part or preset leaves the
            // matching property null.
            ItemReward = container.PartReward?.ToPartDetailData();
            PresetReward = container.PresetReward?.ToAvatarPresetData();
            RewardUnlocked = container.RewardUnlocked;
            
            // The analytics id falls back from the part id to the preset id, then to an empty
            // string, so a tile with both rewards reports the part.
            Analytics = new TileAddressableAnalyticsData("achievement-reward", ItemReward?.Id ?? PresetReward?.Id ?? string.Empty);
        }
    }
}
