/*
 * Control component for the quest log. It fetches quests from the quest log manager into its
 * QuestLogView and claims quests, logging any failure and returning false. It reloads the list
 * whenever a QuestClaimedMessage arrives through the aggregator subscription made in the base
 * Awake. Because PublishClaimMessage sends that same message, publishing after a claim refreshes
 * the list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.QuestLog;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;

namespace Sydenor.UI.Quest.Content.ControlComponents
{
    public class QuestLogControlComponent : GoalsControlComponent, IHandle<QuestClaimedMessage>
    {
        private QuestLogManager questLogManager;
        private IAvatarInfoManager avatarInfoManager;

        private QuestLogView view;
        
        public override void Awake()
        {
            base.Awake();
            // Needs a QuestLogView on the same GameObject; otherwise view stays null.
            view = GetComponent<QuestLogView>();
            questLogManager = IoC.Get<QuestLogManager>();
            avatarInfoManager = IoC.Get<IAvatarInfoManager>();
        }

        public override void PublishClaimMessage()
        {
            messenger.PublishOnUIThread(new QuestClaimedMessage());
        }

        protected override UIView GetView()
        {
            return view;
        }

        /// <summary>
        /// Fire-and-forget: the view is filled once the fetch completes, after this method has
        /// already returned to its caller.
        /// </summary>
        public override async void ReloadGoals()
        {
            var quests = await questLogManager.GetQuests(CancellationToken.None);
            view.SetGoals(quests);
        }

        public override async Task<bool> ClaimGoal(string questId)
        {
            // Analytics are sent before the claim is attempted, so a claim that fails is still
            // recorded as a claim interaction.
            await base.ClaimGoal(questId);
            try
            {
                await questLogManager.ClaimQuest(questId, CancellationToken.None);
                return true;
            }
            catch (Exception e)
            {
                log.Warn(e, "Unable to claim quest: {Cause}", e.Message);
                return false;
            }
        }

        public async Task ClearAvatarCache()
        {
            await avatarInfoManager.ClearAsync();
        }

        /// <inheritdoc />
        public void Handle(QuestClaimedMessage message)
        {
            // Handling returns before the quests are refetched, because ReloadGoals is not
            // awaited.
            ReloadGoals();
        }
    }
}
