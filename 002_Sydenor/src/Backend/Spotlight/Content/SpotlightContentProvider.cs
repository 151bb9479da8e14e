/*
 * Builds the content containers for the spotlight feature: a swimlane on the home tab and a detail
 * page made of a header, action buttons and six typed swimlanes. Each address gets a factory that
 * receives the address, a preload flag and a cancellation token. When preload is false, no item
 * data is fetched and the swimlane is built with null items and a preloaded flag of false. The
 * detail page factory requests each child container in a fixed order, preloading only the routes
 * lane, then pushes one shared SpotlightDetailViewModel into every child that accepts it. Refresh
 * messages for challenges, workouts, events and training plans publish update messages for the
 * matching detail lane and for the home swimlane.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.Challenge.Message;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Messages;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Spotlight.Content.Container;
using Sydenor.Backend.Spotlight.Model;
using Sydenor.Backend.TrainingPlan.Messages;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Messages;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Spotlight.Content
{
    /// <summary>
    /// Handles four message types so that spotlight lanes can be told to update when the underlying
    /// challenge, workout, event or training plan data changes. All data comes through the single
    /// spotlight client.
    /// </summary>
    public class SpotlightContentProvider
        : SubContentProvider,
            IHandle<ChallengesRefreshedMessage>,
            IHandle<WorkoutDetailRefreshedMessage>,
            IHandle<EventDetailRefreshedMessage>,
            IHandle<Sydenor.Backend.TrainingPlan.Messages.TrainingPlanUpdatedMessage>
    {
        /// <summary>
        /// The only data source for every factory and helper here; each helper fetches fresh data
        /// from it on every call rather than caching.
        /// </summary>
        private readonly IBffSpotlightClient spotlightClient;

        public SpotlightContentProvider(IBffSpotlightClient spotlightClient)
        {
            this.spotlightClient = spotlightClient;
        }

        /// <summary>
        /// Registers every spotlight address with its factory; the class keeps no other setup.
        /// </summary>
        protected override void SetSupportedContent()
        {
            SetSpotlightSupportedContent();
        }

        #region Spotlight

        private void SetSpotlightSupportedContent()
        {
            // Home-tab swimlane. With preload true, GetSpotlightDataAsync is called twice: once
            // inside GetSpotlightSwimlaneAsync for the tile and once below for the background.
            // With preload false it is called once, only for the background.
            AddContainerSupport(
                AddressRegistry.DashboardAddress.HomeTab.SpotlightSwimlane,
                async (addr, preload, ct) =>
                {
                    var items = preload ? await GetSpotlightSwimlaneAsync(addr, ct) : null;
                    var preloaded = preload;

                    // Fetched regardless of preload so the lane always has its background image;
                    // if the client returns null, the null-conditional below passes a null URL
                    // instead of throwing.
                    var data = await spotlightClient.GetSpotlightDataAsync(ct);
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        string.Empty,
                        null,
                        SwimLanePresentationStyle.Medium,
                        items,
                        preloaded,
                        false,
                        data?.BackgroundImageUrl
                    );
                }
            );
            // The preload flag is ignored here: the full page is always built, and its children
            // decide their own preloading in CreateSpotlightDetailContentContainer.
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.Page,
                async (addr, _, ct) =>
                {
                    return await CreateSpotlightDetailContentContainer(addr, ct);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.Header,
                async (addr, preload, ct) =>
                {
                    // With preload false the header is created with a null detail. The detail page
                    // factory requests it this way and fills it afterwards through SetData, so the
                    // spotlight data is not fetched again for the header.
                    var detail = preload ? await GetSpotlightDetail(addr, ct) : null;

                    return ContentContainerFactory.CreateDetailPageHeader(addr, detail);
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.ActionButtons,
                async (addr, preload, ct) =>
                {
                    // Same pattern as the header: no fetch without preload, and the data can be
                    // set later by the page factory.
                    var detail = preload ? await GetSpotlightDetail(addr, ct) : null;

                    return ContentContainerFactory.CreateDetailPageButtons(addr, detail);
                }
            );

            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightRoutes,
                async (addr, preload, ct) =>
                {
                    // The title is looked up on every call, so it follows the current translation
                    // each time the lane is built.
                    var swimlaneTitle = I18n.Get("SpotlightDetailSwimLaneRoutes");
                    var items = preload
                        ? await GetSpotlightRoutesContainerAsync(addr, ct)
                        : null;
                    var preloaded = preload;
                    // Routes, events, challenges and workouts use the Medium style, while training
                    // plans and rewards below use Large.
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Medium,
                        items,
                        preloaded
                    );
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightEvents,
                async (addr, preload, ct) =>
                {
                    var swimlaneTitle = I18n.Get("EventSwimLineUpcomingEventsTitle");
                    var items = preload ? await GetSpotlightEventsContainerAsync(addr, ct) : null;
                    var preloaded = preload;
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Medium,
                        items,
                        preloaded
                    );
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightChallenges,
                async (addr, preload, ct) =>
                {
                    var swimlaneTitle = I18n.Get("ChallengeTabAvailableChallenges");
                    var items = preload ? await GetSpotlightChallengesContainerAsync(addr, ct) : null;
                    var preloaded = preload;
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Medium,
                        items,
                        preloaded
                    );
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightWorkouts,
                async (addr, preload, ct) =>
                {
                    var swimlaneTitle = I18n.Get("SpotlightDetailSwimLaneWorkouts");
                    var items = preload ? await GetSpotlightWorkoutsContainerAsync(addr, ct) : null;
                    var preloaded = preload;
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Medium,
                        items,
                        preloaded
                    );
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightTrainingPlans,
                async (addr, preload, ct) =>
                {
                    var swimlaneTitle = I18n.Get("HomeSwimLaneTrainingPlans");
                    var items = preload
                        ? await GetSpotlightTrainingPlansContainerAsync(addr, ct)
                        : null;
                    var preloaded = preload;
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Large,
                        items,
                        preloaded
                    );
                }
            );
            AddContainerSupport(
                AddressRegistry.DetailAddress.Spotlight.SpotlightRewards,
                async (addr, preload, ct) =>
                {
                    var swimlaneTitle = I18n.Get("RewardsToAchieve");
                    var items = preload
                        ? await GetSpotlightRewardsContainerAsync(addr, ct)
                        : null;
                    var preloaded = preload;
                    return ContentContainerFactory.CreateSwimLane(
                        addr,
                        swimlaneTitle,
                        null,
                        SwimLanePresentationStyle.Large,
                        items,
                        preloaded
                    );
                }
            );
        }

        /// <summary>
        /// Precondition: the address must be a SpotlightDetailScreenAddress, otherwise an
        /// ArgumentException is thrown before any network call. The returned view model wraps the
        /// raw spotlight data, which may be null.
        /// </summary>
        private async Task<SpotlightDetailViewModel> GetSpotlightDetail(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            if (!(address is SpotlightDetailScreenAddress))
            {
                throw new ArgumentException(
                    $"The data fetch method does not support given address: {address}!"
                );
            }

            var data = await spotlightClient.GetSpotlightDataAsync(ct);
            return new SpotlightDetailViewModel(data);
        }

        /// <summary>
        /// Maps each challenge from the client to a ChallengeItem and keeps the client's order, so
        /// an empty response yields an empty container list.
        /// </summary>
        private async Task<List<IContentContainer>> GetSpotlightChallengesContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var spotlightChallengesViewModel = (await spotlightClient.GetSpotlightChallengesAsync(ct))
                                               .Select((ChallengeContractData w) =>
                                               {
                                                   return new ChallengeItem(w);
                                               })
                                               .ToList();
            var virtualContainers = spotlightChallengesViewModel.ToContainerData(address, false);
            return virtualContainers;
        }

        private async Task<List<IContentContainer>> GetSpotlightRoutesContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            // Same mapping shape as challenges, with one RouteOverview for each route record.
            var spotlightRoutesData = await spotlightClient.GetSpotlightRoutesAsync(ct);
            var viewModel = spotlightRoutesData
                .Select((RouteContractData w) =>
                {
                    return new RouteOverview(w);
                })
                .ToList();
            var virtualContainers = viewModel.ToContainerData(address, false);
            return virtualContainers;
        }

        private async Task<List<IContentContainer>> GetSpotlightEventsContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            // Unlike the other lanes, the list is wrapped read-only and passed to the
            // three-argument ToContainerData overload with null as the third value.
            var spotlightChallengesViewModel = (await spotlightClient.GetSpotlightEventsAsync(ct))
                                               .Select((EventContractData w) =>
                                               {
                                                   return new EventOverview(w);
                                               })
                                               .ToList()
                                               .AsReadOnly();
            var virtualContainers = spotlightChallengesViewModel.ToContainerData(
                address,
                false,
                null
            );
            return virtualContainers;
        }

        private async Task<List<IContentContainer>> GetSpotlightWorkoutsContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var spotlightWorkoutsData = await spotlightClient.GetSpotlightWorkoutsAsync(ct);
            // Workouts use ToOverviewsList to build their overviews instead of an explicit Select
            // like the other lanes.
            var viewModel = spotlightWorkoutsData.ToOverviewsList();
            var virtualContainers = viewModel.ToContainerData(address, false);
            return virtualContainers;
        }

        private async Task<List<IContentContainer>> GetSpotlightTrainingPlansContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var spotlightChallengesViewModel = (
                await spotlightClient.GetSpotlightTrainingPlansAsync(ct)
            )
                .Select((TrainingPlanContractData w) =>
                {
                    return new TrainingPlanViewModel(w);
                })
                .ToList();
            var virtualContainers = spotlightChallengesViewModel.ToContainerData(address, false);
            return virtualContainers;
        }

        /// <summary>
        /// Rewards skip ToContainerData and wrap each reward in its own RewardTileContainer, so the
        /// result holds exactly one container per reward, in the client's order.
        /// </summary>
        private async Task<List<IContentContainer>> GetSpotlightRewardsContainerAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var containers = new List<IContentContainer>();
            (await spotlightClient.GetSpotlightRewardsAsync(ct)).ForEach((reward) =>
            {
                containers.Add(
                    new RewardTileContainer(address, new RewardTileViewModel(reward))
                );
            });
            return containers;
        }

        /// <summary>
        /// Builds the home swimlane items in a fixed order: the spotlight tile first, then at most
        /// one entry each for event, challenge, route, workout and training plan, skipping any that
        /// are null. For example, if only Event and Route are set, the list is the tile followed by
        /// the event containers and then the route containers.
        /// </summary>
        private async Task<List<IContentContainer>> GetSpotlightSwimlaneAsync(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            var containers = new List<IContentContainer>();
            // The tile is always added, even when the spotlight data is null, so the lane is never
            // empty after a preload.
            var spotlightData = await spotlightClient.GetSpotlightDataAsync(ct);
            containers.Add(
                new SpotlightTileContainer(address, new SpotlightTileViewModel(spotlightData))
            );

            // A second client call separate from the tile data; its individual properties are
            // checked for null, but the response object itself is used directly.
            var spotlightSwimlaneData = await spotlightClient.GetSpotlightSwimlaneDataAsync(ct);
            if (spotlightSwimlaneData.Event != null)
            {
                // Each single item is wrapped in a one-element list so it goes through the same
                // list ToContainerData extension the detail lanes use.
                containers.AddRange(
                    new List<EventOverview>
                    {
                        new EventOverview(spotlightSwimlaneData.Event),
                    }.ToContainerData(address, false)
                );
            }

            if (spotlightSwimlaneData.Challenge != null)
            {
                // Challenge is the one case converted with the single-item ToContainerData
                // overload, which takes only the address.
                containers.AddRange(
                    new ChallengeItem(spotlightSwimlaneData.Challenge).ToContainerData(address)
                );
            }

            if (spotlightSwimlaneData.Route != null)
            {
                containers.AddRange(
                    new List<RouteOverview>
                    {
                        new RouteOverview(spotlightSwimlaneData.Route),
                    }.ToContainerData(address, false)
                );
            }

            if (spotlightSwimlaneData.Workout != null)
            {
                containers.AddRange(
                    new List<WorkoutOverview>
                    {
                        new WorkoutOverview(spotlightSwimlaneData.Workout),
                    }.ToContainerData(address, false)
                );
            }

            if (spotlightSwimlaneData.TrainingPlan != null)
            {
                containers.AddRange(
                    new List<TrainingPlanViewModel>
                    {
                        new TrainingPlanViewModel(spotlightSwimlaneData.TrainingPlan),
                    }.ToContainerData(address, false)
                );
            }

            return containers;
        }

        /// <summary>
        /// Builds the whole detail page as one composite. The spotlight data is fetched once here
        /// and shared with every child that can take it, instead of each child fetching it.
        /// </summary>
        private async Task<IContentContainer> CreateSpotlightDetailContentContainer(
            IAddressable address,
            CancellationToken ct = default
        )
        {
            // The pattern match both checks the address and binds addr, which becomes the
            // composite's own address in the return statement.
            if (!(address is SpotlightDetailScreenAddress addr))
            {
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!"
                );
            }

            // The data can be null; both the background URL and the view model then carry null
            // rather than failing here.
            var data = await spotlightClient.GetSpotlightDataAsync(ct);
            var bgImage = new BackgroundImageViewModel(
                data?.BackgroundImageUrl,
                BackgroundImageViewModel.BackgroundType.Dynamic
            );
            // Only the background image is set in the metadata; the other two values are left
            // null.
            var meta = new ContentContainerMetaData(null, null, bgImage);
            var viewModel = new SpotlightDetailViewModel(data);
            // setup child containers to be displayed on the screen
            var containers = new List<IContentContainer>();
            // Header and buttons use addresses derived from the page address with a component
            // added, while the swimlanes below use fixed registry addresses. Both are requested
            // with preload false, so their factories skip GetSpotlightDetail and its address check
            // and get their data from SetData further down.
            containers.Add(
                await GetContentContainerAsync(
                    address.WithComponent("HeaderContainerId"),
                    false,
                    ct
                )
            );
            containers.Add(
                await GetContentContainerAsync(
                    address.WithComponent("ActionButtonsContainerId"),
                    false,
                    ct
                )
            );
            // Routes is the only child built with preload true, so its items are fetched now. The
            // other lanes come back with null items and a preloaded flag of false.
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightRoutes,
                    true,
                    ct
                )
            );
            // The order of these Add calls sets the order of children in the composite: header,
            // buttons, routes, events, challenges, workouts, training plans, rewards.
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightEvents,
                    false,
                    ct
                )
            );
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightChallenges,
                    false,
                    ct
                )
            );
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightWorkouts,
                    false,
                    ct
                )
            );
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightTrainingPlans,
                    false,
                    ct
                )
            );
            containers.Add(
                await GetContentContainerAsync(
                    AddressRegistry.DetailAddress.Spotlight.SpotlightRewards,
                    false,
                    ct
                )
            );

            // Pushes the single shared view model into children that are data containers for
            // SpotlightDetailViewModel. Children of any other type, such as the swimlanes, are
            // left unchanged.
            containers.ForEach((IContentContainer c) =>
            {
                if (c is BaseDataContentContainer<SpotlightDetailViewModel> dataContainer)
                {
                    dataContainer.SetData(viewModel);
                }
            });

            // Children whose factory returned null would still be in this list, because nothing
            // filters them before the composite is built.
            return new PageCompositeContentContainer(addr, containers, meta);
        }
        #endregion


        /// <summary>
        /// A challenge change affects both the detail lane and the home swimlane, which can hold
        /// one challenge, so both are told to update.
        /// </summary>
        void IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message)
        {
            PublishContainerUpdateMessage(
                AddressRegistry.DetailAddress.Spotlight.SpotlightChallenges
            );
            PublishContainerUpdateMessage(
                AddressRegistry.DashboardAddress.HomeTab.SpotlightSwimlane
            );
        }

        /// <summary>
        /// Workouts can appear both in their detail lane and as the single workout item in the home
        /// swimlane, so both addresses are updated.
        /// </summary>
        void IHandle<WorkoutDetailRefreshedMessage>.Handle(WorkoutDetailRefreshedMessage message)
        {
            PublishContainerUpdateMessage(
                AddressRegistry.DetailAddress.Spotlight.SpotlightWorkouts
            );
            PublishContainerUpdateMessage(
                AddressRegistry.DashboardAddress.HomeTab.SpotlightSwimlane
            );
        }

        /// <summary>
        /// Same pairing for events: the detail events lane and the home swimlane, which may contain
        /// one event.
        /// </summary>
        void IHandle<EventDetailRefreshedMessage>.Handle(EventDetailRefreshedMessage message)
        {
            PublishContainerUpdateMessage(AddressRegistry.DetailAddress.Spotlight.SpotlightEvents);
            PublishContainerUpdateMessage(
                AddressRegistry.DashboardAddress.HomeTab.SpotlightSwimlane
            );
        }

        /// <summary>
        /// This resolves to the TrainingPlan.Messages type named in the interface list. Both the
        /// training plans lane and the home swimlane, which may hold one plan, are updated.
        /// </summary>
        void IHandle<TrainingPlanUpdatedMessage>.Handle(TrainingPlanUpdatedMessage message)
        {
            PublishContainerUpdateMessage(
                AddressRegistry.DetailAddress.Spotlight.SpotlightTrainingPlans
            );

            PublishContainerUpdateMessage(
                AddressRegistry.DashboardAddress.HomeTab.SpotlightSwimlane
            );
        }
    }
}
