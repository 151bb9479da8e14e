/*
 * Builds the dashboard Home tab as content containers and fills its top "swim lane" with tiles
 * chosen for the current user. SetSupportedContent registers two factories. One is for the Home
 * tab page, which checks the address and builds a list of swim lanes ordered by the user's
 * segmentation type. The other is for the top-content lane, which collects global challenge,
 * quest, trial, featured and challenge tiles in GetTopContentAsync and then orders them in
 * SortTopContent. The message handlers at the end ask for only that top-content lane to be
 * refreshed when challenges, quests, weekly goals or the subscription change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Challenge.Content.Container;
using Sydenor.Backend.Challenge.Message;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.FeaturedContent;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.GlobalChallenge.Content.Container;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.QuestLog;
using Sydenor.Backend.QuestLog.Content.Container;
using Sydenor.Backend.QuestLog.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.TrainingPlan.Content.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.User.Segmentation;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Scripts.Backend.GlobalChallenge;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Home.Content
{
    /// <summary>
    /// Takes part in the content provider scheme through SubContentProvider. It also handles five
    /// message types, and each of them triggers a refresh of the top-content lane.
    /// </summary>
    public class HomeContentProvider : SubContentProvider, IHandle<TrialChallengeContractDataRefreshedMessage>, IHandle<ChallengeRefreshedMessage>, IHandle<UserSubscriptionUpdatedMessage>, IHandle<QuestClaimedMessage>, IHandle<WeeklyGoalClaimedMessage>
    {
        /// <summary>
        /// Static and shared by every instance. It is the address used both to register the
        /// top-content factory and to publish its update messages, so the two stay in step.
        /// </summary>
        private static readonly IAddressable TopContentSwimlaneAddress = AddressRegistry.DashboardAddress.HomeTab.TopContentSwimlane;
        /// <summary>
        /// False when there is no subscription object yet, so a missing subscription counts as "no
        /// trial" rather than throwing.
        /// </summary>
        private bool HasTrial => userSubscriptionManager.UserSubscription?.IsTrialActive ?? false;

        private readonly IFeaturedContentManager featuredContentManager;
        private readonly IRouteManager routeManager;
        private readonly IChallengeManager challengeManager;
        private readonly ITrialChallengeManager trialChallengeManager;
        private readonly GlobalChallengeManager globalChallengeManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly QuestLogManager questManager;
        private readonly IFeatureManager featureManager;
        private readonly UserSegmentationManager userSegmentationManager;

        /// <summary>
        /// Only stores the injected managers. No data is loaded here; all fetching happens when a
        /// container factory runs.
        /// </summary>
        public HomeContentProvider(IFeaturedContentManager featuredContentManager, IRouteManager routeManager, IChallengeManager challengeManager, ITrialChallengeManager trialChallengeManager, GlobalChallengeManager globalChallengeManager, IUserSubscriptionManager userSubscriptionManager, QuestLogManager questManager, IFeatureManager featureManager, UserSegmentationManager userSegmentationManager)
        {
            this.featuredContentManager = featuredContentManager;
            this.routeManager = routeManager;
            this.challengeManager = challengeManager;
            this.trialChallengeManager = trialChallengeManager;
            this.globalChallengeManager = globalChallengeManager;
            this.userSubscriptionManager = userSubscriptionManager;
            this.questManager = questManager;
            this.featureManager = featureManager;
            this.userSegmentationManager = userSegmentationManager;
        }

        /// <summary>
        /// Factory for the Home tab page. It validates the address, picks a lane layout from the
        /// user's segmentation type, and wraps the lanes in one page container.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateDashboardHomeTabContentContainer(IAddressable address)
        {
            // The registration in SetSupportedContent ties this factory to the Home tab page
            // address, but the check still rejects any address that is not a dashboard address on
            // the Home tab. An example is a dashboard address whose ActiveTab is another tab.
            if (address is not DashboardScreenAddress dashboardAddress || dashboardAddress.ActiveTab != DashboardActiveTab.Home)
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }
            
            List<IContentContainer> homeTabContentContainers;

            // The segmentation type is awaited fresh on each page build. SortTopContent asks for
            // it again separately, so the page layout and the top-lane order each use their own
            // call.
            switch (await userSegmentationManager.GetUserSegmentationType())
            {
                case UserSegmentationType.Adventure:
                    homeTabContentContainers = await CreateAdventureTypeDashboardHomeTabContentContainers(dashboardAddress);
                    break;
                case UserSegmentationType.Social:
                    homeTabContentContainers = await CreateSocialTypeDashboardHomeTabContentContainers(dashboardAddress);
                    break;
                case UserSegmentationType.Trainer:
                    homeTabContentContainers = await CreateTrainerTypeDashboardHomeTabContentContainers(dashboardAddress);
                    break;
                // Any segmentation value not listed above, including one added later, falls back
                // to the default layout.
                default:
                    homeTabContentContainers = await CreateDefaultDashboardHomeTabContentContainers(dashboardAddress);
                    break;
            }
            
            // The page keeps the original address, not the cast dashboardAddress, though both
            // refer to the same object.
            return new PageCompositeContentContainer(address, homeTabContentContainers);
        }

        /// <summary>
        /// Default layout: the top-content lane first, then Spotlight, My Collections, Routes,
        /// Challenges, Events, Workouts and Training Plans. Only the first entry is awaited. The
        /// other lanes are created here with a title and style and no items.
        /// </summary>
        private async Task<List<IContentContainer>> CreateDefaultDashboardHomeTabContentContainers(DashboardScreenAddress address)
        {
            List<IContentContainer> contentContainers = new()
            {
                await GetContentContainerAsync(address.WithComponent("HomeTabTopContentSwimLaneContainerId")),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSpotlightSwimLaneContainerId"), I18n.Get("HomeSwimLineSpotlight"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId"), I18n.Get("HomeSwimLineMyCollections"), presentationStyle: SwimLanePresentationStyle.MediumSquare),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedRoutesSwimLaneContainerId"), I18n.Get("HomeSwimLineRecommendedRoutes"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabChallengesSwimLaneContainerId"), I18n.Get("HomeSwimLineChallenges"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSydenorEventsSwimLaneContainerId"), I18n.Get("HomeSwimLineEvents"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedWorkoutsSwimLaneContainerId"), I18n.Get("HomeSwimLineWorkouts"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabTrainingPlansSwimLaneContainerId"), I18n.Get("HomeSwimLaneTrainingPlans"), presentationStyle: SwimLanePresentationStyle.Medium)
            };
            // The list has eight entries: one resolved container and seven empty swim lanes.
            return contentContainers;
        }

        /// <summary>
        /// The entries and their order are the same as in the default layout. A change for
        /// adventure users only needs to be made here, but the two lists must be edited separately
        /// to stay alike.
        /// </summary>
        private async Task<List<IContentContainer>> CreateAdventureTypeDashboardHomeTabContentContainers(DashboardScreenAddress address)
        {
            var contentContainers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("HomeTabTopContentSwimLaneContainerId")),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSpotlightSwimLaneContainerId"), I18n.Get("HomeSwimLineSpotlight"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId"), I18n.Get("HomeSwimLineMyCollections"), presentationStyle: SwimLanePresentationStyle.MediumSquare),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedRoutesSwimLaneContainerId"), I18n.Get("HomeSwimLineRecommendedRoutes"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabChallengesSwimLaneContainerId"), I18n.Get("HomeSwimLineChallenges"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSydenorEventsSwimLaneContainerId"), I18n.Get("HomeSwimLineEvents"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedWorkoutsSwimLaneContainerId"), I18n.Get("HomeSwimLineWorkouts"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabTrainingPlansSwimLaneContainerId"), I18n.Get("HomeSwimLaneTrainingPlans"), presentationStyle: SwimLanePresentationStyle.Medium)
            };
            return contentContainers;
        }

        /// <summary>
        /// Social layout: the same eight lanes as the default, except that Events moves up to
        /// follow My Collections, ahead of Routes and Challenges.
        /// </summary>
        private async Task<List<IContentContainer>> CreateSocialTypeDashboardHomeTabContentContainers(DashboardScreenAddress address)
        {
            var contentContainers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("HomeTabTopContentSwimLaneContainerId")),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSpotlightSwimLaneContainerId"), I18n.Get("HomeSwimLineSpotlight"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId"), I18n.Get("HomeSwimLineMyCollections"), presentationStyle: SwimLanePresentationStyle.MediumSquare),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSydenorEventsSwimLaneContainerId"), I18n.Get("HomeSwimLineEvents"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedRoutesSwimLaneContainerId"), I18n.Get("HomeSwimLineRecommendedRoutes"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabChallengesSwimLaneContainerId"), I18n.Get("HomeSwimLineChallenges"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedWorkoutsSwimLaneContainerId"), I18n.Get("HomeSwimLineWorkouts"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabTrainingPlansSwimLaneContainerId"), I18n.Get("HomeSwimLaneTrainingPlans"), presentationStyle: SwimLanePresentationStyle.Medium)
            };
            return contentContainers;
        }

        /// <summary>
        /// Trainer layout: Workouts moves up to follow My Collections, followed by Routes, Events,
        /// Challenges and Training Plans.
        /// </summary>
        private async Task<List<IContentContainer>> CreateTrainerTypeDashboardHomeTabContentContainers(DashboardScreenAddress address)
        {
            var contentContainers = new List<IContentContainer>
            {
                await GetContentContainerAsync(address.WithComponent("HomeTabTopContentSwimLaneContainerId")),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSpotlightSwimLaneContainerId"), I18n.Get("HomeSwimLineSpotlight"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId"), I18n.Get("HomeSwimLineMyCollections"), presentationStyle: SwimLanePresentationStyle.MediumSquare),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedWorkoutsSwimLaneContainerId"), I18n.Get("HomeSwimLineWorkouts"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabRecommendedRoutesSwimLaneContainerId"), I18n.Get("HomeSwimLineRecommendedRoutes"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabSydenorEventsSwimLaneContainerId"), I18n.Get("HomeSwimLineEvents"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabChallengesSwimLaneContainerId"), I18n.Get("HomeSwimLineChallenges"), presentationStyle: SwimLanePresentationStyle.Medium),
                ContentContainerFactory.CreateSwimLane(address.WithComponent("HomeTabTrainingPlansSwimLaneContainerId"), I18n.Get("HomeSwimLaneTrainingPlans"), presentationStyle: SwimLanePresentationStyle.Medium)
            };
            return contentContainers;
        }

        /// <summary>
        /// Registers the two container factories this provider answers for. The page factory
        /// ignores the preload flag and cancellation token; the top-content factory uses both.
        /// </summary>
        protected override void SetSupportedContent()
        {
            AddContainerSupport(AddressRegistry.DashboardAddress.HomeTab.Page,
                async (addr, _, _) => await CreateDashboardHomeTabContentContainer(addr));

            // Top-content lane factory. It loads its tiles only when preload is requested.
            AddContainerSupport(
                TopContentSwimlaneAddress,
                async (addr, preload, ct) =>
                {
                    // With preload false the items stay null and no manager is called. The lane is
                    // then built empty, with its items expected to come later through the normal
                    // container loading.
                    var items = preload
                        ? await GetTopContentAsync(addr, ct)
                        : null;

                    // The title is empty and the style is Large. preload is always passed as true
                    // to the lane, whatever value this factory received.
                    return ContentContainerFactory.CreateSwimLane(addr, string.Empty, items: items, presentationStyle: SwimLanePresentationStyle.Large, preload: true
                    );
                }
            );
        }

        /// <summary>
        /// Collects candidate tiles for the top-content lane in a fixed order. The order is global
        /// challenge, quest log, trial challenge, home featured tiles, then the most popular open
        /// challenge. The result then goes to SortTopContent. Only the challenge step is guarded by
        /// try/catch, so a failure in any earlier step fails the whole call.
        /// </summary>
        private async Task<List<IContentContainer>> GetTopContentAsync(IAddressable address, CancellationToken ct = default)
        {
            var contentList = new List<IContentContainer>();

            var globalChallenge = await globalChallengeManager.GetChallengeDataAsync(ct);
            // A global challenge tile is added only when data exists and the challenge itself
            // reports that its tile should be shown.
            if(globalChallenge != null && globalChallenge.ShouldShowTile())
            {
                // The view model is always built with metric units here, whatever units the user
                // may otherwise use.
                var globalChallengeTile = new GlobalChallengeTileContainer(address, new GlobalChallengeViewModel(globalChallenge, UnitSystem.Metric));
                contentList.Add(globalChallengeTile);
            }

            var quests = await questManager.GetQuests(ct);
            // A missing or empty quest list adds no quest tile, and the main-reward id is then not
            // fetched at all.
            if (!quests.IsNullOrEmpty())
            {
                var mainRewardQuestId = await questManager.GetMainRewardQuestId(ct);

                var questTile = new QuestLogTileContainer(address, new QuestLogViewModel(quests, mainRewardQuestId));
                contentList.Add(questTile);
            }

            var trialChallenge = trialChallengeManager.GetTrialChallenge();
            // Both conditions are needed: a trial challenge must exist and the subscription must
            // report an active trial. HasTrial being true also means UserSubscription was non-null
            // when it was checked, which the ExpiresIn read below relies on.
            if (trialChallenge != null && HasTrial)
            {
                var trialChallengeTile = new TrialChallengeTileContainer(address,
                    new TrialChallengeViewModel(trialChallenge, userSubscriptionManager.UserSubscription.ExpiresIn, trialChallenge.Id, I18n.Get("TileSydenorRecommendedTag")));
                contentList.Add(trialChallengeTile);
            }

            (await featuredContentManager.GetHomeFeaturedTiles(ct: ct)).ForEach(ft =>
            {
                switch (ft.Content)
                {
                    // Events fall back to the recommended tag when no caption is given. Routes and
                    // workouts pass their caption as it is, which may be null.
                    case EventContractData eventData:
                        contentList.Add(new EventTileContainer(address,
                            new EventTileViewModel(new EventOverview(eventData), ft.TranslatedCaptionTag ?? I18n.Get("TileSydenorRecommendedTag"))));
                        break;
                    case RouteContractData routeData:
                        // Route contract data is first turned into an overview model by the route
                        // manager. Events and workouts wrap their data directly.
                        var routeModel = routeManager.ToRouteOverviewModel(routeData);
                        contentList.Add(new RouteTileContainer(address, new RouteTileViewModel(routeModel, translatedTag: ft.TranslatedCaptionTag)));
                        break;
                    case WorkoutContractData workoutData:
                        contentList.Add(new WorkoutTileContainer(address, new WorkoutViewModel(new WorkoutOverview(workoutData), translatedCaptionTag: ft.TranslatedCaptionTag)));
                        break;
                    // Content of any other type is logged and skipped, so an unknown featured type
                    // never breaks the lane.
                    default:
                        Log.Warn("The featured tile type {Type} is not supported!", ft.GetType());
                        break;
                }
            });

            // A challenge failure only logs a warning and leaves out the challenge tile. The tiles
            // gathered so far are still sorted and returned.
            try
            {
                // The filter is built with false as its completion argument, and the same filter
                // is reused for the second fetch below.
                var filter = ChallengesQueryFilter.CreateAllActualChallengesWithCompletionFilter(false);
                var challenges = await challengeManager.GetChallengesAsync(filter);

                // When the first fetch returns an empty list, a second fetch through
                // GetFreshChallengesAsync is tried once with the same filter.
                if (challenges.Count == 0)
                {
                    challenges = await challengeManager.GetFreshChallengesAsync(filter);
                }

                // Picks the challenge with the most racers. For example, with racer counts 12, 40
                // and 7 the challenge with 40 is chosen. The null-conditional leaves challenge
                // null if the fresh fetch returned null, and FirstOrDefault leaves it null for an
                // empty list.
                var challenge = challenges?.OrderByDescending(x => x.RacersCount).FirstOrDefault();

                if (challenge != null)
                {
                    var challengeTile = new ChallengeTileContainer(
                        address,
                        new ChallengeViewModel(
                            challenge,
                            challengeId: challenge.Id,
                            translatedCaptionTag: I18n.Get("TileSydenorRecommendedTag")
                        )
                    );

                    contentList.Add(challengeTile);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to load challenges for top content swim lane! Err: {Err}", e.Message);
            }

            // Sorting may also add a tile that was not gathered above; the trainer order does this
            // with a training plan.
            return await SortTopContent(address, contentList, ct);
        }

        /// <summary>
        /// Builds a new ordered list from the candidates. A global challenge tile, when present, is
        /// always placed first. The rest of the order depends on the segmentation type. Tile types
        /// that a given order never asks for are left out of the result.
        /// </summary>
        private async Task<List<IContentContainer>> SortTopContent(IAddressable address, List<IContentContainer> availableContainers, CancellationToken ct = default)
        {
            var sortedContainers = new List<IContentContainer>();
            sortedContainers.TryAddFirstOf<GlobalChallengeTileContainer>(availableContainers);

            // The trainer branch is the only asynchronous one, because it fetches a training plan.
            // The others finish at once.
            return await userSegmentationManager.GetUserSegmentationType() switch
            {
                UserSegmentationType.Adventure => AdventureTopContentOrder(availableContainers, sortedContainers),
                UserSegmentationType.Social => SocialTopContentOrder(availableContainers, sortedContainers),
                UserSegmentationType.Trainer => await TrainerTopContentOrder(address, availableContainers, sortedContainers, ct),
                _ => DefaultTopContentOrder(availableContainers, sortedContainers),
            };
        }

        /// <summary>
        /// Quest log followed by trial challenge. Default order puts this pair right after the
        /// global challenge; the segment-specific orders put it at the end.
        /// </summary>
        private static void StaticTopContent(List<IContentContainer> availableContainers, List<IContentContainer> sortedContainers)
        {
            sortedContainers.TryAddFirstOf<QuestLogTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<TrialChallengeTileContainer>(availableContainers);
        }

        /// <summary>
        /// Default order: global challenge, quest log, trial, route, workout, event, then
        /// challenge.
        /// </summary>
        private static List<IContentContainer> DefaultTopContentOrder(List<IContentContainer> availableContainers, List<IContentContainer> sortedContainers)
        {
            StaticTopContent(availableContainers, sortedContainers);
            sortedContainers.TryAddFirstOf<RouteTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<WorkoutTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<EventTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<ChallengeTileContainer>(availableContainers);

            return sortedContainers;
        }

        /// <summary>
        /// Adventure order: global challenge, route, challenge, event, workout, then quest log and
        /// trial.
        /// </summary>
        private static List<IContentContainer> AdventureTopContentOrder(List<IContentContainer> availableContainers, List<IContentContainer> sortedContainers)
        {
            sortedContainers.TryAddFirstOf<RouteTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<ChallengeTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<EventTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<WorkoutTileContainer>(availableContainers);

            StaticTopContent(availableContainers, sortedContainers);
            return sortedContainers;
        }

        /// <summary>
        /// Social order: like adventure, but events come before challenges.
        /// </summary>
        private static List<IContentContainer> SocialTopContentOrder(List<IContentContainer> availableContainers, List<IContentContainer> sortedContainers)
        {
            sortedContainers.TryAddFirstOf<RouteTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<EventTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<ChallengeTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<WorkoutTileContainer>(availableContainers);

            StaticTopContent(availableContainers, sortedContainers);
            return sortedContainers;
        }

        /// <summary>
        /// Trainer order: global challenge, workout, route, event, a training plan, then quest log
        /// and trial. A ChallengeTileContainer is never added here, so trainer users see no
        /// challenge tile even when one was gathered.
        /// </summary>
        private async Task<List<IContentContainer>> TrainerTopContentOrder(IAddressable address, List<IContentContainer> availableContainers, List<IContentContainer> sortedContainers, CancellationToken ct = default)
        {
            sortedContainers.TryAddFirstOf<WorkoutTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<RouteTileContainer>(availableContainers);
            sortedContainers.TryAddFirstOf<EventTileContainer>(availableContainers);

            // The training plan comes from the workouts featured tiles, a separate fetch from the
            // home featured tiles used in GetTopContentAsync. Only the first tile whose Content is
            // training plan data is used.
            var trainingPlan = (await featuredContentManager.GetWorkoutsFeaturedTiles(ct: ct))
                .FirstOrDefault(ft => ft.Content is TrainingPlanContractData);

            if (trainingPlan != null)
            {
                // This tile is added directly rather than picked from availableContainers, so it
                // shows even though GetTopContentAsync never builds training plan tiles.
                sortedContainers.Add(new TrainingPlanTileContainer(
                    address, new TrainingPlanViewModel(trainingPlan.Content as TrainingPlanContractData, trainingPlan.TranslatedCaptionTag)));
            }

            StaticTopContent(availableContainers, sortedContainers);
            return sortedContainers;
        }

        /// <summary>
        /// A refreshed challenge can change which challenge has the most racers, so the top-content
        /// lane is asked to rebuild. The Home tab page itself is not republished.
        /// </summary>
        void IHandle<ChallengeRefreshedMessage>.Handle(ChallengeRefreshedMessage message)
        {
            PublishContainerUpdateMessage(TopContentSwimlaneAddress);
        }

        /// <summary>
        /// New trial challenge data can add, remove or change the trial tile, so the top lane is
        /// refreshed.
        /// </summary>
        void IHandle<TrialChallengeContractDataRefreshedMessage>.Handle(TrialChallengeContractDataRefreshedMessage message)
        {
            PublishContainerUpdateMessage(TopContentSwimlaneAddress);
        }

        /// <summary>
        /// A subscription change can switch HasTrial and the expiry passed to the trial tile, so
        /// the top lane is refreshed.
        /// </summary>
        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            PublishContainerUpdateMessage(TopContentSwimlaneAddress);
        }

        /// <summary>
        /// A claimed quest can change the quest data shown in the quest log tile, so the top lane
        /// is refreshed.
        /// </summary>
        void IHandle<QuestClaimedMessage>.Handle(QuestClaimedMessage message)
        {
            PublishContainerUpdateMessage(TopContentSwimlaneAddress);
        }

        /// <summary>
        /// A claimed weekly goal also triggers a rebuild of the top-content lane only. The
        /// weekly-goals collections lane is not republished from here.
        /// </summary>
        void IHandle<WeeklyGoalClaimedMessage>.Handle(WeeklyGoalClaimedMessage message)
        {
            PublishContainerUpdateMessage(TopContentSwimlaneAddress);
        }
    }
}
