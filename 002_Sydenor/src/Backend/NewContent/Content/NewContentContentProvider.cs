/*
 * Maps addresses on the new-content dashboard tab and its swim-lane detail screens to factories
 * that build content containers. All data comes from the new-content manager. Dashboard swim lanes
 * fetch a short preview of at most ten items, and only when preloading. Detail swim lanes fetch
 * each list through the manager's default count. The tab page builds its composite by requesting
 * every lane back through the provider's own container lookup with preload set, so the page's data
 * is loaded before it is returned.
 */
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.NewContent.Model;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Content;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Sydenor.Backend.ContentProvider.AddressRegistry;

namespace Sydenor.Backend.NewContent.Content
{
    public class NewContentContentProvider : SubContentProvider
    {
        /// <summary>
        /// The only data source for every list. It is assigned once in the constructor and is never
        /// null afterwards.
        /// </summary>
        private readonly INewContentManager newContentManager;

        public NewContentContentProvider(
            INewContentManager newContentManager)
        {
            this.newContentManager = newContentManager ?? throw new ArgumentNullException(nameof(newContentManager));
        }

        /// <summary>
        /// Registers both groups of factories: the dashboard tab (page and preview lanes) and the
        /// full-list detail lanes.
        /// </summary>
        protected override void SetSupportedContent()
        {
            this.SetTabSupportedContent();
            this.SetSwimlanesDetailsSupportedContent();
        }

