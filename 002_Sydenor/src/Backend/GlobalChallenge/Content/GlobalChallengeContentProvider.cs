/*
 * Builds the containers for the global challenge detail page and refreshes dashboard swimlanes
 * when challenge state changes. SetSupportedContent registers a factory per address, and most
 * factories fetch challenge data only when preload is true. The page factory fetches the challenge
 * once and requests six children unpreloaded. It then pushes the shared challenge and leaderboard
 * view models into each child whose data type matches. The showFriendsOnly field, flipped by a
 * toggle message, chooses which leaderboard data is fetched. The isFeatureFlagEnabled field keeps
 * the last known flag value, so the dashboard refreshes only when that value really changes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.FeatureFlags.Messages;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.User;

namespace Sydenor.Backend.GlobalChallenge.Content
{
    public class GlobalChallengeContentProvider : SubContentProvider, IHandle<GlobalChallengeRefreshedMessage>, IHandle<GlobalChallengeLeaderboardToggleFriendsOnlyMessage>, IHandle<FeatureFlagChangedMessage>, IHandle<ActivityCompletedMessage>
    {
        private readonly GlobalChallengeManager challengeManager;
        private readonly IUserProfileManager userProfileManager;

        /// <summary>
        /// Starts false, is flipped by each toggle message, and is read on every leaderboard fetch.
        /// </summary>
        private bool showFriendsOnly;
        /// <summary>
        /// Seeded from the feature manager at construction, then updated only by flag change
        /// messages that carry a different value.
        /// </summary>
        private bool isFeatureFlagEnabled;

        public GlobalChallengeContentProvider(GlobalChallengeManager challengeManager, IUserProfileManager userProfileManager, IFeatureManager featureManager)
        {
            this.challengeManager = challengeManager;
            this.userProfileManager = userProfileManager;
            isFeatureFlagEnabled = featureManager.HasFlag(FeatureFlag.GlobalChallenge);
        }

        protected override void SetSupportedContent()
        {
            AddContainerSupport(DetailAddress.GlobalChallenge.Page, async (addr, _, ct) => await CreateGlobalChallengeDetailContentContainer(addr, ct));
            // With preload false, no challenge data is fetched and the header receives null.
            AddContainerSupport(DetailAddress.GlobalChallenge.Header, async (addr, preload, _) => ContentContainerFactory.CreateDetailPageHeader(addr, preload ? await GetGlobalChallenge() : null));
            AddContainerSupport(DetailAddress.GlobalChallenge.ActionButtons, async (addr, preload, _) => ContentContainerFactory.CreateDetailPageButtons(addr, preload ? await GetGlobalChallenge() : null));
            AddContainerSupport(DetailAddress.GlobalChallenge.Progress, async (addr, preload, _) => new GlobalChallengeProgressContainer(addr, preload ? await GetGlobalChallenge() : null));
            AddContainerSupport(DetailAddress.GlobalChallenge.Stages, async (addr, preload, _) =>
            {
                var title = I18n.Get("GlobalChallengeDetailStagesTitle");

                var contentItems = preload ? await GetGlobalChallengeStages(addr) : null;
                return ContentContainerFactory.CreateSwimLane(addr, title, contentItems: contentItems, preload: preload);
            });
            AddContainerSupport(DetailAddress.GlobalChallenge.SpecialReward, async (addr, preload, _) => new GlobalChallengeSpecialRewardContainer(addr, preload ? await GetGlobalChallenge() : null));
            AddContainerSupport(DetailAddress.GlobalChallenge.Leaderboard, async (addr, preload, _) => new GlobalChallengeLeaderboardContainer(addr, preload ? await GetGlobalChallengeLeaderboardData() : null));
        }

        private async Task<GlobalChallengeViewModel> GetGlobalChallenge()
        {
            // Every call fetches the challenge data again and uses the unit system of the user
            // returned at that moment.
            return new GlobalChallengeViewModel(await challengeManager.GetChallengeDataAsync(), userProfileManager.GetUser().UnitSystem, null, null);
        }

        private async Task<GlobalChallengeLeaderboardViewModel> GetGlobalChallengeLeaderboardData()
        {
            // The current showFriendsOnly value is both passed to the manager and stored in the
            // view model, so the two stay in step.
            var viewModel = new GlobalChallengeLeaderboardViewModel(await challengeManager.GetLeaderboardDataAsync(showFriendsOnly), showFriendsOnly, userProfileManager.GetUser().UnitSystem, null);
            return viewModel;
        }

        private async Task<List<IContentContainer>> GetGlobalChallengeStages(IAddressable address)
        {
            var data = await challengeManager.GetChallengeDataAsync();
            var containers = new List<IContentContainer>();

            // One tile is added per stage index; for example, three stages give tiles for indexes
            // 0, 1 and 2.
            for (var i = 0; i < data.Stages.Count; i++)
            {
                containers.Add(new GlobalChallengeStageTileContainer(address, new GlobalChallengeStageViewModel(data, i, false, null, null)));
            }

            // One more tile follows the stage tiles, built on stage index 0 with the flag set to
            // true, so three stages yield four tiles in total.
            containers.Add(new GlobalChallengeStageTileContainer(address, new GlobalChallengeStageViewModel(data, 0, true, null, null)));
            return containers;
        }

        private async Task<PageCompositeContentContainer> CreateGlobalChallengeDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            // Only the detail screen address type is accepted, because the composite below is
            // built from the cast value; any other address throws.
            if (!(address is GlobalChalleneDetailScreenAddress addr))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // The challenge is fetched before the children so that its image can set the page
            // background and the same view model can be shared below.
            var contentData = await GetGlobalChallenge();
            var meta = new ContentContainerMetaData(backgroundImage: new BackgroundImageViewModel(contentData.Data.ImageUrl, BackgroundImageViewModel.BackgroundType.Dynamic));

            // The children are awaited one after another in this fixed order, each without
            // preloading, so they carry no data yet.
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.HeaderContainerId), false, ct),
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.ActionButtonsContainerId), false, ct),
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.ProgressContainerId), false, ct),
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.StagesSwimLaneContainerId), false, ct),
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.SpecialRewardContainerId), false, ct),
                await GetContentContainerAsync(address.WithComponent(GlobalChalleneDetailScreenAddress.LeaderboardContainerId), false, ct)
            };

            // The leaderboard is fetched once, using whatever friends-only setting is current.
            var leaderboardContentData = await GetGlobalChallengeLeaderboardData();

            // Children are matched by their generic data base type; a child of neither type gets
            // no data and keeps what it was built with.
            containers.ForEach(c =>
            {
                if (c is BaseDataContentContainer<GlobalChallengeViewModel> viewModel)
                {
                    viewModel.SetData(contentData);
                }

                if (c is BaseDataContentContainer<GlobalChallengeLeaderboardViewModel> leaderboardData)
                {
                    leaderboardData.SetData(leaderboardContentData);
                }
            });

            return new PageCompositeContentContainer(addr, containers, meta);
        }

        private void RefreshDashboardTiles()
        {
            PublishContainerUpdateMessage(DashboardAddress.HomeTab.TopContentSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane);
        }

        /// <summary>
        /// Both the detail page and the dashboard swimlanes are republished, because both show
        /// challenge data.
        /// </summary>
        public void Handle(GlobalChallengeRefreshedMessage message)
        {
            //Update the challenge screen container
            PublishContainerUpdateMessage(DetailAddress.GlobalChallenge.Page);
            RefreshDashboardTiles();
        }

        public void Handle(GlobalChallengeLeaderboardToggleFriendsOnlyMessage message)
        {
            // This flips the setting rather than setting it, so two messages restore the first
            // state; only the leaderboard is republished.
            showFriendsOnly = !showFriendsOnly;
            PublishContainerUpdateMessage(DetailAddress.GlobalChallenge.Leaderboard);
        }

        void IHandle<FeatureFlagChangedMessage>.Handle(FeatureFlagChangedMessage message)
        {
            // Changes to other flags are ignored.
            if (!message.Flag.IsFeatureFlag(FeatureFlag.GlobalChallenge))
            {
                return;
            }

            var newFeatureFlagValue = message.NewAsBool;
            // A message that repeats the stored value causes no refresh, so repeated notifications
            // don't republish the swimlanes.
            if (isFeatureFlagEnabled == newFeatureFlagValue)
            {
                return;
            }

            isFeatureFlagEnabled = newFeatureFlagValue;
            RefreshDashboardTiles();
            Log.Info("Feature flags have changed. Refreshing dashboard tiles.");
        }

        /// <summary>
        /// A completed activity refreshes only the dashboard swimlanes, not the detail page.
        /// </summary>
        public void Handle(ActivityCompletedMessage message)
        {
            RefreshDashboardTiles();
        }
    }
}
