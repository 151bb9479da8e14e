/*
 * Builds the challenge-related content containers (dashboard challenge tab, home tab challenge
 * lanes, challenge detail page and the achievements grid) and asks for them to be rebuilt when
 * related data changes. SetSupportedContent registers one async factory per address, and each
 * factory gets the address, a preload flag and a cancellation token. When preload is set, the
 * factory fills its lane from the challenge, global challenge, trial challenge, subscription and
 * weekly goal managers; otherwise the lane is built empty. Challenge task tiles come from an
 * in-memory cache keyed by challenge id. Incoming event-aggregator messages and the weekly goal
 * cache event publish container update messages for the affected addresses, and the activity
 * upload handler also clears cached challenge data first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Challenge.Cache;
using Sydenor.Backend.Challenge.Message;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Notification.Messages;
using Sydenor.Backend.Notification.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.Scripts.Backend.GlobalChallenge;
using PeldaRia.Utils;
using Sydenor.Backend.Route.Content.Container;

namespace Sydenor.Backend.Challenge.Content
{
    /// <summary>
    /// Serves as a sub-provider for challenge content, and also as a Caliburn.Micro handler for six
    /// message types that trigger container refreshes. Factories are only registered in
    /// SetSupportedContent.
    /// </summary>
    public class ChallengeContentProvider :
        SubContentProvider,
        IHandle<ChallengesRefreshedMessage>,
        IHandle<ChallengeRefreshedMessage>,
        IHandle<TrialChallengeContractDataRefreshedMessage>,
        IHandle<UserSubscriptionUpdatedMessage>,
        IHandle<ActivityUploadStatusMessage>,
        IHandle<NewNotificationPopUpsMessage>
    {
        /// <summary>
        /// Relative address of the home tab challenges lane container, republished by the refresh
        /// handlers alongside the absolute dashboard addresses.
        /// </summary>
        private static readonly IAddressable ChallengesSwimLane =
            new ContentContainerAddress("HomeTabChallengesSwimLaneContainerId", null, AddressType.RelativeAddress);
        
        /// <summary>
        /// Each cached task list stays valid for three minutes before the cache treats it as stale.
        /// </summary>
        private static readonly TimeSpan CacheSetupValidityTime = TimeSpan.FromMinutes(3);
        private const string ChallengeTaskCacheName = "challenge_task_cache";
        
        private readonly WeeklyGoalManager weeklyGoalManager;
        private readonly ITrialChallengeManager trialChallengeManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly IChallengeManager challengeManager;
        private readonly GlobalChallengeManager globalChallengeManager;
        /// <summary>
        /// Maps a challenge id string to that challenge's task list of workout and route view
        /// models, and is scoped per Firebase user.
        /// </summary>
        private readonly ISydenorCache<List<IContentData>> tasksCache;
        /// <summary>
        /// Id from the most recent GetChallengeDetail call, so an activity upload can refresh the
        /// detail screen that was last shown. It stays null until a detail is requested, and
        /// RefreshChallengeDetail ignores null or empty ids.
        /// </summary>
        private string lastChallengeDetailRequestedId;
        
        public ChallengeContentProvider(
            string firebaseUid,
            IChallengeManager challengeManager,
            GlobalChallengeManager globalChallengeManager,
            ICurrentDateTimeProvider dateTimeProvider,
            IWorkoutManager workoutManager,
            IRouteManager routeManager,
            WeeklyGoalManager weeklyGoalManager,
            ITrialChallengeManager trialChallengeManager,
            IUserSubscriptionManager userSubscriptionManager,
            ISydenorCacheBuilderFactory cacheBuilderFactory
        )
        {
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.globalChallengeManager = globalChallengeManager ?? throw new ArgumentNullException(nameof(globalChallengeManager));
            // The cache is memory-only and unbounded, with items expiring after
            // CacheSetupValidityTime. Its item provider is built from the date provider and the
            // challenge, workout and route managers, and the builder supplies the setup object.
            tasksCache = cacheBuilderFactory
                .GetStringCacheBuilder<List<IContentData>>(
                    ChallengeTaskCacheName,
                    (setup) => new ChallengeTaskCacheItemProvider(
                        dateTimeProvider,
                        challengeManager,
                        workoutManager,
                        routeManager,
                        setup
                    )
                )
                .WithFirebaseUid(firebaseUid)
                .WithDefaultItemTimeValidity(CacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();

            this.trialChallengeManager = trialChallengeManager ?? throw new ArgumentNullException(nameof(trialChallengeManager));
            this.userSubscriptionManager = userSubscriptionManager ?? throw new ArgumentNullException(nameof(userSubscriptionManager));
            this.weeklyGoalManager = weeklyGoalManager ?? throw new ArgumentNullException(nameof(weeklyGoalManager));
            // Subscribed only after the null check above, so a null manager throws before any
            // handler is attached; DoDisposeUnmanaged removes this handler again.
            this.weeklyGoalManager.CacheInvalidated += ReloadUserChallenges;
        }

        /// <summary>
        /// Registers factories for every address group this provider answers: challenge tab, its
        /// lane details, home tab, challenge detail and achievements.
        /// </summary>
        protected override void SetSupportedContent()
        {
            SetChallengeTabSupportedContent();
            SetChallengeTabSwimLaneDetailSupportedContent();
            SetHomeTabSupportedContent();
            SetChallengeDetailSupportedContent();
            SetAchievementsOverviewSupportedContent();
        }

        private void SetAchievementsOverviewSupportedContent()
        {
            // The completed challenges grid ignores the preload flag and always loads every
            // completed challenge, newest end date first.
            AddContainerSupport(DetailAddress.Achievements.CompletedChallengesGrid, 
                async (addr, _, _)
                    => ContentContainerFactory.CreateGrid(
                        addr, I18n.Get("AchievementsGridCompletedChallenges"),
                        SwimLanePresentationStyle.Small,
                        content: await GetAllCompletedChallengesAsync(addr)
                    )
            );
        }
        
        private void SetChallengeTabSupportedContent()
        {
            // The challenge tab page factory validates the address and builds the child lanes
            // itself.
            AddContainerSupport(DashboardAddress.ChallengeTab.Page, 
                async (addr, _, ct)
                    => await CreateDashboardChallengesTabContentContainer(addr, ct)
            );
            
            // The recommended lane has no title. Like the other tab lanes, it loads content only
            // when preload is true and is otherwise created with null content and preload false.
            AddContainerSupport(DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane,
                async (addr, preload, _) 
                    => ContentContainerFactory.CreateSwimLane(
                        addr,
                        string.Empty,
                        style: SwimLanePresentationStyle.Large,
                        content: preload ? await GetRecommendedChallengesAsync(addr) : null,
                        preload: preload
                       )
            );
            
            // My Challenges lane: weekly goals tile when goals are unfinished, then signed
            // challenges, with a show-more tile appended because this lane has a detail view.
            AddContainerSupport(DashboardAddress.ChallengeTab.UserChallengesSwimlane, 
                async (addr, preload, _)
                    => ContentContainerFactory.CreateSwimLane(
                        addr,
                        I18n.Get("ChallengeTabMyChallenges"),
                        style: SwimLanePresentationStyle.Medium,
                        content: preload ? await GetUserChallengesAsync(addr, true) : null,
                        preload: preload
                       )
            );

            // Available challenges lane sorted by end date ascending, with a show-more tile.
            AddContainerSupport(DashboardAddress.ChallengeTab.AvailableChallengesSwimlane,
                async (addr, preload, _)
                    => ContentContainerFactory.CreateSwimLane(
                        addr,
                        I18n.Get("ChallengeTabAvailableChallenges"),
                        style: SwimLanePresentationStyle.Medium,
                        content: preload ? await GetAvailableChallengesAsync(addr, true) : null,
                        preload: preload
                       )
            );

            // Completed lane holds at most seven tiles, counting the weekly goals tile when all
            // goals are done.
            AddContainerSupport(DashboardAddress.ChallengeTab.CompletedChallengesSwimlane,
                async (addr, preload, _) 
                    => ContentContainerFactory.CreateSwimLane(
                        addr, 
                        I18n.Get("ChallengeTabCompletedChallenges"),
                        style: SwimLanePresentationStyle.Medium,
                        content: preload ? await GetRecentlyCompletedChallengesAsync(addr) : null,
                        preload: preload
                       )
            );
        }

        private void SetChallengeTabSwimLaneDetailSupportedContent()
        {
            // Detail views load content regardless of preload and omit the show-more tile. The
            // content task is started here and passed unawaited into GetSwimLaneDetailAsync.
            AddContainerSupport(SwimLaneDetailAddress.ChallengeTab.UserChallenges,
                async (addr, _, _)
                    => await GetSwimLaneDetailAsync(addr, I18n.Get("ChallengeTabMyChallenges"),
                        GetUserChallengesAsync(addr), style: SwimLanePresentationStyle.Medium)
            );
            AddContainerSupport(SwimLaneDetailAddress.ChallengeTab.AvailableChallenges,
                async (addr, _, _)
                    => await GetSwimLaneDetailAsync(addr, I18n.Get("ChallengeTabAvailableChallenges"),
                        GetAvailableChallengesAsync(addr), style: SwimLanePresentationStyle.Medium)
            );
        }

        private void SetHomeTabSupportedContent()
        {
            // Full list behind the home tab challenges lane, built without a show-more tile.
            AddContainerSupport(SwimLaneDetailAddress.HomeTab.Challenges,
                async (addr, _, _)
                    => await GetSwimLaneDetailAsync(addr, I18n.Get("HomeSwimLineChallenges"),
                        GetChallengesAsync(addr), style: SwimLanePresentationStyle.Medium)
            );

            // Home tab lane shows the same list as the detail view but appends show-more, since it
            // links to SwimLaneDetailAddress.HomeTab.Challenges.
            AddContainerSupport(DashboardAddress.HomeTab.ChallengesSwimlane, async (addr, preload, _) 
                => ContentContainerFactory.CreateSwimLane(
                    addr,
                    I18n.Get("HomeSwimLineChallenges"),
                    preload: preload,
                    content: preload ? await GetChallengesAsync(addr, true) : null,
                    style: SwimLanePresentationStyle.Medium
                   )
            );
        }
        private void SetChallengeDetailSupportedContent()
        {
            // The detail page factory fetches the challenge once and shares it with the child
            // containers.
            AddContainerSupport(DetailAddress.Challenge.Page, async (addr, _, ct)
                => await CreateChallengeDetailContentContainer(addr, ct)
            );
            // Tasks grid loads workout and route tiles only when preloaded, and passes the
            // cancellation token through to the task cache.
            AddContainerSupport(DetailAddress.Challenge.TasksGrid, async (addr, preload, ct)
                => ContentContainerFactory.CreateGrid(
                    addr,
                    I18n.Get("ChallengeTasksSwimLaneTitle"),
                    style: SwimLanePresentationStyle.Medium,
                    content: preload ? await GetChallengeTasksAsync(addr, ct) : null,
                    preload: preload
                )
            );

            // The header fetches its own challenge detail only when preloaded. When built by the
            // detail page, it is requested unpreloaded and filled afterwards.
            AddContainerSupport(DetailAddress.Challenge.Header, async (addr, preload, _) 
                => ContentContainerFactory.CreateDetailPageHeader(
                    addr,
                    preload ? await GetChallengeDetail(addr) : null
                )
            );
            
            // Action buttons follow the same rule as the header: fetch when preloaded, otherwise
            // wait for injected data.
            AddContainerSupport(DetailAddress.Challenge.ActionButtons, async (addr, preload, _) 
                => ContentContainerFactory.CreateDetailPageButtons(
                    addr,
                    preload ? await GetChallengeDetail(addr) : null
                )
            );
        }

        /// <summary>
        /// Creates composite content container for the dashboard challenges tab based on the given address.
        /// </summary>
        /// <param name="address">The address to generate content container for.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>The composite content container for the challenges tab.</returns>
        private async Task<PageCompositeContentContainer> CreateDashboardChallengesTabContentContainer(IAddressable address, CancellationToken ct = default)
        {
            // Accepts only a dashboard screen address whose active tab is the challenges tab. Any
            // other address, including null, throws.
            if((address is not DashboardScreenAddress dashboardAddress) || (dashboardAddress.ActiveTab != DashboardScreenTab.ChallengesTab))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }
            
            // Child containers are resolved through the provider by component id, in display
            // order. The first three are preloaded and the completed lane is not. The nearest
            // achievements lane is created here directly, with no content.
            List<IContentContainer> containers = new()
                                                 {
                                                     await GetContentContainerAsync(address.WithComponent("RecommendedChallengesContainerId"), true, ct),
                                                     await GetContentContainerAsync(address.WithComponent("UserChallengesSwimLaneContainerId"), true, ct),
                                                     await GetContentContainerAsync(address.WithComponent("AvailableChallengesSwimLaneContainerId"), true, ct),
                                                     await GetContentContainerAsync(address.WithComponent("CompletedChallengesSwimLaneContainerId"), false, ct),
                                                     ContentContainerFactory.CreateSwimLane(
                                                         DashboardAddress.ChallengeTab.NearestAchievementsSwimlane,
                                                         I18n.Get("AchievementsSwimlaneNearestTitle"),
                                                         style: SwimLanePresentationStyle.Small
                                                        )
                                                 };
            
            return new PageCompositeContentContainer(dashboardAddress, containers);
        }
        
        private async Task<PageCompositeContentContainer> CreateChallengeDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            // Only a challenge detail screen address carries the challenge id needed below, so any
            // other address is rejected.
            if (address is not ChallengeDetailScreenAddress addr)
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // Fetched once for the whole page; this also records the id in
            // lastChallengeDetailRequestedId.
            var contentData = await GetChallengeDetail(addr);
            // The page background is the challenge logo. The null-conditional yields a null URL
            // when the view model holds no data instead of throwing.
            var meta = new ContentContainerMetaData(
                background: new BackgroundImageViewModel(
                    imageUrl: contentData.Data?.LogoUrl,
                    background: BackgroundImageViewModel.BackgroundType.Dynamic,
                    inheritBackButtonColor: true
                )
            );
            // Requested without preload, so the header and button factories skip their own
            // GetChallengeDetail round trips and the tasks grid is created with null content.
            List<IContentContainer> containers = new()
            {
                await GetContentContainerAsync(address.WithComponent("HeaderContainerId"), false, ct),
                await GetContentContainerAsync(address.WithComponent("ActionButtonsContainerId"), false, ct),
                await GetContentContainerAsync(address.WithComponent("ChallengeTasksGridContainerId"), false, ct),
            };
            
            // inject loaded data
            containers.ForEach(
                c =>
                {
                    // Only containers typed for ChallengeViewModel receive the shared detail; the
                    // tasks grid is left as returned.
                    if (c is BaseDataContentContainer<ChallengeViewModel> l)
                    {
                        l.SetData(contentData);
                    }
                }
            );
            
            return new PageCompositeContentContainer(addr, containers, meta);
        }
        
        /// <summary>
        /// Gets the recommended challenges which are not yet started and which user is not signed for.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <returns>The list of the recommended challenges.</returns>
        private async Task<List<IContentContainer>> GetRecommendedChallengesAsync(IAddressable address)
        {
            // The trial tile is shown only when a trial challenge exists and the subscription
            // reports an active trial; a missing subscription counts as inactive.
            var trialChallenge = trialChallengeManager.GetTrialChallenge();
            var hasTrialChallenge = trialChallenge != null &&
                                    (userSubscriptionManager.UserSubscription?.IsTrialActive ?? false);
            // Sets how many regular challenges are taken, so that the trial tile plus challenges
            // give four tiles. The global challenge tile is not counted: with both it and a trial,
            // the lane holds 1 + 1 + 3 = 5 tiles.
            var challengesToTake = hasTrialChallenge ? 3 : 4;
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter();

            var challenges = await challengeManager.GetChallengesAsync(filter);

            // Soonest-ending open-registration challenges come first; Take returns fewer when
            // fewer exist.
            var recommended = 
                challenges
                    .AsEnumerable()
                    .OrderBy(c => c.DateTo)
                    .Take(challengesToTake);
            
            var containers = new List<IContentContainer>();
            
            var gcData = await globalChallengeManager.GetChallengeDataAsync();
            // The global challenge tile appears only when data was returned and ShouldShowTile
            // approves it.
            var gcvm = (gcData != null && gcData.ShouldShowTile())
                            ? new GlobalChallengeViewModel(gcData) 
                            : null;
            // Tile order is fixed: global challenge first, then the trial, then the recommended
            // challenges.
            if(gcvm != null) containers.Add(new GlobalChallengeTileContainer(address, gcvm));
            
            if (hasTrialChallenge)
            {
                // The trial tile shows the subscription expiry and carries the recommended marker
                // text. UserSubscription is non-null here because hasTrialChallenge required
                // IsTrialActive to be true.
                containers.Add(new TrialChallengeTileContainer(address, new TrialChallengeViewModel(
                    trialChallenge, 
                    userSubscriptionManager.UserSubscription.ExpiresIn, 
                    trialChallenge.Id,
                    markerText: I18n.Get("TileSydenorRecommendedTag"))));
            }
            // Appended without a show-more tile, since the recommended lane has no detail view.
            containers.AddRange(recommended.ToContainerData(address));
            return containers;
        }

        /// <summary>
        /// Gets the user challenges which are not completed yet.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <param name="addShowMore">Inject SHOW MORE tile to result list (shall be disabled if tile grid cannot be extended to SWIMLANE detail).</param>
        /// <returns>The collection of the user challenges.</returns>
        private async Task<List<IContentContainer>> GetUserChallengesAsync(IAddressable address, bool addShowMore = false)
        {
            var containers = new List<IContentContainer>();
            
            // This check is the inverse of the one in GetRecentlyCompletedChallengesAsync. For the
            // same weekly goal data, the tile is placed either here, while unfinished, or in the
            // completed lane, once all are done.
            var (weeklyGoals, goalsReward) = await weeklyGoalManager.GetWeeklyGoals();
            if (!(weeklyGoals, goalsReward).AllComplete())
            {
                containers.Add(new WeeklyGoalsTileContainer(address, new WeeklyGoalsViewModel(weeklyGoals, goalsReward, goalsReward.IsClaimable)));
            }
            
            // 1. Challenges which are active or upcoming and user is signed for
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithCompletionFilter();
            // Narrows the actual-with-completion filter to challenges the user has signed up for,
            // sorted by soonest end.
            filter.IsSigned = true;
            filter.OrderByType = OrderType.EndDateTime;
            filter.OrderDirection = OrderDirection.Asc;
            // Weekly goals tile, if any, stays first; ToContainerData appends show-more after the
            // challenges when requested.
            containers.AddRange((await challengeManager.GetChallengesAsync(filter)).ToContainerData(address, addShowMore));
            return containers;
        }
        
        /// <summary>
        /// Gets the challenges which are not yet started, user can sign.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <param name="addShowMore">Inject SHOW MORE tile to result list (shall be disabled if tile grid cannot be extended to SWIMLANE detail).</param>
        /// <returns>The collection of the available challenges.</returns>
        private async Task<List<IContentContainer>> GetAvailableChallengesAsync(IAddressable address, bool addShowMore = false)
        {
            // Uses the registration filter, the same base filter as the recommended lane, but with
            // no count limit and explicit ordering.
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter();
            filter.OrderByType = OrderType.EndDateTime;
            filter.OrderDirection = OrderDirection.Asc;
            return (await challengeManager.GetChallengesAsync(filter)).ToContainerData(address, addShowMore);
        }

        /// <summary>
        /// Return all challenges already completed by user.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <returns>The collection of the recently completed challenges.</returns>
        private async Task<List<IContentContainer>> GetAllCompletedChallengesAsync(IAddressable address)
        {
            var containers = new List<IContentContainer>();
            
            // Starts from every challenge, not just actual ones, then keeps only completed ones,
            // most recently ended first.
            var filter = ChallengesQueryFilter.CreateAllChallengesFilter();
            filter.IsCompleted = true;
            filter.OrderByType = OrderType.EndDateTime;
            filter.OrderDirection = OrderDirection.Desc;
            // No show-more tile here, so the recently completed lane can safely take a prefix of
            // this list.
            containers.AddRange((await challengeManager.GetChallengesAsync(filter)).ToContainerData(address));
            
            return containers;
        }

        /// <summary>
        /// Return up to 7 recently completed challenges with all weekly goals.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <returns>The collection of the recently completed challenges.</returns>
        private async Task<List<IContentContainer>> GetRecentlyCompletedChallengesAsync(IAddressable address) 
        {
            // Tracks whether the weekly goals tile took one of the seven slots.
            var weeklyGoalsAdded = false;
            
            var containers = new List<IContentContainer>();
            
            var (weeklyGoals, goalsReward) = await weeklyGoalManager.GetWeeklyGoals();
            // Shows the tile only once every goal is complete, matching the inverse check in
            // GetUserChallengesAsync.
            if ((weeklyGoals, goalsReward).AllComplete())
            {
                weeklyGoalsAdded = true;
                containers.Add(new WeeklyGoalsTileContainer(address, new WeeklyGoalsViewModel(weeklyGoals, goalsReward, goalsReward.IsClaimable)));
            }

            var completed = await GetAllCompletedChallengesAsync(address);
            // Caps the lane at seven tiles: 6 challenges when the weekly goals tile was added,
            // otherwise 7.
            containers.AddRange(completed.Take(7 - (weeklyGoalsAdded ? 1 : 0)));
            
            return containers;
        }
        
        /// <summary>
        /// Gets the list of the challenges.
        /// </summary>
        /// <param name="address">The address of given swimlane.</param>
        /// <param name="addShowMore">Inject SHOW MORE tile to result list (shall be disabled if tile grid cannot be extended to SWIMLANE detail).</param>
        /// <returns>The collection of the challenges.</returns>
        private async Task<List<IContentContainer>> GetChallengesAsync(IAddressable address, bool addShowMore = false)
        {
            // get challenges which start max 30 days from now
            var upcomingChallengeDisplayLimit = DateTime.Now.Add(TimeSpan.FromDays(30));
            
            // 1. get all available active challenges filter displayLimit
            var filter = ChallengesQueryFilter.CreateAllActualChallengesFilter();
            // Keeps challenges starting before now plus 30 days, measured on the local system
            // clock, then sorts them. Signed challenges come first (true sorts before false in
            // descending order), then incomplete before completed, then the earliest end date. For
            // example, a signed but completed challenge still precedes an unsigned incomplete one.
            var ok = (await challengeManager.GetChallengesAsync(filter))
                      // upcoming
                      .Where(c => c.DateFrom < upcomingChallengeDisplayLimit)
                      // user signed
                      .OrderByDescending(c => c.IsSigned)
                      // incomplete
                      .ThenBy(c => c.IsCompleted)
                      .ThenBy(c => c.DateTo)
                      .ToList()
                      .ToContainerData(address);
            
            // 2. insert Trial challenge banner at the beginning
            var trialChallenge = trialChallengeManager.GetTrialChallenge();
            // Uses the same trial condition as the recommended lane; a null subscription means no
            // trial tile.
            var hasTrialChallenge = trialChallenge != null && 
                                    (userSubscriptionManager.UserSubscription?.IsTrialActive ?? false);

            if(hasTrialChallenge)
            {
                // The trial tile goes in at index 0, ahead of every challenge, and carries no
                // marker text here.
                ok.Insert(0, new TrialChallengeTileContainer(address, new TrialChallengeViewModel(trialChallenge,
                                                                                                  userSubscriptionManager.UserSubscription
                                                                                                                         .ExpiresIn,
                                                                                                  trialChallenge.Id)));
            }
            // Show-more is appended only after the trial insertion, so it stays the last tile.
            if (addShowMore) ok.AddShowMore(address);
            return await Task.FromResult(ok);
        }
        
        /// <summary>
        /// Retrieves the challenge detail for the given address.
        /// </summary>
        /// <returns>Challenge detail.</returns>
        private async Task<ChallengeViewModel> GetChallengeDetail(IAddressable address)
        {
            // Requires a detail screen address because the challenge id is read from its typed
            // property.
            if (address is not ChallengeDetailScreenAddress detailScreenAddress)
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            // Null or empty ids are rejected before any manager call.
            if (detailScreenAddress.ChallengeId.IsNullOrEmpty())
            {
                throw new ArgumentOutOfRangeException(nameof(detailScreenAddress.ChallengeId));
            }

            // Stored before the fetch, so it is updated even if the fetch then fails; the activity
            // upload handler reads it to refresh this detail.
            lastChallengeDetailRequestedId = detailScreenAddress.ChallengeId;
            return new ChallengeViewModel(await challengeManager.GetChallengeDetailAsync(detailScreenAddress.ChallengeId));
        }
        
        private async Task<List<IContentContainer>> GetChallengeTasksAsync(IAddressable address, CancellationToken ct = default)
        {
            // Accepts any address on the challenge detail page screen, and reads the id from the
            // address parameters rather than a typed property.
            if (!address.IsOfScreen(DetailAddress.Challenge.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }
            // The id must be present under the "challenge-id" key; otherwise
            // ArgumentOutOfRangeException names the address.
            if (!address.Parameters.TryGetValue("challenge-id", out var challengeId))
            {
                throw new ArgumentOutOfRangeException(nameof(address), "Missing `challenge-id` parameter in address.");
            }
            
            var challenge = await challengeManager.GetChallengeDetailAsync(challengeId);
            // A challenge with no route or workout segments has no tiles and gets an empty list
            // without touching the cache; an empty segment list also takes this path.
            if (challenge.ChallengeSegments.All(s => s.SegmentType != ChallengeSegmentType.Route
                                                && s.SegmentType != ChallengeSegmentType.Workout))
            {
                return new List<IContentContainer>();
            }
            
            // Reads through the task cache keyed by the challenge id, so repeat calls within three
            // minutes reuse the stored list unless it was invalidated.
            var activities = await tasksCache.GetAsync(challenge.Id, ct);
            return activities.Select(ToTile).ToList();
            
            IContentContainer ToTile(IContentData task)
            {
                // Only workout and route view models map to tiles. Any other item type throws,
                // failing the whole grid rather than dropping the item.
                return task switch
                {
                    WorkoutViewModel workout => new WorkoutTileContainer(address, workout),
                    RouteTileViewModel route => new RouteTileContainer(address, route),
                    _ => throw new ArgumentOutOfRangeException(nameof(task))
                };
            }
        }
        
        /// <summary>
        /// Optionally invalidates the cached challenge tasks and reloads the challenge detail.
        /// </summary>
        /// <param name="id">Id of the challenge to refresh tasks for.</param>
        private async Task RefreshChallengeDetail(string id, bool forceCacheInvalidation = false)
        {
            // A null or empty id, such as when no detail page has been opened yet, makes this a
            // no-op.
            if (!id.IsNullOrEmpty())
            {
                if (forceCacheInvalidation)
                {
                    // Invalidation happens before the update is published, so rebuilding the
                    // detail page loads fresh tasks instead of the cached list.
                    await tasksCache.InvalidateAsync(id);
                }

                // Checked after the await, because the provider may have been disposed while
                // invalidation was running.
                if (!Disposed) PublishContainerUpdateMessage(new ChallengeDetailScreenAddress(id));
            }
        }
        
        /// <summary>
        /// Runs when the weekly goal cache is invalidated, and refreshes both lanes because the
        /// weekly goals tile can move between them.
        /// </summary>
        private void ReloadUserChallenges()
        {
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.UserChallengesSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.CompletedChallengesSwimlane);
        }
        
        private void ReloadChallengesTab()
        {
            // Refreshes every challenge tab lane plus the home tab challenges lane, all of which
            // are built from challenge manager queries.
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.UserChallengesSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.AvailableChallengesSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.CompletedChallengesSwimlane);
            PublishContainerUpdateMessage(DashboardAddress.HomeTab.ChallengesSwimlane);
        }

        /// <summary>
        /// Detaches the weekly goal handler attached in the constructor, so the manager no longer
        /// calls into a disposed provider.
        /// </summary>
        protected override void DoDisposeUnmanaged()
        {
            base.DoDisposeUnmanaged();
            weeklyGoalManager.CacheInvalidated -= ReloadUserChallenges;
        }
        
        /// <summary>
        /// Handles incoming message to reload the challenges container.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        void IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message)
        {
            // A bulk challenge refresh updates the home lane (relative and detail addresses) and
            // then all challenge tab lanes.
            PublishContainerUpdateMessage(ChallengesSwimLane);
            PublishContainerUpdateMessage(SwimLaneDetailAddress.HomeTab.Challenges);
            ReloadChallengesTab();
        }
        
        /// <summary>
        /// Handles incoming message to reload the challenge detail container.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        void IHandle<ChallengeRefreshedMessage>.Handle(ChallengeRefreshedMessage message) => RefreshChallengeDetail(message.ChallengeId).AsyncCall();
        
        /// <summary>
        /// Handles incoming message to reload the challenge detail container on successful activity upload.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        async void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            // Continues only for completed, skipped or unauthenticated upload states; any other
            // state, or a null message, returns immediately.
            if (message is not {State: ActivityUploadState.Completed or ActivityUploadState.Skipped or ActivityUploadState.NotAutenticated}) return;
            
            // Waits 1.5 seconds before reloading.
            await Task.Delay(1500);
            // dispose is called?
            if (Disposed) return;
            
            // reload challenge list to get updated statistics (like earned activity points)
            // make sure we ask for latest data only when activity sync is completed and not uploading anymore
            if (challengeManager is ICachedData cachedItem) cachedItem.ClearCachedData();
            // Cached challenge data is cleared only when the manager implements ICachedData, then
            // every tab lane is republished.
            ReloadChallengesTab();
            
            // Forces task cache invalidation for the last viewed challenge so its task tiles
            // reflect the new activity; nothing happens if no detail was ever requested.
            RefreshChallengeDetail(lastChallengeDetailRequestedId, forceCacheInvalidation:true).AsyncCall();
        }
        
        /// <summary>
        /// Handles incoming message about trial challenge updated.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        void IHandle<TrialChallengeContractDataRefreshedMessage>.Handle(TrialChallengeContractDataRefreshedMessage message)
        {
            // Trial contract changes affect only the lanes that show the trial tile: the home
            // challenges lane and its detail view, and the recommended lane.
            PublishContainerUpdateMessage(ChallengesSwimLane);
            PublishContainerUpdateMessage(SwimLaneDetailAddress.HomeTab.Challenges);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane);
        }
        
        /// <summary>
        /// Handles incoming message about user subscription updates.
        /// </summary>
        /// <param name="message">The incoming message.</param>
        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            // Subscription changes can switch the trial tile on or off, so the same three
            // trial-bearing addresses are refreshed.
            PublishContainerUpdateMessage(ChallengesSwimLane);
            PublishContainerUpdateMessage(SwimLaneDetailAddress.HomeTab.Challenges);
            PublishContainerUpdateMessage(DashboardAddress.ChallengeTab.RecommendedChallengesSwimlane);
        }

        /// <summary>
        /// Called when there are new notifications to show.
        /// </summary>
        /// <param name="message">The message.</param>
        void IHandle<NewNotificationPopUpsMessage>.Handle(NewNotificationPopUpsMessage message)
        {
            // The tab is reloaded only when at least one notification carries an entity-completed
            // pop-up payload; other notifications are ignored.
            if (message.Notifications.Any(n => n.HasEntityCompletedPopUpPayload))
            {
                ReloadChallengesTab();
            }
        }
    }
}
