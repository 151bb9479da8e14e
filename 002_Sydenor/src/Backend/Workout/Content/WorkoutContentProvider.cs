/*
 * Maps screen and component addresses to factories that build content containers for the workout
 * tab, the workout and training plan detail pages, the home tab swimlanes and workout search. It
 * also handles event-aggregator messages by asking for affected containers to be rebuilt.
 * SetSupportedContent registers one factory per address, plus load-more handlers for the paged
 * lists. Page factories build their children by resolving component addresses through
 * GetContentContainerAsync, mostly with preload false, so the child factories return empty,
 * unloaded containers. On detail pages, the view model the page already fetched is then pushed
 * into children through SetData. The handlers at the end call PublishContainerUpdateMessage for
 * the addresses whose data changed, and some first force-refresh the featured tiles so the rebuilt
 * swimlane sees new data.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.FeaturedContent;
using Sydenor.Backend.FeaturedContent.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Content;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Messages;
using Sydenor.Backend.TrainingPlan.Model;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Messages;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.Search;
using Sydenor.Backend.Workout.WorkoutCollection.Messages;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Sort;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using static Sydenor.Backend.ContentProvider.Container.ContentContainerFactory;

// ReSharper disable once CheckNamespace

namespace Sydenor.Backend.Workout.Content
{
    /// <summary>
    /// Content provider for workout-related screens, and a subscriber to the six message types
    /// listed below; each handler is implemented explicitly in the Messages region.
    /// </summary>
    public class WorkoutContentProvider :
        SubContentProvider,
        IHandle<WorkoutDetailRefreshedMessage>,
        IHandle<ActivityUploadStatusMessage>,
        IHandle<UserDataChangedMessage>,
        IHandle<TrainingPlanUpdatedMessage>,
        IHandle<SelectedRouteForWorkoutMessage>,
        IHandle<WorkoutCollectionDetailRefreshedMessage>
    {
        /// <summary>
        /// Address parameter key shared by two places: CreateTrainingPlanDetailContentContainer
        /// writes a block's name under this key, and the TrainingPlanWorkouts factory reads it back
        /// as the swimlane title.
        /// </summary>
        private const string TrainingPlanParamName = "training-plan-name";

        /// <summary>
        /// Source of the featured tiles for the top-content swimlane; several message handlers
        /// force-refresh it before republishing that swimlane.
        /// </summary>
        private readonly FeaturedContent.IFeaturedContentManager featuredContentManager;
        private readonly IWorkoutManager workoutManager;
        private readonly ITrainingPlanManager trainingPlanManager;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserProfileManager userProfileManager;
        private readonly IFeatureFlagManager featureFlagManager;
        /// <summary>
        /// Supplies home-tab recommended workouts and their token-based next pages.
        /// </summary>
        private readonly RecommendationManager recommendationManager;

        /// <summary>
        /// Stores the injected managers only; factories are registered later through
        /// SetSupportedContent, which the base class invokes.
        /// </summary>
        public WorkoutContentProvider(
                FeaturedContent.IFeaturedContentManager featuredContentManager,
                IWorkoutManager workoutManager,
                ITrainingPlanManager trainingPlanManager,
                IUserSettingsManager userSettingsManager,
                IUserProfileManager userProfileManager,
                IFeatureFlagManager featureFlagManager,
                RecommendationManager recommendationManager
            )
        {
            this.workoutManager = workoutManager;
            this.trainingPlanManager = trainingPlanManager;
            this.featuredContentManager = featuredContentManager;
            this.userSettingsManager = userSettingsManager;
            this.userProfileManager = userProfileManager;
            this.featureFlagManager = featureFlagManager;
            this.recommendationManager = recommendationManager;
        }

        /// <summary>
        /// Starts fetching the featured tiles without a forced refresh and without awaiting it, so
        /// base initialization does not wait for that request.
        /// </summary>
        public override Task<bool> InitializeContentProvider(CancellationToken ct = default)
        {
            featuredContentManager.GetWorkoutsFeaturedTiles(false, ct).AsyncCall();
            return base.InitializeContentProvider(ct);
        }

        /// <summary>
        /// Registers every address this provider serves, grouped by screen. Search gets both a
        /// container factory and a load-more handler on the same page address.
        /// </summary>
        protected override void SetSupportedContent()
        {
            SetWorkoutTabSupportedContent();
            SetWorkoutDetailSupportedContent();
            SetTrainingPlanDetailSupportedContent();
            SetWorkoutTabSwimlanesDetailsSupportedContent();
            SetHomeTabSupportedContent();

            AddContainerSupport<IContentContainer>(
                AddressRegistry.Other.SearchWorkoutsAddress.Page,
                async (addr, _, ct) => await CreateSearchContentContainer(addr, ct)
            );
            AddLoadMoreSupport<IContentContainer>(
                AddressRegistry.Other.SearchWorkoutsAddress.Page,
                async (addr, context, ct) => await SearchLoadMore(addr, context, ct)
            );
        }

        /// <summary>
        /// Workout tab swimlanes share one pattern: with preload true the data is fetched now and
        /// the lane is marked loaded; with preload false the lane is created with null data and
        /// loaded false.
        /// </summary>
        private void SetWorkoutTabSupportedContent()
        {
            AddContainerSupport<IContentContainer>(
                AddressRegistry.DashboardAddress.WorkoutTab.Page,
                async (addr, _, ct) => await CreateDashboardWorkoutTabContentContainer(addr, ct)
            );
            // The top-content lane has an empty title and the Large style, unlike the other lanes
            // on this tab, which use Medium.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.WorkoutTopContentSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        string.Empty,
                        null,
                        SwimLanePresentationStyle.Large,
                        preload ? await GetTopContentAsync(addr, ct) : null,
                        loaded: preload
                    )
            );
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.LatestWorkoutSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneLatestOfficialWorkouts"),
                        null,
                        SwimLanePresentationStyle.Medium,
                        preload ? await GetSydenorWorkoutsAsync(addr, addShowMore: true, ct) : null,
                        loaded: preload
                    )
            );
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.IronManWorkoutsSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneTriathleteWorkouts"),
                        null,
                        SwimLanePresentationStyle.Medium,
                        preload ? await GetIronManWorkoutsAsync(addr, addShowMore: true, ct) : null,
                        loaded: preload
                    )
            );
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.TrendingWorkoutsSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneTrendingWorkouts"),
                        null,
                        SwimLanePresentationStyle.Medium,
                        preload ? await GetTrendingWorkoutsAsync(addr, addShowMore: true, ct) : null,
                        loaded: preload
                    )
            );
            // Training plans pass ct before addShowMore because GetTrainingPlansAsync takes its
            // parameters in that order.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.LatestTrainingPlansSwimLane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneLatestOfficialTrainingPlans"),
                        null,
                        SwimLanePresentationStyle.Medium,
                        preload ? await GetTrainingPlansAsync(addr, ct, addShowMore: true) : null,
                        loaded: preload
                    )
            );
            // The upload container needs no data, so preload and the token are ignored and the
            // result is wrapped in a completed task.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.WorkoutTab.UploadWorkoutContainer,
                (addr, _, _) =>
                    Task.FromResult(
                        (IContentContainer)new WorkoutUploadContainer(addr)
                    )
            );
        }

        /// <summary>
        /// Registers the full-list detail screens behind each swimlane's show-more tile. The data
        /// task is created here and handed to GetSwimLaneDetailAsync unawaited, and detail lists
        /// are fetched without a show-more tile.
        /// </summary>
        private void SetWorkoutTabSwimlanesDetailsSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.LatestOfficialWorkouts,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneLatestOfficialWorkouts"),
                        GetSydenorWorkoutsAsync(addr, ct: ct)
                    )
            );
            // Training plan thumbnails are shown uncropped here and in the home-tab training plan
            // detail.
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.LatestOfficialTrainingPlans,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneLatestOfficialTrainingPlans"),
                        GetTrainingPlansAsync(addr, ct),
                        cropThumbnailToShape: false
                    )
            );
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.IronManWorkouts,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneTriathleteWorkouts"),
                        GetIronManWorkoutsAsync(addr, ct: ct)
                    )
            );
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.TrendingWorkouts,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("WorkoutsTabSwimLaneTrendingWorkouts"),
                        GetTrendingWorkoutsAsync(addr, ct: ct)
                    )
            );

            // This overload takes the handler first and the address second, unlike the generic
            // calls that follow.
            AddLoadMoreSupport(
                async (addr, context, ct) => await LoadMoreSydenorWorkoutsAsync(addr, context, ct),
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.LatestOfficialWorkouts
            );
            AddLoadMoreSupport<IContentContainer>(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.IronManWorkouts,
                async (addr, context, ct) => await LoadMoreIronManWorkoutsAsync(addr, context, ct)
            );
            AddLoadMoreSupport<IContentContainer>(
                AddressRegistry.SwimLaneDetailAddress.WorkoutTab.TrendingWorkouts,
                async (addr, context, ct) => await LoadMoreTrendingWorkoutsAsync(addr, context, ct)
            );
            // The home-tab recommended workouts load-more is registered in this method rather than
            // in SetHomeTabSupportedContent, next to the other swimlane detail load-more handlers.
            AddLoadMoreSupport(
                async (addr, context, ct) => await LoadMoreRecommendedWorkoutsAsync(addr, context, ct),
                AddressRegistry.SwimLaneDetailAddress.HomeTab.RecommendedWorkouts
            );
        }

        /// <summary>
        /// Each workout detail component fetches the full WorkoutDetailViewModel itself only when
        /// preloaded. When built by CreateWorkoutDetailContentContainer with preload false, it gets
        /// null here and receives the data through SetData instead.
        /// </summary>
        private void SetWorkoutDetailSupportedContent()
        {
            AddContainerSupport<IContentContainer>(
                AddressRegistry.DetailAddress.Workout.Page,
                async (addr, _, ct) => await CreateWorkoutDetailContentContainer(addr, ct)
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Workout.Header,
                async (addr, preload, ct) =>
                    CreateDetailPageHeader(
                        addr,
                        preload ? await GetWorkoutDetailContentAsync(addr, ct) : null
                    )
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Workout.ActionButtons,
                async (addr, preload, ct) =>
                    CreateDetailPageButtons(
                        addr,
                        preload ? await GetWorkoutDetailContentAsync(addr, ct) : null
                    )
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Workout.DataTable,
                async (addr, preload, ct) =>
                    CreateDetailPageDataTable(
                        addr,
                        preload ? await GetWorkoutDetailContentAsync(addr, ct) : null
                    )
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Workout.Graph,
                async (addr, preload, ct) =>
                    CreateDetailPageDataGraph(
                        addr,
                        preload ? await GetWorkoutDetailContentAsync(addr, ct) : null
                    )
            );
            // Similar workouts are other workouts from the same collection as the shown workout;
            // see GetSimilarWorkoutsAsync.
            AddContainerSupport(
                AddressRegistry.DetailAddress.Workout.AlternativesWorkoutsSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("WorkoutDetailSimilarWorkoutsSwimLaneTitle"),
                        style: SwimLanePresentationStyle.Medium,
                        data: preload ? await GetSimilarWorkoutsAsync(addr, ct) : null,
                        loaded: preload
                    )
            );
        }

        /// <summary>
        /// Training plan detail follows the same pattern as workout detail, plus one workouts
        /// swimlane per plan block.
        /// </summary>
        private void SetTrainingPlanDetailSupportedContent()
        {
            AddContainerSupport<IContentContainer>(
                AddressRegistry.DetailAddress.TrainingPlan.Page,
                async (addr, _, ct) => await CreateTrainingPlanDetailContentContainer(addr, ct)
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.TrainingPlan.Header,
                async (addr, preload, ct) =>
                    CreateDetailPageHeader(
                        addr,
                        preload
                            ? await GetTrainingPlanDetailContentAsync(addr, ct)
                            : null
                    )
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.TrainingPlan.ActionButtons,
                async (addr, preload, ct) =>
                    CreateDetailPageButtons(
                        addr,
                        preload
                            ? await GetTrainingPlanDetailContentAsync(addr, ct)
                            : null
                    )
            );
            // The title and the workout list both come from parameters that
            // CreateTrainingPlanDetailContentContainer puts on the block's address, not from a
            // fresh plan fetch.
            AddContainerSupport(
                AddressRegistry.DetailAddress.TrainingPlan.TrainingPlanWorkouts,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        title: addr.GetParameter(TrainingPlanParamName),
                        style: SwimLanePresentationStyle.Medium,
                        data: preload ? await FetchWorkoutsForBlockAsync(addr, ct) : null,
                        loaded: preload
                    )
            );
        }

        /// <summary>
        /// The home tab reuses the training plan and recommendation fetchers. Its swimlane previews
        /// carry a show-more tile, while its detail screens fetch without one.
        /// </summary>
        private void SetHomeTabSupportedContent()
        {
            AddContainerSupport(
                AddressRegistry.DashboardAddress.HomeTab.TrainingPlansSwimLane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("HomeSwimLaneTrainingPlans"),
                        style: SwimLanePresentationStyle.Medium,
                        data: preload ? await GetTrainingPlansAsync(addr, ct, addShowMore: true) : null,
                        loaded: preload
                    )
            );
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.HomeTab.TrainingPlans,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("HomeSwimLaneTrainingPlans"),
                        GetTrainingPlansAsync(addr, ct),
                        cropThumbnailToShape: false
                    )
            );
            // Passing true for addShowMore also means forceRefresh is false in
            // FetchRecommendedWorkouts, so the preview lane does not force new recommendations.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.HomeTab.RecommendedWorkoutsSwimlane,
                async (addr, preload, ct) =>
                    CreateSwimLane(
                        addr,
                        I18n.Get("HomeSwimLineWorkouts"),
                        style: SwimLanePresentationStyle.Medium,
                        data: preload ? await FetchRecommendedWorkouts(addr, true, ct) : null,
                        loaded: preload
                    )
            );
            // The detail screen calls with addShowMore false, which makes FetchRecommendedWorkouts
            // request a forced refresh.
            AddContainerSupport(
                AddressRegistry.SwimLaneDetailAddress.HomeTab.RecommendedWorkouts,
                async (addr, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        addr,
                        I18n.Get("HomeSwimLineWorkouts"),
                        FetchRecommendedWorkouts(addr, ct: ct)
                    )
            );
        }

        /// <summary>
        /// One flag drives two things: forceRefresh is the negation of addShowMore, so the swimlane
        /// preview (true) skips the forced refresh and the detail list (false) forces it. The
        /// result is converted to containers with or without a trailing show-more tile.
        /// </summary>
        private async Task<List<IContentContainer>> FetchRecommendedWorkouts(
            IAddressable address,
            bool addShowMore = false,
            CancellationToken ct = default
        ) =>
            (await recommendationManager.GetHomeRecommendedWorkoutsAsync(
                forceRefresh: !addShowMore,
                ct: ct
            )).ToContainerData(address, addShowMore);

        /// <summary>
        /// Builds the whole training plan detail page: one plan fetch, a header, action buttons,
        /// then one workouts swimlane per block, all in a composite with a dynamic background.
        /// </summary>
        private async Task<IContentContainer> CreateTrainingPlanDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            // Only TrainingPlanDetailScreenAddress is accepted, because the typed addr is needed
            // to derive the block addresses below.
            if (address is not TrainingPlanDetailScreenAddress addr)
            {
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!"
                );
            }

            // Fetched once and shared: the same view model provides the background, feeds each
            // block's address parameters and is pushed into matching children.
            var contentData = await GetTrainingPlanDetailContentAsync(addr, ct);
            var meta = new ContentContainerMetaData(
                null,
                null,
                new BackgroundImageViewModel(
                    contentData.BackgroundImageUrl.ToString(),
                    BackgroundImageViewModel.BackgroundType.Dynamic
                )
            );
            // Header and buttons are requested with preload false, so their factories skip the
            // fetch and get their data from the SetData pass below.
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(
                    address.WithComponent("HeaderContainerId"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("ActionButtonsContainerId"),
                    false,
                    ct
                ),
            };
            
            // Blocks are added in the order the plan lists them, each after the header and
            // buttons.
            foreach (var block in contentData.Blocks)
            {
                // Each training unit becomes an id/finished pair, which FetchWorkoutsForBlockAsync
                // later uses to fetch the workouts and mark the finished ones.
                var trainingUnits = block.TrainingUnits.Select(
                    tu => new TrainingPlanWorkoutPairAddressParameter(tu.UnitId, tu.Finished)
                ).ToList();

                // Everything the block lane needs travels in its address: plan state, block name
                // (used as the title), the unit list and the FTP promo flag, which
                // FetchWorkoutsForBlockAsync reads as training-plan-no-progress.
                var newAddress = addr.WithComponent("TrainingPlanWorkouts")
                    .WithUpdatedParameter("training-plan-state", contentData.State)
                    .WithUpdatedParameter(TrainingPlanParamName, block.Name)
                    .WithUpdatedParameter("training-plan-block-workout-ids", new TrainingPlanBlockWorkoutsAddressParameter(trainingUnits))
                    .WithUpdatedParameter("training-plan-no-progress", contentData.ShouldShowFtpPromo);

                // Block lanes are requested with preload true, so their workouts are fetched here
                // rather than deferred like the header and buttons.
                containers.Add(
                    await GetContentContainerAsync(newAddress, true, ct)
                );
            }

            // Only children that are BaseDataContentContainer<TrainingPlanDetailViewModel> receive
            // the plan data; the block swimlanes already hold their own data and are left
            // unchanged.
            containers.ForEach(c =>
                {
                    if (c is BaseDataContentContainer<TrainingPlanDetailViewModel> container)
                    {
                        container.SetData(contentData);
                    }
                }
            );

            return new PageCompositeContentContainer(addr, containers, meta);
        }

        /// <summary>
        /// Assembles the dashboard workout tab. Besides the address type, the active tab must be
        /// the workout tab, so other dashboard tabs are rejected.
        /// </summary>
        private async Task<IContentContainer> CreateDashboardWorkoutTabContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (address is not DashboardScreenAddress dashboardAddress
                || dashboardAddress.ActiveTab != DashboardScreenTab.WorkoutTab)
            {
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!"
                );
            }

            // Base order: top content, global collections, trending, user collections, latest
            // official workouts, latest training plans. The two collection lanes are built inline
            // rather than resolved by address.
            List<IContentContainer> containers =
            [
                await GetContentContainerAsync(
                    address.WithComponent("WorkoutsTopContent"),
                    false,
                    ct
                ),

                CreateSwimLane(
                    address.WithComponent("WorkoutGlobalCollections"),
                    I18n.Get("WorkoutsTabSwimLaneGlobalCollections"),
                    style: SwimLanePresentationStyle.MediumSquare,
                    loaded: false
                ),
                await GetContentContainerAsync(
                    address.WithComponent("TrendingWorkouts"),
                    false,
                    ct
                ),
                CreateSwimLane(
                    address.WithComponent("WorkoutUserCollections"),
                    I18n.Get("WorkoutsTabSwimLaneUserCollections"),
                    style: SwimLanePresentationStyle.MediumSquare
                ),
                await GetContentContainerAsync(
                    address.WithComponent("LatestOfficialWorkouts"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("LatestOfficialTrainingPlans"),
                    false,
                    ct
                ),
            ];
            // Index 2 places the Ironman lane directly after global collections and before
            // trending, so this insert depends on the order of the list above.
            if (featureFlagManager.GetBool(FeatureFlag.IronManSwimlanes))
            {
                containers.Insert(
                    2,
                    await GetContentContainerAsync(
                        address.WithComponent("IronmanWorkouts"),
                        false,
                        ct
                    )
                );
            }
            // The upload container is appended last and left out on tvOS.
            if (!Platform.IsTvOs)
            {
                containers.Add(
                    await GetContentContainerAsync(
                        address.WithComponent("WorkoutsUpload"),
                        false,
                        ct
                    )
                );
            }

            // No metadata is passed, so this page has no background image, unlike the detail
            // pages.
            return new PageCompositeContentContainer(dashboardAddress, containers);
        }

        /// <summary>
        /// Builds the workout detail page from one workout fetch, shared by the background and the
        /// five child components.
        /// </summary>
        private async Task<IContentContainer> CreateWorkoutDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (address is not WorkoutDetailScreenAddress addr)
            {
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!"
                );
            }

            var contentData = await GetWorkoutDetailContentAsync(addr, ct);
            // If Thumbnails is null the background URL passed is null instead of throwing.
            var meta = new ContentContainerMetaData(
                null,
                null,
                new BackgroundImageViewModel(
                    contentData.Thumbnails?.Large.ToString(),
                    BackgroundImageViewModel.BackgroundType.Dynamic
                )
            );
            // Child order on the page: header, action buttons, graph, data table, then the
            // similar-workouts swimlane, all created unloaded.
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(
                    address.WithComponent("HeaderContainerId"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("ActionButtonsContainerId"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("WorkouDetailtGraph"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("DataTableContainerId"),
                    false,
                    ct
                ),
                await GetContentContainerAsync(
                    address.WithComponent("WorkoutAlternatives"),
                    false,
                    ct
                ),
            };
            // Pushes the fetched detail into every child typed for WorkoutDetailViewModel. The
            // similar-workouts swimlane holds other data and is skipped.
            containers.ForEach(c =>
                {
                    if (c is BaseDataContentContainer<WorkoutDetailViewModel> container)
                    {
                        container.SetData(contentData);
                    }
                }
            );

            return new PageCompositeContentContainer(addr, containers, meta);
        }

        /// <summary>
        /// Chooses between two search results: when the filter parsed from the address equals the
        /// default state, global collections are shown; any other filter runs a workout search.
        /// </summary>
        private async Task<SearchWorkoutsContainer> CreateSearchContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.Other.SearchWorkoutsAddress.Page))
            {
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!"
                );
            }

            var searchFilter = WorkoutFilterData.FromAddress(address);
            if (searchFilter == WorkoutFilterData.DefaultState)
            {
                return await SearchDefaultState(address, ct);
            }

            return await SearchWithFilter(address, searchFilter, ct);
        }

        /// <summary>
        /// Runs the filtered search and returns workouts as Medium tiles. The third metadata flag
        /// is false here and true in SearchDefaultState.
        /// </summary>
        private async Task<SearchWorkoutsContainer> SearchWithFilter(
            IAddressable address,
            WorkoutFilterData searchFilter,
            CancellationToken ct = default
        )
        {
            var searchQuery = new SearchQuery(searchFilter);
            var workouts = await workoutManager.SearchAsync(searchQuery, ct);
            var searchedWorkouts = workouts.ToContainerData(address);
            // Tags are fetched on every search so the filter options travel with the container.
            var meta = new SearchWorkoutsMetaData(
                await workoutManager.GetTagsAsync(ct),
                SwimLanePresentationStyle.Medium,
                false
            );

            return new SearchWorkoutsContainer(address, searchedWorkouts, meta);
        }

        /// <summary>
        /// The unfiltered search screen lists global collections as MediumSquare tiles and disables
        /// load more, which SearchLoadMore also enforces by rejecting the default state.
        /// </summary>
        private async Task<SearchWorkoutsContainer> SearchDefaultState(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var globalCollections = await workoutManager.GetGlobalCollectionsAsync(ct);
            var collections = globalCollections.ToContainerData(address);
            var meta = new SearchWorkoutsMetaData(
                await workoutManager.GetTagsAsync(ct),
                SwimLanePresentationStyle.MediumSquare,
                true
            );

            return new SearchWorkoutsContainer(address, collections, meta, canLoadMore: false);
        }

        /// <summary>
        /// Fetches the next page of search results for a non-default filter, using the offset and
        /// limit from a range context.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> SearchLoadMore(
            IAddressable addr,
            ILoadMoreContext loadMore,
            CancellationToken ct = default
        )
        {
            // Search paging is offset-based, so only RangeLoadMoreContext is accepted; any other
            // context throws.
            if (loadMore is not RangeLoadMoreContext offsetLoadMore)
            {
                throw new ArgumentException(
                    $"The load more context is not supported: {loadMore}!"
                );
            }
            var searchFilter = WorkoutFilterData.FromAddress(addr);
            if (searchFilter == WorkoutFilterData.DefaultState)
            {
                throw new ArgumentException("The default search does not support load more!");
            }

            // Offset and limit go to the query's emptyResultsOffset and emptyResultsLimit
            // arguments, with the same filter rebuilt from the address.
            var searchQuery = new SearchQuery(
                searchFilter,
                emptyResultsOffset: offsetLoadMore.Offset,
                emptyResultsLimit: offsetLoadMore.Limit
            );
            var workouts = await workoutManager.SearchAsync(searchQuery, ct);
            return workouts.ToContainerData(addr);
        }

        /// <summary>
        /// Builds the tiles for the top-content swimlane: an optional FTP test promo tile first,
        /// then one tile per featured item of a supported type, in the order the featured list
        /// returns them.
        /// </summary>
        private async Task<List<IContentContainer>> GetTopContentAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var contentList = new List<IContentContainer>();

            // Not forced, unlike the message handlers, which pass true before republishing this
            // lane.
            var list = await featuredContentManager.GetWorkoutsFeaturedTiles(false, ct);
            // The promo needs both the feature flag and a stale FTP test. It is added before the
            // featured tiles, so it always comes first when present.
            if (featureFlagManager.GetBool(FeatureFlag.FtpTestPromo) && IsFreshFtpTestNeeded())
            {
                contentList.AddFtpTile(address);
            }

            list.ForEach(ft =>
            {
                // Featured content arrives as contract data from the BFF model. Workouts are
                // wrapped in a WorkoutOverview and plans are passed as-is, each with the tile's
                // translated caption.
                switch (ft.Content)
                {
                    case ArApp.Bff.Model.Response.WorkoutContractData workout:
                        var data = new WorkoutViewModel(
                            workout: new WorkoutOverview(workout),
                            caption: ft.TranslatedCaptionTag
                        );
                        contentList.Add(
                            new WorkoutTileContainer(address, data)
                        );
                        break;
                    case ArApp.Bff.Model.Response.TrainingPlanContractData plan:
                        contentList.Add(
                            new TrainingPlanTileContainer(
                                address,
                                new TrainingPlanViewModel(
                                    trainingPlan: plan,
                                    caption: ft.TranslatedCaptionTag
                                )
                            )
                        );
                        break;
                    default:
                        // Unknown content types are logged and skipped, so they never produce a
                        // tile or an exception.
                        Log.Warn("The featured tile type {Type} is not supported!", ft.Content?.GetType());
                        break;
                }
            });

            return contentList;
        }

        /// <summary>
        /// True when the last FTP test is more than 30 days before the current local time. For
        /// example, tested 35 days ago gives true and tested 10 days ago gives false; exactly 30
        /// days is not less than the cutoff, so it gives false.
        /// </summary>
        private bool IsFreshFtpTestNeeded()
        {
            return userSettingsManager.GetLocalSettings().LastFtpTestDate <
                   DateTime.Now - TimeSpan.FromDays(30);
        }

        /// <summary>
        /// Builds the workout detail view model from the workout, the current user's FTP and
        /// weight, and an optional recommendation id.
        /// </summary>
        private async Task<WorkoutDetailViewModel> GetWorkoutDetailContentAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Workout.Page))
            {
                throw new ArgumentException(
                    $"The data fetch method does not support given address: {address}!"
                );
            }

            // The workout id is read directly; unlike GetSimilarWorkoutsAsync this does not use
            // TryGetParameter, so a missing id is left to GetParameter.
            var id = address.GetParameter<int>("workout-id");
            var detail = await workoutManager.GetWorkoutAsync(id, false, ct);

            string? recommendationId = null;
            // The recommendation id is set only when the address type implements
            // IWithRecommendationId; otherwise it stays null.
            if (address is IWithRecommendationId recommendationParams)
            {
                recommendationId = recommendationParams.RecommendationId;
            }
            
            // The user profile is fetched on every detail build, and the handler for
            // UserDataChangedMessage republishes the graph and data table so profile changes show
            // up.
            var user = await userProfileManager.GetUserAsync();
            
            return new WorkoutDetailViewModel(
                detail: detail,
                rProfileFtp: user.Ftp,
                rProfileWeightKilograms: user.Weight,
                recommendationId: recommendationId
            );
        }

        /// <summary>
        /// Resolves the plan id from the address and returns the manager's detail view model
        /// unchanged.
        /// </summary>
        private async Task<TrainingPlanDetailViewModel> GetTrainingPlanDetailContentAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.TrainingPlan.Page))
            {
                throw new ArgumentException(
                    $"The data fetch method does not support given address: {address}!"
                );
            }

            var id = address.GetParameter<int>("training-plan-id");
            return await trainingPlanManager.GetTrainingPlanDetailAsync(id, ct);
        }


        /// <summary>
        /// Shared by the workout tab and home tab lanes and their detail screens. addShowMore only
        /// controls whether a show-more tile is appended.
        /// </summary>
        private async Task<List<IContentContainer>> GetTrainingPlansAsync(
            IAddressable address,
            CancellationToken ct = default,
            bool addShowMore = false
        ) =>
            (await trainingPlanManager.GetTrainingPlansAsync(ct)).ToContainerData(address, addShowMore);

        /// <summary>
        /// Fetches the first page of official workouts through the search query the manager
        /// provides; LoadMoreSydenorWorkoutsAsync builds the same query with an offset and limit
        /// for later pages.
        /// </summary>
        private async Task<List<IContentContainer>> GetSydenorWorkoutsAsync(
            IAddressable address,
            bool addShowMore = false,
            CancellationToken ct = default
        )
        {
            var searchQuery = SearchQuery.CreateSydenorOfficialSearchQuery();
            var workouts = await workoutManager.SearchAsync(searchQuery, ct);

            return workouts.ToContainerData(address, addShowMore);
        }

        /// <summary>
        /// First page of trending workouts; later pages come from LoadMoreTrendingWorkoutsAsync
        /// with explicit offset and limit.
        /// </summary>
        private async Task<List<IContentContainer>> GetTrendingWorkoutsAsync(
            IAddressable address,
            bool addShowMore = false,
            CancellationToken ct = default
        )
        {
            var workouts = await workoutManager.GetTrendingWorkoutsAsync(ct: ct);
            return workouts.ToContainerData(address, addShowMore);
        }

        /// <summary>
        /// First page of Ironman workouts; later pages come from LoadMoreIronManWorkoutsAsync.
        /// </summary>
        private async Task<List<IContentContainer>> GetIronManWorkoutsAsync(
            IAddressable address,
            bool addShowMore = false,
            CancellationToken ct = default
        )
        {
            var workouts = await workoutManager.GetIronManWorkoutsAsync(ct: ct);
            return workouts.ToContainerData(address, addShowMore);
        }

        /// <summary>
        /// Pages the official workouts list. Like the other offset-based loaders, it rejects any
        /// context other than RangeLoadMoreContext and never adds a show-more tile.
        /// </summary>
        private async Task<List<IContentContainer>> LoadMoreSydenorWorkoutsAsync(
            IAddressable address,
            ILoadMoreContext loadMore,
            CancellationToken ct = default
        )
        {
            if (loadMore is not RangeLoadMoreContext offsetLoadMore)
            {
                throw new ArgumentException(
                    $"The load more context is not supported: {loadMore}!"
                );
            }
            var searchQuery = SearchQuery.CreateSydenorOfficialSearchQuery(
                offsetLoadMore.Offset,
                offsetLoadMore.Limit
            );
            var workouts = await workoutManager.SearchAsync(searchQuery, ct);

            return workouts.ToContainerData(address);
        }

        /// <summary>
        /// Returns the next slice of trending workouts for the given offset and limit.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreTrendingWorkoutsAsync(
            IAddressable address,
            ILoadMoreContext loadMore,
            CancellationToken ct = default
        )
        {
            if (loadMore is not RangeLoadMoreContext offsetLoadMore)
            {
                throw new ArgumentException(
                    $"The load more context is not supported: {loadMore}!"
                );
            }
            var workouts = await workoutManager.GetTrendingWorkoutsAsync(
                offsetLoadMore.Offset,
                offsetLoadMore.Limit,
                ct
            );

            return workouts.ToContainerData(address);
        }

        /// <summary>
        /// Returns the next slice of Ironman workouts for the given offset and limit.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreIronManWorkoutsAsync(
            IAddressable address,
            ILoadMoreContext loadMore,
            CancellationToken ct = default
        )
        {
            if (loadMore is not RangeLoadMoreContext offsetLoadMore)
            {
                throw new ArgumentException(
                    $"The load more context is not supported: {loadMore}!"
                );
            }
            var workouts = await workoutManager.GetIronManWorkoutsAsync(
                offsetLoadMore.Offset,
                offsetLoadMore.Limit,
                ct
            );

            return workouts.ToContainerData(address);
        }

        /// <summary>
        /// Recommendations page by token rather than by offset, so only TokenLoadMoreContext is
        /// accepted. The context itself is handed to the recommendation manager.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreRecommendedWorkoutsAsync(
            IAddressable addr,
            ILoadMoreContext loadMore,
            CancellationToken ct = default
        )
        {
            if (loadMore is not TokenLoadMoreContext tokenLoadMore)
            {
                throw new ArgumentException(
                    $"The load more context is not supported: {loadMore}!"
                );
            }

            var workouts = await recommendationManager.GetNextRecommendedWorkoutsAsync(
                tokenLoadMore,
                ct
            );

            return workouts.ToContainerData(addr);
        }

        /// <summary>
        /// Finds workouts related to the shown one: the workouts of its first collection, newest
        /// first by the sort order, with the shown workout removed.
        /// </summary>
        private async Task<List<IContentContainer>> GetSimilarWorkoutsAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Workout.Page))
            {
                throw new ArgumentException(
                    $"The data fetch method does not support given address: {address}!"
                );
            }

            // Unlike the detail fetch, a missing workout id yields an empty lane instead of an
            // error.
            if (!address.TryGetParameter<int>("workout-id", out int workoutId))
            {
                return new();
            }

            // The workout is fetched again here, separately from GetWorkoutDetailContentAsync, to
            // read its collection list.
            var detail = await workoutManager.GetWorkoutAsync(
                workoutId,
                false,
                ct
            );

            var firstCollectionId = detail.Collections.FirstOrDefault();

            // When the workout is in no collection, FirstOrDefault gives null; that, or an empty
            // id, leaves the lane empty.
            if (EnumerableExtension.IsNullOrEmpty(firstCollectionId))
            {
                return new();
            }

            var workouts = await workoutManager.GetCollectionWorkoutsAsync(
                firstCollectionId,
                order: SortOrder.Descending,
                ct: ct
            );

            // Filtering happens after the fetch, so the lane can hold one item fewer than the
            // collection returned.
            return workouts
                .Where(w => w.Id != workoutId)
                .ToContainerData(address);
        }

        /// <summary>
        /// Builds one training plan block's workouts lane from the unit list carried in the
        /// address, marking finished units.
        /// </summary>
        private async Task<List<IContentContainer>> FetchWorkoutsForBlockAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.TrainingPlan.Page))
            {
                throw new ArgumentException(
                    $"The data fetch method does not support the given address: {address}."
                );
            }

            // If the address has no unit list, the lane is empty rather than failing.
            if (!address.TryGetParameter(
                    "training-plan-block-workout-ids",
                    out TrainingPlanBlockWorkoutsAddressParameter workouts
                )
            )
            {
                return new();
            }
            
            // A set of finished ids, so each workout can be checked in constant time when building
            // tiles.
            var finishedWorkouts = new HashSet<int>(
                workouts.Workouts
                    .Where(w => w.Finished)
                    .Select(w => w.WorkoutId)
            );
            // All ids in block order, finished or not, are requested in one call.
            List<int> workoutIds = workouts.Workouts.Select(w => w.WorkoutId).ToList();
            
            var workoutData = await workoutManager.GetWorkoutsAsync(
                workoutIds, ct
            );

            // The return value is ignored. If the parameter is absent, noProgress stays at the
            // default false.
            address.TryGetParameter("training-plan-no-progress", out bool noProgress);
            return workoutData.ToContainerData(
                address,
                finishedWorkouts,noProgress: noProgress
            );
        }

        #region Messages

        /// <summary>
        /// A workout detail refresh republishes the detail page address built from the message's
        /// workout id; null messages are ignored.
        /// </summary>
        void IHandle<WorkoutDetailRefreshedMessage>.Handle(WorkoutDetailRefreshedMessage message)
        {
            if (message == null)
            {
                return;
            }

            PublishContainerUpdateMessage(
                new WorkoutDetailScreenAddress(
                    workoutId: message.WorkoutId
                )
            );
        }

        /// <summary>
        /// Continues only for non-null messages whose state is Failed, Processed or
        /// DuplicitActivity and whose activity is a training plan training or test. Everything else
        /// returns early. As an async void handler, any exception after the await is not observed
        /// by the caller.
        /// </summary>
        async void IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage message)
        {
            if (message is not { State: ActivityUploadState.Failed or ActivityUploadState.Processed or ActivityUploadState.DuplicitActivity }
                or { ActivityType: not(ActivityTrainingType.TrainingPlanTraining or ActivityTrainingType.TrainingPlanTest) })
            {
                return;
            }

            // give some time for backend to reflect the processed activity
            await Task.Delay(1500);
            // Both training plan swimlanes are republished after the delay so they show the
            // updated plan progress.
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.HomeTab.TrainingPlansSwimLane);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.LatestTrainingPlansSwimLane);
            // The top-content lane is republished only after a forced tile refresh. The Disposed
            // check keeps a provider that was disposed during the fetch from publishing.
            featuredContentManager.GetWorkoutsFeaturedTiles(true).AsyncCall(action: () =>
                {
                    if (!Disposed)
                    {
                        PublishContainerUpdateMessage(
                            AddressRegistry.DashboardAddress.WorkoutTab.WorkoutTopContentSwimlane
                        );
                    }
                }
            );
        }

        /// <summary>
        /// Any plan update republishes both plan swimlanes and that plan's detail page, then
        /// refreshes featured tiles the same way as the upload handler, but without a delay.
        /// </summary>
        void IHandle<TrainingPlanUpdatedMessage>.Handle(TrainingPlanUpdatedMessage message)
        {
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.LatestTrainingPlansSwimLane);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.HomeTab.TrainingPlansSwimLane);
            PublishContainerUpdateMessage(new TrainingPlanDetailScreenAddress(message.TrainingPlanId));
            featuredContentManager.GetWorkoutsFeaturedTiles(true).AsyncCall(
                action: () =>
                {
                    if (!Disposed)
                    {
                        PublishContainerUpdateMessage(
                            AddressRegistry.DashboardAddress.WorkoutTab.WorkoutTopContentSwimlane
                        );
                    }
                }
            );
        }

        /// <summary>
        /// User data changes republish the workout graph and data table, which use the user's FTP
        /// and weight, and the swimlanes that show workout tiles, including the home tab top
        /// content.
        /// </summary>
        void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            if (message == null)
            {
                return;
            }

            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Workout.Graph);
            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Workout.DataTable);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.WorkoutTopContentSwimlane);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.LatestWorkoutSwimlane);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.TrendingWorkoutsSwimlane);
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.HomeTab.TopContentSwimlane);
        }

        /// <summary>
        /// The route is saved first, and the detail page for that workout is republished only after
        /// the update completes, so the rebuilt page reads the new route.
        /// </summary>
        async void IHandle<SelectedRouteForWorkoutMessage>.Handle(SelectedRouteForWorkoutMessage message)
        {
            if (message == null)
            {
                return;
            }

            await workoutManager.UpdateRouteForWorkout(message.WorkoutId, message.RouteId);
            PublishContainerUpdateMessage(
                new WorkoutDetailScreenAddress(
                    workoutId: message.WorkoutId
                )
            );
        }

        /// <summary>
        /// Only a training-peaks collection whose item count changed triggers work. The featured
        /// tiles are force-refreshed and awaited before the top-content lane is republished, so the
        /// lane is rebuilt from the new tiles.
        /// </summary>
        async void IHandle<WorkoutCollectionDetailRefreshedMessage>.Handle(WorkoutCollectionDetailRefreshedMessage message)
        {
            if (message == null)
            {
                return;
            }
            if (message.CollectionType == "training-peaks" && message.CountChanged)
            {
                // refresh FeaturedContent
                await featuredContentManager.GetWorkoutsFeaturedTiles(forceRefresh: true, CancellationToken.None);

                // write the featured content to the FeaturedContent swimlane
                PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.WorkoutTab.WorkoutTopContentSwimlane);
            }
        }

        #endregion
    }
}
