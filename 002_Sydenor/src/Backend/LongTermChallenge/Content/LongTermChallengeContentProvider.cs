/*
 * Serves the long-term challenge detail page and its parts as content containers, each registered
 * against an address in SetSupportedContent. Every part builds a fresh view model from the
 * manager's challenge data, the user's unit system and the subscription's yearly flag. The page
 * factory requests its child containers through GetContentContainerAsync with component-suffixed
 * addresses and wraps them, with a dynamic background from the challenge image, in one composite.
 * Two bus messages trigger updates: activity completion republishes dashboard swimlanes, and a
 * challenge refresh also republishes the detail page.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.LongTermChallenge.Content.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;

namespace Sydenor.Backend.LongTermChallenge.Content
{
    /// <summary>
    /// Handles two message types, and each handler only publishes container update messages for
    /// fixed addresses.
    /// </summary>
    public class LongTermChallengeContentProvider : SubContentProvider, IHandle<ActivityCompletedMessage>, IHandle<LongTermChallengeRefreshedMessage>
    {
        private readonly LongTermChallengeManager manager;
        private readonly IUserProfileManager userProfileManager;
        private readonly IUserSubscriptionManager subscriptionManager;
        

        public LongTermChallengeContentProvider(
            LongTermChallengeManager manager,
            IUserProfileManager userProfileManager,
            IUserSubscriptionManager subscriptionManager)
        {
            this.manager = manager;
            this.userProfileManager = userProfileManager;
            this.subscriptionManager = subscriptionManager;
        }

        /// <summary>
        /// Header, buttons, map, progress and upgrade factories each call GetLongTermChallenge
        /// separately, so each builds its own view model.
        /// </summary>
        protected override void SetSupportedContent()
        {
            AddContainerSupport(DetailAddress.LongTermChallenge.Page, async (addr, _, ct) => await CreateLongTermChallengeDetailContentContainer(addr, ct));
            AddContainerSupport(DetailAddress.LongTermChallenge.Header, async (addr, _, ct) => ContentContainerFactory.CreateDetailPageHeader(addr, await GetLongTermChallenge(ct)));
            AddContainerSupport(DetailAddress.LongTermChallenge.ActionButtons, async (addr, _, ct) => ContentContainerFactory.CreateDetailPageButtons(addr, await GetLongTermChallenge(ct)));
            AddContainerSupport(DetailAddress.LongTermChallenge.Map, async (addr, _, ct) => new LongTermChallengeMapContainer(addr, await GetLongTermChallenge(ct)));
            AddContainerSupport(DetailAddress.LongTermChallenge.Progress, async (addr, _, ct) => new LongTermChallengeProgressContainer(addr, await GetLongTermChallenge(ct)));
            AddContainerSupport(DetailAddress.LongTermChallenge.Upgrade, async (addr, _, ct) => new LongTermChallengeUpgradeContainer(addr, await GetLongTermChallenge(ct)));
        }
        
        /// <summary>
        /// A new view model is built on every call; the yearly flag is read synchronously from the
        /// UserSubscription property, while the challenge data is fetched asynchronously.
        /// </summary>
        private async Task<LongTermChallengeViewModel> GetLongTermChallenge(CancellationToken ct = default)
        {
            var contractData = await manager.GetChallengeDataAsync(ct);
            return new LongTermChallengeViewModel(contractData, userProfileManager.GetUser().UnitSystem, subscriptionManager.UserSubscription.IsYearlySubscription);
        }

        private async Task<IContentContainer> CreateLongTermChallengeDetailContentContainer(IAddressable addr, CancellationToken ct)
        {
            // This awaited subscription decides below whether the upgrade section is added.
            var subscription = await subscriptionManager.GetUserSubscriptionAsync(true);
            
            var model = await GetLongTermChallenge();
            var backgroundData = new BackgroundImageViewModel(model.Data.ImageUrl, BackgroundImageViewModel.BackgroundType.Dynamic);

            var meta = new ContentContainerMetaData(null, null, backgroundData);
            
            // Children are awaited one after another in this order, which fixes their order in the
            // composite.
            var containers = new[]
            {
                await GetContentContainerAsync(addr.WithComponent("HeaderContainerId"), ct: ct),
                await GetContentContainerAsync(addr.WithComponent("ActionButtonsContainerId"), ct: ct),
                await GetContentContainerAsync(addr.WithComponent("MapContainerId"), ct: ct),
                await GetContentContainerAsync(addr.WithComponent("ProgressContainerId"), ct: ct),
            }.ToList();

            // A null subscription makes the comparison false, so the upgrade container is added
            // only when the subscription is known and not yearly.
            if(subscription?.IsYearlySubscription == false)
                containers.Add(await GetContentContainerAsync(addr.WithComponent("UpgradeContainerId"), ct: ct));
            
            return new PageCompositeContentContainer(addr, containers, meta);
        }

        /// <summary>
        /// Completing an activity updates only the dashboard tiles; the detail page is not
        /// republished.
        /// </summary>
        void IHandle<ActivityCompletedMessage>.Handle(ActivityCompletedMessage message) => RefreshDashboardTiles();
        void IHandle<LongTermChallengeRefreshedMessage>.Handle(LongTermChallengeRefreshedMessage message)
        {
            RefreshDetail();
            RefreshDashboardTiles();
        }
        
        private void RefreshDetail()
        {
            PublishContainerUpdateMessage(
                DetailAddress.LongTermChallenge.Page);
        }
        
        /// <summary>
        /// Publishes updates for the home top-content swimlane and the challenge tab's recommended
        /// swimlane.
        /// </summary>
        private void RefreshDashboardTiles()
        {
            PublishContainerUpdateMessage(
                DashboardAddress.HomeTab.TopContentSwimlane);
            PublishContainerUpdateMessage(
                DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane);
        }
    }
}
