using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using PeldaRia.Analytics;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Goal.Model;

namespace Sydenor.Backend.QuestLog.Model
{
    /// <summary>
    /// The quests with the quest log's main reward: its avatar part, and whether it was already
    /// collected.
    /// </summary>
    public class QuestLogViewModel : GoalsViewModel<QuestData, (AvatarPartItem Part, bool Collected)>
    {
        public string MainRewardQuestId { get; }

        public QuestLogViewModel(List<QuestData> quests, (AvatarPartItem Part, bool Collected) reward = default,
            bool rewardClaimable = false, string mainRewardQuestId = null)
            : base(quests, reward, rewardClaimable, string.Empty)
        {
            MainRewardQuestId = mainRewardQuestId;
            Analytics = new TileAddressableAnalyticsData("quest-log", "tile");
        }

        /// <summary>
        /// The tile from the content service: its quests, without the reward quest.
        /// </summary>
        public QuestLogViewModel(List<QuestContractData> quests)
            : this(quests.Where(q => string.IsNullOrEmpty(q.RewardItemId)).Select(q => new QuestData
            {
                Id = q.Id,
                Title = q.Title,
                Description = q.Description,
                IsClaimable = q.IsClaimable,
                Experience = q.Experience,
                Coins = q.Coins,
                BadgeToReward = q.BadgeToReward,
                Goals = q.Goals,
                StartedAt = q.StartedAt,
                UnlockedAt = q.UnlockedAt,
            }).ToList())
        {
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
