/*
 * Builds the UI Toolkit view for a detail-page content container. The static CreateFromContainer
 * rejects null and hands the container to the one registered instance. That instance's switch
 * picks a view class from the container's runtime type and view model type argument. GetElementFor
 * then clones the VisualTreeAsset whose name equals that view class's simple name and applies its
 * spacing. Awake must have registered the instance before any container is converted, because the
 * static entry point reads the instance field without checking it.
 */
using System;
using System.Linq;
using PeldaRia.UI.Controller;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Event.Model;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    /// <summary>
    /// Scene component that holds the view templates. Only one may exist at a time, and it serves
    /// as the shared factory for every detail view.
    /// </summary>
    public class UitkContainerViews : MonoBehaviourWithLog {

        /// <summary>
        /// Set once by Awake. CreateFromContainer dereferences it directly, so calling before Awake
        /// has run throws a NullReferenceException rather than a descriptive error.
        /// </summary>
        private static UitkContainerViews instance;
        
        [SerializeField]
        private VisualTreeAsset[] containerAssets;
        
        /// <summary>
        /// The null check comes first, so a null container gives ArgumentNullException even when no
        /// instance is registered yet.
        /// </summary>
        public static DetailContainerScript CreateFromContainer(IContentContainer container) {
            if (container == null) {
                throw new ArgumentNullException(nameof(container));
            }

            return instance.CreateContainerView(container);
        }

        /// <summary>
        /// Arms are tried from top to bottom and the first type pattern that fits wins. Event
        /// header and event invitation header models both produce EventHeader, and both event
        /// button models produce EventButtons, so each pair shares one template. A container type
        /// with no matching arm throws ArgumentOutOfRangeException naming the full runtime type. A
        /// matching arm whose template is missing throws from GetElementFor instead.
        /// </summary>
        private DetailContainerScript CreateContainerView(IContentContainer container) {
            return container switch
            {
                DetailPageHeaderContainer<RouteHeaderViewModel> headerContainer => new RouteHeader(GetElementFor<RouteHeader>(),headerContainer),
                DetailPageButtonsContainer<RouteButtonsViewModel> buttonsContainer => new RouteButtons(GetElementFor<RouteButtons>(),buttonsContainer),
                DetailPageRouteProfileContainer<RouteProfileViewModel> graphContainer => new RouteGraph(GetElementFor<RouteGraph>(),graphContainer),
                DetailPageDataTableContainer<RouteTableViewModel> tableContainer => new RouteTable(GetElementFor<RouteTable>(),tableContainer),
                DetailPageHeaderContainer<WorkoutHeaderViewModel> headerContainer => new WorkoutHeader(GetElementFor<WorkoutHeader>(),headerContainer),
                DetailPageButtonsContainer<WorkoutButtonsViewModel> buttonsContainer => new WorkoutButtons(GetElementFor<WorkoutButtons>(), buttonsContainer),
                DetailPageDataTableContainer<WorkoutTableViewModel> tableContainer => new WorkoutTable(GetElementFor<WorkoutTable>(), tableContainer),
                DetailPageDataGraphContainer<WorkoutChartViewModel> graphContainer => new WorkoutGraph(GetElementFor<WorkoutGraph>(), graphContainer),
                DetailPageHeaderContainer<SlopeControlWorkoutHeaderViewModel> headerContainer => new SlopeControlWorkoutHeader(GetElementFor<SlopeControlWorkoutHeader>(),headerContainer),
                DetailPageButtonsContainer<SlopeControlWorkoutButtonsViewModel> buttonsContainer => new SlopeControlWorkoutButtons(GetElementFor<SlopeControlWorkoutButtons>(),buttonsContainer),
                DetailPageHeaderContainer<PowerControlWorkoutHeaderViewModel> headerContainer => new PowerControlWorkoutHeader(GetElementFor<PowerControlWorkoutHeader>(),headerContainer),
                DetailPageButtonsContainer<PowerControlWorkoutButtonsViewModel> buttonsContainer => new PowerControlWorkoutButtons(GetElementFor<PowerControlWorkoutButtons>(),buttonsContainer),
                DetailPageHeaderContainer<TrainingPlanHeaderViewModel> headerContainer => new TrainingPlanHeader(GetElementFor<TrainingPlanHeader>(),headerContainer),
                DetailPageButtonsContainer<TrainingPlanButtonsViewModel>  buttonsContainer=> new TrainingPlanButtons(GetElementFor<TrainingPlanButtons>(),buttonsContainer),
                DetailPageDataVideoContainer<VideoViewModel> dataContainer => new VideoPreview(GetElementFor<VideoPreview>(), dataContainer),
                DetailPageHeaderContainer<EventHeaderViewModel> headerContainer => new EventHeader(GetElementFor<EventHeader>(),headerContainer),
                DetailPageHeaderContainer<EventInvitationHeaderViewModel> headerContainer => new EventHeader(GetElementFor<EventHeader>(),headerContainer),
                DetailPageButtonsContainer<EventButtonsViewModel>  buttonsContainer=> new EventButtons(GetElementFor<EventButtons>(),buttonsContainer),
                DetailPageButtonsContainer<EventInvitationButtonsViewModel>  buttonsContainer=> new EventButtons(GetElementFor<EventButtons>(),buttonsContainer),
                EventCreateContainer eventContainer => new EventCreate(GetElementFor<EventCreate>(), eventContainer),
                WorkoutUploadContainer workoutContainer => new WorkoutCreate(GetElementFor<WorkoutCreate>(), workoutContainer),
                Backend.ContentProvider.Container.SwimLaneContainer swimLaneContainer => new Swimlane(GetElementFor<Swimlane>(), swimLaneContainer),
                Backend.ContentProvider.Container.GridContainer gridContainer => new TileGrid(GetElementFor<TileGrid>(), gridContainer),
                DetailPageHeaderContainer<ChallengeHeaderViewModel> headerContainer => new ChallengeHeader(GetElementFor<ChallengeHeader>(),headerContainer),
                DetailPageButtonsContainer<ChallengeButtonsViewModel>  buttonsContainer=> new ChallengeButtons(GetElementFor<ChallengeButtons>(),buttonsContainer),
                _ => throw new ArgumentOutOfRangeException(nameof(container), "No detail element accepting " + container.GetType().FullName + " found.")
            };
        }

        /// <summary>
        /// Clones a fresh tree on every call, so each view owns its own elements. When no asset
        /// carries the type's name, it logs an error before throwing, so the failure shows in the
        /// console even if a caller catches the exception.
        /// </summary>
        private VisualElement GetElementFor<T>() {
            VisualTreeAsset asset = containerAssets.FirstOrDefault(a => a.name == typeof(T).Name);
            if (asset == null) {
                Debug.LogError("no asset for " + typeof(T).Name);
                throw new ArgumentOutOfRangeException("No VisualTreeAsset with name " + typeof(T).Name + " found.");
            }

            TemplateContainer container = asset.CloneTree();
            // With flexShrink at 0, the cloned block keeps its content size when the page's flex
            // column runs short of space.
            container.style.flexShrink = 0f;
            // Headers for routes and events sit 48 units above the next block. Every other view,
            // including the other header types, gets 80.
            if (typeof(T) == typeof(RouteHeader) || typeof(T) == typeof(EventHeader))
            {
                container.style.marginBottom = 48f;
            }
            else
            {
                container.style.marginBottom = 80f;
            }
            return container;
        }

        /// <summary>
        /// A second instance throws and leaves the first one registered, so later calls keep using
        /// the original component's assets.
        /// </summary>
        private void Awake() {
            if (instance != null) {
                throw new InvalidOperationException("Creating more than one instance of UitkContainerViews singleton is not allowed.");
            }

            instance = this;
        }
    }
}
