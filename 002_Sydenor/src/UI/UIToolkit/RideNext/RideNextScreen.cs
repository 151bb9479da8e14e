/*
 * Shows the post-ride overlay, which offers to ride the finished route again, to pick a
 * recommended route or workout, or to end the session. Init publishes the dialog to the SignalR
 * app state and builds the header progress bar. It then adds the completed-route tile and, either
 * at once or after its done-tag animation, appends the recommended tiles through ShowChoices. The
 * shared tiles list drives tile expansion, the up/down navigation loop through the end button, and
 * the index lookup for companion-app selections. Tile and end-button clicks send an analytics
 * event tagged with the stored mode before raising the matching On* callback, and Close removes
 * the dialog from app state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.Analytics;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

using static Sydenor.UI.UIToolkit.Common.Elements.Utils.VisualElementExtensions;
using static PeldaRia.Utils.EnumerableExtension;
using static Sydenor.UI.UIToolkit.Common.UitkNavigationExtensions;

namespace Sydenor.UI.UIToolkit.RideNext
{
    public class RideNextScreen : UitkScreen, IScaling<DashboardScaling>, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        public override string AnalyticName => "ride-next";

        public Action OnEnd { get; set; }
        public Action OnRideAgain { get; set; }
        public Action<int> OnRideRoute { get; set; }
        public Action<int, int> OnRideWorkout { get; set; }
        
        private ISignalRAppStateProvider signalRAppStateProvider;
        
        private VisualElement background;
        private VisualTreeAsset routeAsset;
        private VisualTreeAsset workoutAsset;
        private VisualElement contentList;
        
        private Button endRideButton;
        
        private RemoteImage titleIcon;
        private Label title;
        
        private VisualElement progress;
        private VisualElement progressList;
        private Label progressText;

        /// <summary>
        /// Tiles in display order: index 0 is the completed-route tile, and recommended items
        /// follow. Companion-app selections index straight into this list.
        /// </summary>
        private readonly List<RideNextTile> tiles = new();
        /// <summary>
        /// Stays false until ShowChoices has added the recommendations. Until then ExpandTile
        /// ignores requests, so focus changes during the done-tag animation cannot collapse the
        /// completed tile.
        /// </summary>
        private bool allowInteraction;
        /// <summary>
        /// Copied from the view model in Init and attached to every analytics event.
        /// </summary>
        private RideNextMode rideNextMode;

        protected override void Awake()
        {
            base.Awake();
            IsOverlayScreen = true;
            signalRAppStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            
            endRideButton = root.AssertQ<Button>("EndButton");

            contentList = root.AssertQ<ScrollView>().AssertQ("ContentList");

            var header = root.AssertQ("Header");
            titleIcon = header.AssertQ("Titles").AssertQ<RemoteImage>("Icon");
            title = header.AssertQ("Titles").AssertQ<Label>("Title");
            progress = header.AssertQ("Progress");
            progressList = progress.AssertQ("ProgressElements");
            progressText = progress.AssertQ<Label>("Text");

            // Tile layouts are read from template elements in the screen, and each new tile clones
            // one of them.
            routeAsset = root.AssertQ("RouteRideNextTile").GetTemplate();
            workoutAsset = root.AssertQ("WorkoutRideNextTile").GetTemplate();
            
            // Init appends one element per progress step, so the list must start empty.
            progressList.Clear();
            
            endRideButton.clicked += EndRide;
            // Focusing the end button calls ExpandTile with null, which collapses every tile once
            // interaction is allowed.
            endRideButton.RegisterCallback<FocusEvent>(_ => ExpandTile());
            
            // ToList copies the children first, so removing the non-header entries does not change
            // the collection while it is being enumerated.
            contentList.Children().ToList().Where(x => !x.ClassListContains("header")).ForEach(x => x.RemoveFromHierarchy());

            background = root.AssertQ<VisualElement>("ScreenBackground");
        }

        public void Init(RideNextRecommendationViewModel data, bool showOpaqueBackground = false)
        {
            // Mirrors the dialog into the app state so the companion app can act on it. Close
            // clears it again.
            signalRAppStateProvider?.SetTrainingSessionDialog(
                AppTrainingSessionDialogType.RideNextDialog,
                DialogDataFactory.CreateRideNextDialogData(data));

            title.text = data.Title.ToUpperInvariant();
            titleIcon.Url = data.IconUrl;
            rideNextMode = data.RideNextMode;

            // The bar is shown only for a target of at least 1. For example, Target 3 and current
            // 2 give three elements, the first two marked "filled", and the text "2/3" with the
            // "/3" part coloured.
            if (data.ProgressContract != null && data.ProgressContract.Target >= 1)
            {
                // A modified ride counts progress with the separate CurrentOnModifiedRide value.
                var current = data.WasTrainingModified
                    ? data.ProgressContract.CurrentOnModifiedRide
                    : data.ProgressContract.Current;

                progress.SetDisplay(true);
                for (var i = 0; i < data.ProgressContract.Target; i++)
                {
                    var progressElement = new VisualElement { name = $"ProgressElement{i + 1}" };
                    progressElement.AddToClassList("progress-element");
                    progressElement.EnableInClassList("filled", i < current);
                    progressList.Add(progressElement);
                }

                progressText.text = $"{current}<color=#B1AFC2>/{data.ProgressContract.Target}</color>";
            }
            else
            {
                progress.SetDisplay(false);
            }

            // Only switches to the opaque image class. When false, the background keeps its layout
            // classes.
            if (showOpaqueBackground)
            {
                background.ClearClassList();
                background.AddToClassList("background-image");
            }

            var routeTileData = new RouteTileViewModel(data.CurrentRoute);
            // The completed tile gets the Again button, so clicking it calls RideAgain instead of
            // riding a new route.
            var completedTile = AddRouteTile(routeTileData, data.IconUrl, RideNextButtonType.Again);
            completedTile.Expanded = true;
            completedTile.ExtraMargin = true;
            completedTile.HideTags();

            // For a modified challenge ride on a route not completed before, the choices appear at
            // once. In every other case the done-tag animation plays first and its callback shows
            // them.
            if (data.RideNextMode == RideNextMode.Challenge
                && data.WasTrainingModified
                && !data.CurrentRouteCompletedBefore)
            {
                ShowChoices(data);
            }
            else
            {
                completedTile.AnimateDoneTag(() => ShowChoices(data));
            }

            ReScan();
        }

        private void ShowChoices(RideNextRecommendationViewModel data)
        {
            // Items of any other type are logged and skipped, so a tile's index can differ from
            // its item's position in RecommendedItems.
            foreach (var item in data.RecommendedItems)
            {
                // Only the first recommended item gets the Recommended button; the comparison is by
                // reference equality unless the view models override Equals.
                var buttonType = data.RecommendedItems.First() == item
                    ? RideNextButtonType.Recommended
                    : RideNextButtonType.Normal;

                if (item is RouteTileViewModel routeModel)
                    AddRouteTile(routeModel, data.IconUrl, buttonType);
                else if (item is WorkoutTileViewModel workoutModel)
                    AddWorkoutTile(workoutModel, data.IconUrl, buttonType);
                else
                    Log.Error("RideNextRecommendationViewModel item is of unsupported type {type}", item.GetType().Name);
            }

            // With no recommended tiles, the completed tile stays expanded and focus is left
            // alone.
            if (tiles.Count == 1)
            {
                tiles[0].ExtraMargin = false;
                allowInteraction = true;
                return;
            }
            
            // When recommendations exist, the completed tile collapses and the first
            // recommendation, at index 1, becomes the expanded one.
            tiles[0].ExtraMargin = false;
            tiles[0].Expanded = false;

            tiles[1].Expanded = true;
            
            allowInteraction = true;
            
            ReScan();

            // This is needed, otherwise UI toolkit thinks tile[0] is the focused item, and does not expand tile[1]
            Focus(tiles[1].Button);
        }

        private RouteRideNextTile AddRouteTile(RouteTileViewModel data, string challengeBadgeUrl,
            RideNextButtonType buttonType)
        {
            var tile = new RouteRideNextTile(routeAsset.CloneTree(), data, challengeBadgeUrl, buttonType);
            // Again tiles ignore the analytics action the tile passes in. Other tiles forward it,
            // together with the route id, to RideNextRoute.
            if (buttonType == RideNextButtonType.Again)
                tile.Clicked += _ => RideAgain();
            else
                tile.Clicked += t => RideNextRoute(t, data.RouteId);
            tiles.Add(tile);
            contentList.Add(tile.Root);
            // A tile asking to expand collapses all the others through ExpandTile.
            tile.ExpandRequested += () => ExpandTile(tile);
            return tile;
        }

        private WorkoutRideNextTile AddWorkoutTile(WorkoutTileViewModel data, string challengeBadgeUrl,
            RideNextButtonType buttonType)
        {
            var tile = new WorkoutRideNextTile(workoutAsset.CloneTree(), data, challengeBadgeUrl, buttonType);
            if (buttonType == RideNextButtonType.Again)
                tile.Clicked += _ => RideAgain();
            else
                tile.Clicked += t => RideNextWorkout(t, data.Id, data.RouteId);
            tiles.Add(tile);
            contentList.Add(tile.Root);
            tile.ExpandRequested += () => ExpandTile(tile);
            
            return tile;
        }

        private void ExpandTile(RideNextTile tile = null)
        {
            if(!allowInteraction)
            {
                return;
            }
                
            // Only the given tile stays expanded. A null argument matches no tile, so every tile
            // collapses.
            tiles.ForEach(t => t.Expanded = tile == t);
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // Up from the end button goes to the last tile and down goes to the first. The tiles
            // chain in order and both ends lead back to the end button, which closes the vertical
            // loop.
            navigation.Default = endRideButton;
            endRideButton.Navigation(navigation)
                .Up(tiles.LastOrDefault()?.Button)
                .Down(tiles.FirstOrDefault()?.Button)
                .Left()
                .Right();

            for (var i = 0; i < tiles.Count; i++)
            {
                tiles[i].Button.Navigation(navigation)
                    .Up(i == 0 ? endRideButton : tiles[i - 1].Button)
                    .Down(i < tiles.Count - 1 ? tiles[i + 1].Button : endRideButton)
                    .Left()
                    .Right();
            }
        }

        /// <summary>
        /// Escape moves focus to the end button instead of closing the screen.
        /// </summary>
        public override void OnEscape()
        {
            Focus(endRideButton);
        }
        
        public override void Close()
        {
            // The dialog is removed from app state before the base close runs, so the companion
            // app stops showing it.
            signalRAppStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.RideNextDialog);
            base.Close();
        }

        private void RideAgain()
        {
            SendAnalytics(RideNextAnalyticsActionType.AcceptRideAgain);
            OnRideAgain?.Invoke();
        }

        private void RideNextRoute(RideNextAnalyticsActionType actionType, int routeId)
        {
            SendAnalytics(actionType, routeId: routeId);
            OnRideRoute?.Invoke(routeId);
        }

        private void RideNextWorkout(RideNextAnalyticsActionType actionType, int workoutId, int routeId)
        {
            SendAnalytics(actionType, workoutId: workoutId);
            OnRideWorkout?.Invoke(workoutId, routeId);
        }

        private void EndRide()
        {
            // Tapping the end button is recorded as a decline before OnEnd runs.
            SendAnalytics(RideNextAnalyticsActionType.DeclineViaClick);
            OnEnd?.Invoke();
        }
        
        private void SendAnalytics(
            RideNextAnalyticsActionType actionType,
            int? routeId = null,
            int? workoutId = null)
        {
            // Every event carries the action, the mode and a confirmed flag.
            var builder = analyticEventManager.CreateEventDataCollector<RideNextAnalyticsEventDataCollector>()
                .WithAction(actionType)
                .WithMode(rideNextMode)
                .WithConfirmed(true);

            // A route id takes precedence and marks the event as a Route type. RideNextWorkout
            // passes only a workout id, so its events get the Workout type. RideAgain and EndRide
            // pass neither id, so no type is set.
            if (routeId != null)
            {
                builder = builder
                    .WithRouteId(routeId.Value)
                    .WithType(RideNextType.Route);
            }
            else if (workoutId != null)
            {
                builder = builder
                    .WithWorkoutId(workoutId.Value)
                    .WithType(RideNextType.Workout);
            }
            
            // The send is started without waiting for it, so the click handler returns at once.
            builder.SendAsync().AsyncCall();
        }

        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            // Ignores null messages and messages about other dialog types.
            if(message?.Data is not { Type: AppTrainingSessionDialogType.RideNextDialog })
            {
                return;
            }

            switch (message.Data.Action)
            {
                // An End from the companion app invokes OnEnd directly, without the analytics
                // event that EndRide sends.
                case CompAppDialogActionType.End:
                    OnEnd?.Invoke();
                    break;
                
                // The selected index counts from the completed tile. Index 0 therefore triggers
                // RideAgain, and 1 selects the first recommendation.
                case CompAppDialogActionType.Next when message.Data.Data is RideNextDialogActionData dialogData:
                    var dialog = tiles[dialogData.SelectedItemIndex];
                    if (dialog == null)
                    {
                        return;
                    }
                    
                    // Runs the same handlers as a tap, with the action type recording that the
                    // choice came from the companion app.
                    dialog.Clicked(RideNextAnalyticsActionType.AcceptViaCompApp);

                    break;
            }
        }
    }
}
