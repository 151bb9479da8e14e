/*
 * Turns loaded global challenge data into a queue of reward popups and decides whether a popup
 * about the previous stage should be shown. When the challenge manager raises OnDataLoaded, the
 * handler caches the data. On the first load where the user has joined, it queues stage rewards
 * and then the final reward, and asks the manager to claim them if any were queued. The UI pulls
 * the queued rewards one at a time through GetNextRewardData. TryAddNewStagePopupAsync reuses the
 * cached data, or fetches it when none is cached, and saves the previous stage id in remote
 * settings so the popup is not repeated for that stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.GlobalChallenge
{
    public class GlobalChallengeController
    {
        private readonly GlobalChallengeManager challengeManager;
        private readonly IAvatarPartsManager avatarPartsManager;
        private readonly IUserSettingsManager settingsManager;
        /// <summary>
        /// FIFO queue filled by the enqueue methods and drained by GetNextRewardData, so stage
        /// rewards come out before the final reward.
        /// </summary>
        private readonly Queue<GlobalChallengeRewardViewModel> rewards = new Queue<GlobalChallengeRewardViewModel>();

        /// <summary>
        /// Holds the last data passed to OnDataLoaded, including null; TryAddNewStagePopupAsync
        /// fetches data only while this is null.
        /// </summary>
        private GlobalChallengeData currentData;

        /// <summary>
        /// We need this primarily for the loading dialog, so we don't miss displaying the reward popup.
        /// </summary>
        public bool WaitForDataInit => true;

        public string BackgroundImageUrl { get; private set; }

        public string LogoUrl { get; set; }
        
        public double MetersPerTierToQualify { get; private set; }
        
        public int PreviousStageIndex { get; private set; }
        
        public string PreviousStageBadge { get; set; }
        /// <summary>
        /// Cleared on the first load where the user has joined; every later load for the life of
        /// this instance enqueues nothing.
        /// </summary>
        private bool canEnqueueRewards = true;

        public GlobalChallengeController(GlobalChallengeManager challengeManager, IAvatarPartsManager avatarPartsManager, IUserSettingsManager settingsManager)
        {
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.avatarPartsManager = avatarPartsManager ?? throw new ArgumentNullException(nameof(avatarPartsManager));
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));

            // The subscription is made here, so loads raised before this controller exists are not
            // seen; the handler is fire-and-forget through AsyncCall.
            this.challengeManager.OnDataLoaded += (data) => TryEnqueueWindowsAsync(data).AsyncCall();
        }

        private async Task TryEnqueueWindowsAsync(GlobalChallengeData data)
        {
            // Cached before the checks, so even null or not-joined data replaces what
            // TryAddNewStagePopupAsync will read.
            currentData = data;
            
            if (data == null)
                return;

            if (!data.UserData.Joined)
                return;

            if (!canEnqueueRewards)
                return;
            // Cleared before the first await, so a second OnDataLoaded arriving while rewards are
            // being built returns early instead of queueing duplicates.
            canEnqueueRewards = false;

            BackgroundImageUrl = data.ImageUrl;
            LogoUrl = data.LogoUrl;

            await TryEnqueueStageRewardsAsync(data);
            await TryEnqueueFinalRewardAsync(data);

            if (rewards.Count > 0)
            {
                // Claiming happens only when something was queued, and it is not awaited.
                challengeManager.ClaimRewardsAsync().AsyncCall();
            }
        }

        public async Task<bool> TryAddNewStagePopupAsync()
        {
            if (currentData == null)
            {
                currentData = await challengeManager.GetChallengeDataAsync();
            }
            
            if (currentData == null)
            {
                return false;
            }
            
            if (!currentData.UserData.Joined)
            {
                return false;
            }
            
            // Example: stages [A Completed, B Active, C Locked] give index 1, so the previous
            // stage is A; with no Active stage the index is -1, and both -1 and 0 return false.
            var currentStageIndex = currentData.GetCurrentStageIndex();

            if (currentStageIndex <= 0)
            {
                return false;
            }
            
            PreviousStageIndex = currentStageIndex - 1;
            PreviousStageBadge = currentData.Stages[PreviousStageIndex].BadgeUrl;
            MetersPerTierToQualify = currentData.MetersPerTierToQualify;
            
            var previousStageId = currentData.Stages[PreviousStageIndex].Id;
            var config = settingsManager.GetRemoteSettings();
            
            // True when this stage id is already saved in remote settings, which blocks the popup.
            var showPopup = previousStageId.Equals(config.GlobalChallengePreviousStagePopupId);

            // The popup is wanted only when the user has no meters in the current stage, did not
            // complete the previous one, and has not been shown it yet.
            var enqueuePreviousStagePopup = currentData.GetCurrentStageContributedMeters() <= 0 && !currentData.HasUserCompletedPreviousStage() && !showPopup;
            
            if (enqueuePreviousStagePopup)
            {
                // Saving the id makes the next call for the same previous stage return false.
                settingsManager.SaveRemoteSettings(s => s.GlobalChallengePreviousStagePopupId = previousStageId);
            }
            
            return enqueuePreviousStagePopup;
        }

        /// <summary>
        /// Return the reward data of the next pending reward handler.
        /// </summary>
        public GlobalChallengeRewardViewModel GetNextRewardData()
        {
            // Returns null when nothing is pending, which signals that there are no more popups.
            if (rewards.Count == 0)
                return null;

            return rewards.Dequeue();
        }

        private async Task TryEnqueueStageRewardsAsync(GlobalChallengeData data)
        {
            foreach (var userStageData in data.UserData.Stages)
            {
                // A stage reward is queued only if the user completed it, has not claimed it, and
                // the stage itself is globally Completed.
                if (!userStageData.Completed)
                    continue;
                if (userStageData.RewardClaimed)
                    continue;
                var stageData = data.Stages.FirstOrDefault(s => s.Id.Equals(userStageData.Id));
                if (stageData == null)
                    continue;
                if (stageData.State != GlobalChallengeStageState.Completed)
                    continue;

                // The title uses a 1-based position: the third stage in the list gives 2 + 1 = 3.
                var stageIndex = data.Stages.IndexOf(stageData) + 1;
                var reward = new GlobalChallengeRewardViewModel
                {
                    LogoUrl = data.LogoUrl,
                    Coins = stageData.VirtualRewards.Coins,
                    Experience = stageData.VirtualRewards.Experience,
                    Title = I18n.Get("GlobalChallengeRewardPopupTitleStage", stageIndex),
                    Message = I18n.Get("GlobalChallengeRewardPopupMessage"),
                    BadgeUrl = stageData.BadgeUrl
                };

                await TryAddPartInfo(reward, stageData.VirtualRewards.Parts);

                rewards.Enqueue(reward);
            }
        }

        private async Task TryEnqueueFinalRewardAsync(GlobalChallengeData data)
        {
            // The user can claim the challenge reward only if all the challenge stages are completed
            if (data.Stages.Any(s => s.State != GlobalChallengeStageState.Completed))
                return;
            // Beyond all stages being Completed, the user must also have completed the challenge
            // and not have claimed it; the reward uses challenge-level rewards and the trophy
            // badge.
            if (!data.UserData.Completed)
                return;
            if (data.UserData.RewardClaimed)
                return;

            var reward = new GlobalChallengeRewardViewModel
            {
                LogoUrl = data.LogoUrl,
                Coins = data.VirtualRewards.Coins,
                Experience = data.VirtualRewards.Experience,
                Title = I18n.Get("GlobalChallengeRewardPopupTitleFinal"),
                Message = I18n.Get("GlobalChallengeRewardPopupMessage"),
                BadgeUrl = data.TrophyBadgeUrl
            };

            await TryAddPartInfo(reward, data.VirtualRewards.Parts);

            rewards.Enqueue(reward);
        }

        private async Task TryAddPartInfo(GlobalChallengeRewardViewModel reward, List<GlobalChallengeVirtualRewardAvatarPartData> parts)
        {
            foreach (var part in parts)
            {
                // Parts with an empty Id are skipped without a lookup.
                if (string.IsNullOrEmpty(part.Id))
                    continue;

                var avatarDetails = await avatarPartsManager.GetPartAsync(part.Id);
                // A null lookup ends the loop, so later parts are not added, but the caller still
                // queues the reward with the parts gathered so far.
                if (avatarDetails == null)
                    return;

                reward.Parts.Add(new GlobalChallengeRewardPartViewModel
                {
                    PartCategory = avatarDetails.Category,
                    PartIconUrl = part.ImageUrl,
                    PartTitle = avatarDetails.Title
                });
            }
        }
    }
}
