/*
 * Loads the user's quest list from the quests API and splits it into two views. Ordinary quests
 * have no reward item id and become QuestData. The single reward quest is the first quest that has
 * a reward item id, and it is resolved to an avatar part item. A successful, non-empty fetch is
 * stored in cachedQuests. GetQuests always refetches, while the reward lookups reuse the cached
 * list when one exists.
 */
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Goal;
using Sydenor.Backend.QuestLog.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.QuestLog
{
    public class QuestLogManager : EventAggregatorSubscriber
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffQuestsClient questsClient;
        private readonly IUserAvatarManager userAvatarManager;

        /// <summary>
        /// Written only by GetQuestsFromApi after a non-empty response and never cleared here, so
        /// the reward lookups keep using the last successful list until GetQuests fetches again.
        /// </summary>
        private List<QuestContractData> cachedQuests;

        public QuestLogManager(IBffQuestsClient questsClient,
             IUserAvatarManager userAvatarManager)
            : base(null, true)
        {
            this.questsClient = questsClient ?? throw new ArgumentNullException(nameof(questsClient));
            this.userAvatarManager = userAvatarManager ?? throw new ArgumentNullException(nameof(userAvatarManager));
        }

        public async Task<List<QuestData>> GetQuests(CancellationToken ct = default)
        {
            // Always calls the API, even when a cached list exists, and so refreshes the cache on
            // success.
            List<QuestContractData> quests = await GetQuestsFromApi(ct);

            // Yields null when the fetch failed and an empty list when the API returned nothing.
            // Quests with a reward item id are left out because GetQuestLogReward reports them.
            return quests?
                .Where(q => string.IsNullOrEmpty(q.RewardItemId))
                .Select(q => new QuestData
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
                })
                .ToList();
        }

        public async Task<(AvatarPartItem Item , bool IsOpen, bool IsClaimable)> 
            GetQuestLogReward(CancellationToken ct = default)
        {
            QuestContractData rewardQuest = await GetRewardQuest(ct);

            // With no reward quest the default tuple is returned, which has a null Item and both
            // flags false. IsOpen is true only when UnlockedAt is later than DateTime.MinValue,
            // the value of an unset DateTime.
            return rewardQuest == null
                ? default
                : (await userAvatarManager.GetAvatarPartItemById(rewardQuest.RewardItemId),
                    rewardQuest.UnlockedAt > DateTime.MinValue,
                    rewardQuest.IsClaimable);
        }

        public async Task<string> GetMainRewardQuestId(CancellationToken ct)
        {
            QuestContractData quest = await GetRewardQuest(ct);

            return quest?.Id;
        }

        /// <summary>
        /// Exceptions from the client reach the caller, and the cached list is not updated after a
        /// claim.
        /// </summary>
        public async Task ClaimQuest(string questId, CancellationToken ct = default)
        {
            await questsClient.ClaimTheQuestAsync(questId, ct);
        }

        private async Task<QuestContractData> GetRewardQuest(CancellationToken ct = default)
        {
            List<QuestContractData> quests = await GetQuestsInternal(ct);
            // Yields null when loading failed, or when no quest carries a non-empty RewardItemId.
            return quests?.FirstOrDefault(q => !string.IsNullOrEmpty(q.RewardItemId));
        }

        private async Task<List<QuestContractData>> GetQuestsFromApi(CancellationToken ct = default)
        {
            try
            {
                List<QuestContractData> apiQuests = await questsClient.GetQuestsAsync(ct);

                // A null or empty response returns a fresh empty list and leaves the cache
                // untouched, so a later GetQuestsInternal call tries the API again.
                if (apiQuests.IsNullOrEmpty())
                {
                    return new List<QuestContractData>();
                }
                cachedQuests = apiQuests;

                return cachedQuests;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Unable to load questlog list data: {Cause}", e.Message);
            }

            // Reached only after an exception. Callers use ?. on the result, so a failure becomes
            // a null result rather than an error.
            return null;
        }

        private async Task<List<QuestContractData>> GetQuestsInternal(CancellationToken ct = default)
        {
            // A non-null cache, even an older one, is returned without calling the API.
            return cachedQuests ?? await GetQuestsFromApi(ct);
        }
    }
}