        /// <summary>
        /// Each detail lane shows one content type. The preload flag passed in is ignored. The data
        /// request is started here and handed to GetSwimLaneDetailAsync as a running task, not as a
        /// finished list.
        /// </summary>
        private void SetSwimlanesDetailsSupportedContent()
        {
            this.AddContainerSupport(SwimLaneDetailAddress.NewContentTab.NewRoutes, async (addr, _, ct) =>
            {
                return await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get(nameof(I18n.NewContentRoutesTitle)),
                    this.GetNewContentDetailAsync(addr, NewContentType.Route, ct),
                    SwimLanePresentationStyle.Medium,
                    false);
            });
            this.AddContainerSupport(SwimLaneDetailAddress.NewContentTab.NewChallenges, async (addr, _, ct) =>
            {
                return await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get(nameof(I18n.NewContentChallengesTitle)),
                    this.GetNewContentDetailAsync(addr, NewContentType.Challenge, ct),
                    SwimLanePresentationStyle.Medium,
                    false);
            });
            this.AddContainerSupport(SwimLaneDetailAddress.NewContentTab.NewWorkouts, async (addr, _, ct) =>
            {
                return await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get(nameof(I18n.NewContentWorkoutsTitle)),
                    this.GetNewContentDetailAsync(addr, NewContentType.Workout, ct),
                    SwimLanePresentationStyle.Medium,
                    false);
            });
            this.AddContainerSupport(SwimLaneDetailAddress.NewContentTab.NewTrainingPlans, async (addr, _, ct) =>
            {
                return await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get(nameof(I18n.NewContentTrainingPlansTitle)),
                    this.GetNewContentDetailAsync(addr, NewContentType.TrainingPlan, ct),
                    SwimLanePresentationStyle.Medium,
                    false);
            });
            // Avatar parts appear under the generic items title, not a type-specific one.
            this.AddContainerSupport(SwimLaneDetailAddress.NewContentTab.NewAvatarPartItems, async (addr, _, ct) =>
            {
                return await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get(nameof(I18n.NewContentItemsTitle)),
                    this.GetNewContentDetailAsync(addr, NewContentType.AvatarPart, ct),
                    SwimLanePresentationStyle.Medium,
                    false);
            });
        }

        /// <summary>
        /// Each dashboard lane calls the manager only when preload is true. When preload is false,
        /// the lane is created with a null item list and the preload flag false, and no fetch
        /// happens.
        /// </summary>
        private void SetTabSupportedContent()
        {
            // The cancellation token is discarded here, so
            // CreateDashboardNewContentTabContentContainer runs with its default token.
            this.AddContainerSupport(DashboardAddress.NewContentTab.Page, async (addr, _, _) =>
            {
                return await this.CreateDashboardNewContentTabContentContainer(addr);
            });
            
            // For example, preload true gives this lane up to ten routes from GetNewContentAsync,
            // while preload false gives it null items.
            this.AddContainerSupport(DashboardAddress.NewContentTab.NewRoutesSwimLane, async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(
                addr,
                I18n.Get(nameof(I18n.NewContentRoutesTitle)),
                null,
                SwimLanePresentationStyle.Medium,
                preload ? await this.GetNewContentAsync(addr, NewContentType.Route, ct) : null,
                preload,
                false,
                null));
            
            this.AddContainerSupport(DashboardAddress.NewContentTab.NewWorkoutsSwimLane, async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(
                addr,
                I18n.Get(nameof(I18n.NewContentWorkoutsTitle)),
                null,
                SwimLanePresentationStyle.Medium,
                preload ? await this.GetNewContentAsync(addr, NewContentType.Workout, ct) : null,
                preload,
                false,
                null));
            
            this.AddContainerSupport(DashboardAddress.NewContentTab.NewChallengesSwimLane, async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(
                addr,
                I18n.Get(nameof(I18n.NewContentChallengesTitle)),
                null,
                SwimLanePresentationStyle.Medium,
                preload ? await this.GetNewContentAsync(addr, NewContentType.Challenge, ct) : null,
                preload,
                false,
                null));
            
            this.AddContainerSupport(DashboardAddress.NewContentTab.NewTrainingPlansSwimLane, async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(
                addr,
                I18n.Get(nameof(I18n.NewContentTrainingPlansTitle)),
                null,
                SwimLanePresentationStyle.Medium,
                preload ? await this.GetNewContentAsync(addr, NewContentType.TrainingPlan, ct) : null,
                preload,
                false,
                null));
            
            // Uses the same items title as the avatar-part detail lane, so both screens show
            // matching headings.
            this.AddContainerSupport(DashboardAddress.NewContentTab.NewAvatarPartItemsSwimLane, async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(
                addr,
                I18n.Get(nameof(I18n.NewContentItemsTitle)),
                null,
                SwimLanePresentationStyle.Medium,
                preload ? await this.GetNewContentAsync(addr, NewContentType.AvatarPart, ct) : null,
                preload,
                false,
                null));
        }

        /// <summary>
        /// Builds a preview for one content type. The manager is asked for 10 items, and TotalCount
        /// &gt; 10 becomes the second argument to ToContainerData. For example, TotalCount 14
        /// passes true, while TotalCount 10 or 3 passes false. Routes, workouts, challenges,
        /// events, avatar parts and training plans each map to their own manager method.
        /// </summary>
        private async Task<List<IContentContainer>> GetNewContentAsync(IAddressable addr, NewContentType type,
            CancellationToken ct = default)
        {
            switch (type)
            {
                case NewContentType.Route:
                    var routeNewContent = await this.newContentManager.GetNewRouteContentAsync(10, ct);
                    return routeNewContent.Items.ToContainerData(addr, routeNewContent.TotalCount > 10); 
                case NewContentType.Workout:
                    var workoutNewContent = await this.newContentManager.GetNewWorkoutContentAsync(10, ct);
                    return workoutNewContent.Items.ToContainerData(addr, workoutNewContent.TotalCount > 10);
                case NewContentType.Challenge:
                    var challengeNewContent = await this.newContentManager.GetChallengeContentAsync(10, ct);
                    return challengeNewContent.Items.ToContainerData(addr, challengeNewContent.TotalCount > 10);
                case NewContentType.Event:
                    var eventNewContent = await this.newContentManager.GetNewEventContentAsync(10, ct);
                    return eventNewContent.Items.ToContainerData(addr, eventNewContent.TotalCount > 10);
                case NewContentType.AvatarPart:
                    var avatarPartNewContent = await this.newContentManager.GetNewAvatarPartContentAsync(10, ct);
                    return avatarPartNewContent.Items.ToContainerData(addr, avatarPartNewContent.TotalCount > 10);
                case NewContentType.TrainingPlan:
                    var trainingPlanNewContent = await this.newContentManager.GetNewTrainingPlanContentAsync(10, ct);
                    return trainingPlanNewContent.Items.ToContainerData(addr, trainingPlanNewContent.TotalCount > 10);
                // An enum value without a case throws here instead of returning an empty list.
                default:
                    throw new NotImplementedException(nameof(type));
            }}

        /// <summary>
        /// Builds a full-list variant for the detail screens. It calls the same manager methods
        /// without a count, so each method's default count argument applies. It always passes false
        /// as ToContainerData's second argument, whatever TotalCount is.
        /// </summary>
        private async Task<List<IContentContainer>> GetNewContentDetailAsync(IAddressable addr, NewContentType type,
            CancellationToken ct = default)
        {
            switch (type)
            {
                case NewContentType.Route:
                    var routeNewContent = await this.newContentManager.GetNewRouteContentAsync(ct: ct);
                    return routeNewContent.Items.ToContainerData(addr, false);
                case NewContentType.Workout:
                    var workoutNewContent = await this.newContentManager.GetNewWorkoutContentAsync(ct: ct);
                    return workoutNewContent.Items.ToContainerData(addr, false);
                case NewContentType.Challenge:
                    var challengeNewContent = await this.newContentManager.GetChallengeContentAsync(ct: ct);
                    return challengeNewContent.Items.ToContainerData(addr, false);
                case NewContentType.Event:
                    var eventNewContent = await this.newContentManager.GetNewEventContentAsync(ct: ct);
                    return eventNewContent.Items.ToContainerData(addr, false);
                case NewContentType.AvatarPart:
                    var avatarPartNewContent = await this.newContentManager.GetNewAvatarPartContentAsync(ct: ct);
                    return avatarPartNewContent.Items.ToContainerData(addr, false);
                case NewContentType.TrainingPlan:
                    var trainingPlanNewContent = await this.newContentManager.GetNewTrainingPlanContentAsync(ct: ct);
                    return trainingPlanNewContent.Items.ToContainerData(addr, false);
                default:
                    throw new NotImplementedException(nameof(type));
            }
        }

        /// <summary>
        /// Builds the new-content tab page. The address must be a DashboardScreenAddress whose
        /// active tab is the new-content tab. Any other address throws ArgumentException, including
        /// null, since a null address fails the type pattern.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateDashboardNewContentTabContentContainer(IAddressable address,
            CancellationToken ct = default)
        {
            if (!(address is DashboardScreenAddress dashboardAddress) ||
                dashboardAddress.ActiveTab != DashboardScreenTab.NewContentTab)
                throw new ArgumentException(
                    $"The container factory method does not support given address: {address}!");

            // The lanes are awaited one after another with preload true, so each lane's items are
            // fetched in turn before the page exists. The list order (routes, challenges,
            // workouts, training plans, avatar items) is the order handed to the composite.
            var compositeContainers = new List<IContentContainer>()
            {
                await this.GetContentContainerAsync(address.WithComponent("NewRoutesSwimLaneContainer"), true, ct), 
                await this.GetContentContainerAsync(address.WithComponent("NewChallengesSwimLaneContainer"), true, ct), 
                await this.GetContentContainerAsync(address.WithComponent("NewWorkoutsSwimLaneContainer"), true, ct), 
                await this.GetContentContainerAsync(address.WithComponent("NewTrainingPlansSwimLaneContainer"), true, ct), 
                await this.GetContentContainerAsync(address.WithComponent("NewAvatarPartItemsSwimLaneContainerId"), true, ct), 
            };
            // The typed dashboardAddress checked above is passed, not the plain address parameter.
            return new PageCompositeContentContainer(dashboardAddress, compositeContainers);
        }
    }
}
