/*
 * Registers the quest log detail page and its two parts with the content system. A page request
 * builds the header and the data table through their own addresses and wraps them in a page
 * composite. Both parts build the same view model from three calls to the quest log manager: the
 * quests, the main reward state and the main reward quest id. A claimed quest makes the whole page
 * address publish an update, so both parts are rebuilt.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.QuestLog.Model;
using static Sydenor.Backend.ContentProvider.AddressRegistry;

namespace Sydenor.Backend.QuestLog.Content
{
    /// <summary>
    /// Supplies the quest log detail page: its header (quests and main reward) and the quest
    /// table, both from the manager; a claimed quest refreshes the page.
    /// </summary>
    public class QuestLogContentProvider : SubContentProvider, IHandle<QuestClaimedMessage>
    {
        private readonly QuestLogManager manager;

        public QuestLogContentProvider(QuestLogManager manager)
        {
            this.manager = manager;
        }

        protected override void SetSupportedContent()
        {
            // The page is only a wrapper; its content comes from resolving the header and table
            // addresses below.
            AddContainerSupport(DetailAddress.QuestLog.Page, async (addr, _, ct) => await CreatePageAsync(addr, ct));
            AddContainerSupport(DetailAddress.QuestLog.Header, async (addr, _, ct) => ContentContainerFactory.CreateDetailPageHeader(addr, await GetQuestLogAsync(ct)));
            // Header and table each call GetQuestLogAsync, so one page load asks the manager
            // twice.
            AddContainerSupport(DetailAddress.QuestLog.DataTable, async (addr, _, ct) => ContentContainerFactory.CreateDetailPageDataTable(addr, await GetQuestLogAsync(ct)));
        }

        private async Task<QuestLogViewModel> GetQuestLogAsync(CancellationToken ct)
        {
            var quests = await manager.GetQuests(ct);
            // The reward tuple gives the item, whether the reward quest is open, and whether it
            // can be claimed now.
            var (item, isOpen, isClaimable) = await manager.GetQuestLogReward(ct);
            var mainRewardQuestId = await manager.GetMainRewardQuestId(ct);
            // An open reward quest that can no longer be claimed has been collected.
            return new QuestLogViewModel(quests, (item, isOpen && !isClaimable), isClaimable, mainRewardQuestId);
        }

        private async Task<IContentContainer> CreatePageAsync(IAddressable addr, CancellationToken ct)
        {
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(addr.WithComponent("HeaderContainerId"), ct: ct),
                await GetContentContainerAsync(addr.WithComponent("DataTableContainerId"), ct: ct),
            };

            return new PageCompositeContentContainer(addr, containers);
        }

        /// <summary>
        /// Refreshes the page address rather than one part, since claiming changes both the quest
        /// list and the reward.
        /// </summary>
        void IHandle<QuestClaimedMessage>.Handle(QuestClaimedMessage message) => PublishContainerUpdateMessage(DetailAddress.QuestLog.Page);
    }
}
