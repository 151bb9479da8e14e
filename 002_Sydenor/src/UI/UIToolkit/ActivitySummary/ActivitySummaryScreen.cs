/*
 * Builds the activity summary screen and fills it from one summary view model, with the subtype
 * deciding which route, workout or event sections appear. LoadViews wraps each UXML section in a
 * widget object and hides the optional ones. Set then fills the widgets, and the controller
 * created in CreateController handles the portal, upload and friend-request actions.
 * SetUpNavigation links the widgets for directional focus, and Update tracks how far the page has
 * been scrolled. LoadViews must run before Set, because Set writes into the widgets LoadViews
 * creates, and Close persists the snapshot and FTP choices before the screen goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.ActivitySummary.EventLeaderboard;
using Sydenor.UI.UIToolkit.ActivitySummary.Laps;
using Sydenor.UI.UIToolkit.ActivitySummary.Rating;
using Sydenor.UI.UIToolkit.ActivitySummary.RouteSegments;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.PersonalRecords;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class ActivitySummaryScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Passed to the two ZonesOverview instances so the power and heart-rate zone blocks share
        /// one template but show different icons.
        /// </summary>
        private const string PowerIconPath = "Images/Design3/ActivitySummary/icon-power";
        private const string HeartRateIconPath = "Images/Design3/ActivitySummary/icon-heart-rate";

        /// <summary>
        /// Inspector-assigned templates, handed to the zone, rider, lap and leaderboard widgets for
        /// their repeated rows or columns.
        /// </summary>
        [SerializeField] private VisualTreeAsset zoneColumnTemplate;
        [SerializeField] private VisualTreeAsset riderItemTemplate;
        [SerializeField] private VisualTreeAsset lapRowTemplate;
        [SerializeField] private VisualTreeAsset leaderboardEntryTemplate;

        private ActivitySummaryViewModel viewModel;
        private ScrollView scrollView;
        private VisualElement continueStrip;
        private VisualElement hintBox;
        private VisualElement hintIcon;
        private Button continueButton;
        private Button finishAnalysisButton;
        private Label title;
        private Label activityTypeTag;
        private Label startTime;

        private UploadInfo uploadInfo;
        private EventRoutePreview eventRoutePreview;
        private MainValues mainValues;
        private WorkoutGraph workoutGraph;
        private ZonesOverview powerZones;
        private ZonesOverview heartRateZones;
        private SecondaryValues secondaryValues;
        private InsightsWidget insightsWidget;
        private SnapshotPreviewBox snapshotPreviewBox;
        private FlybyRidersTable flybyRidersTable;

        private RouteSegmentsSummary routeSegmentsSummary;

        private Leaderboard eventLeaderboard;
        private LapsTable lapsTable;

        /// <summary>
        /// Assigned by CreateController and used by LoadViews for widget callbacks, so it must
        /// exist before views load.
        /// </summary>
        private ActivitySummaryScreenController controller;

        private PersonalRecordsScreen personalRecordsScreen;

        /// <summary>
        /// Highest fraction of the scrollable page reached so far. Update only ever raises it, Set
        /// resets it to 0, and both the close analytics and the 0.1 scroll-hint threshold read it.
        /// </summary>
        private float percentOfPageScrolled;

        public override string AnalyticName => "activity-summary";

        /// <summary>
        /// On tvOS the continue strip is replaced by the finish-analysis button and a buttons
        /// overlay, and the scroll hint is skipped.
        /// </summary>
        private bool TVControl => Platform.IsTvOs;
        protected override bool ApplySafeLeftOffset => true;
        protected override bool ApplySafeRightOffset => true;

        public ActivitySummaryScreenController Controller => controller;

        /// <summary>
        /// The assignment inside the expression also stores the component in the field that the
        /// rest of the screen uses.
        /// </summary>
        protected override UitkScreenController CreateController() =>
            controller = gameObject.AddComponent<ActivitySummaryScreenController>();

        public override void Close()
        {
            // The snapshot save is started without being awaited. The cast gives null for route
            // and event summaries.
            controller.PersistSelectedSnapshots(viewModel, snapshotPreviewBox.SelectedSnapshots, snapshotPreviewBox.UserChangedSelection)
                .AsyncCall();
            controller.SaveFtpOnFtpTest(viewModel as WorkoutActivitySummaryViewModel, workoutGraph.SaveFtpToggleValue);

            // Reports scroll depth as a whole percentage, so a stored 0.456 is sent as 46.
            AnalyticsExtensions.Fire(AnalyticName + "/close", $"page-explored/percent/{Mathf.RoundToInt(percentOfPageScrolled * 100)}");

            // Closes the tvOS buttons overlay if one is on the stack, so it does not stay open
            // after the summary closes.
            var overlay = Screens.GetScreen<ActivitySummaryTvOverlayScreen>();
            if(overlay != null)
                overlay.Close();

            base.Close();

            controller.EndCompAppTrainingSession();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            scrollView = root.AssertQ<ScrollView>("ScrollView");

            continueStrip = root.Q("ContinueStrip");
            continueButton = continueStrip.Q<Button>("ContinueButton");
            // Continue simply closes the screen, which runs the persistence and analytics steps
            // above.
            continueButton.clicked += Close;
            hintBox = continueStrip.AssertQ("HintBox");
            hintIcon = hintBox.AssertQ("HintIcon");
            // Exactly one of the two exit controls is displayed: the continue strip off tvOS, the
            // finish-analysis button on tvOS.
            continueStrip.SetDisplay(!TVControl);

            finishAnalysisButton = root.Q<Button>("FinishAnalysisButton");
            finishAnalysisButton.Clicked(() => ShowButtonsOverlay());
            finishAnalysisButton.SetDisplay(TVControl);

            title = root.AssertQ<Label>("ActivityTitle");
            activityTypeTag = root.AssertQ<Label>("TrainingTypeTag");
            startTime = root.AssertQ<Label>("StartTime");

            uploadInfo = new UploadInfo(root.AssertQ("UploadInfo"));
            mainValues = new MainValues(root.Q("MainValues"));
            eventRoutePreview = new EventRoutePreview(root.AssertQ("EventRoutePreview"));
            // Optional sections start hidden, and Set shows only those that fit the view model
            // subtype.
            eventRoutePreview.SetDisplay(false);
            workoutGraph = new WorkoutGraph(root.Q("WorkoutGraph"), controller.OnToggleFtp);
            workoutGraph.SetDisplay(false);

            powerZones = new ZonesOverview(root.Q("PowerZones"), zoneColumnTemplate, PowerIconPath);
            heartRateZones = new ZonesOverview(root.Q("HeartRateZones"), zoneColumnTemplate, HeartRateIconPath);
            secondaryValues = new SecondaryValues(root.Q("SecondaryValues"));
            insightsWidget = new InsightsWidget(root.Q("InsightsWidget"));

            snapshotPreviewBox = new SnapshotPreviewBox(root.Q("SnapshotPreviewBox"), controller.OnSelectSnapshots);

            flybyRidersTable = new FlybyRidersTable(root.Q("FlybyRidersTable"), riderItemTemplate);
            flybyRidersTable.SetDisplay(false);

            lapsTable = new LapsTable(root.Q("LapsTable"), lapRowTemplate);

            routeSegmentsSummary = new RouteSegmentsSummary(root.AssertQ("RouteSegmentsSummary"));
            routeSegmentsSummary.SetDisplay(false);

            eventLeaderboard = new Leaderboard(root.Q("EventLeaderboard"), leaderboardEntryTemplate);
            eventLeaderboard.SetDisplay(false);

            // The scroll hint starts hidden, and only ShowScrollHint reveals it.
            hintBox.AddToClassList("hidden");

            // Keeps the current horizontal margin and sets the vertical autoscroll margin to 170
            // on non-tvOS platforms.
            if (!TVControl)
                navigation.VerticalAutoscrollMargins = new Vector2(navigation.VerticalAutoscrollMargins.x, 170);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = TVControl ? finishAnalysisButton : continueButton;

            // Lists the sections in top-to-bottom order. ItemsAbove and ItemsBelow derive every up
            // and down link from this order, so reordering it changes focus movement.
            var navigableItems = new UitkNavigation.NavTarget[]
            {
                finishAnalysisButton,
                uploadInfo,
                mainValues,
                workoutGraph,
                powerZones,
                heartRateZones,
                secondaryValues,
                insightsWidget,
                snapshotPreviewBox,
                routeSegmentsSummary,
                flybyRidersTable,
                eventLeaderboard,
                lapsTable
            };

            // From the continue button, Up is given the whole list as candidates.
            continueButton.Navigation(navigationToSet)
                .Up(navigableItems);

            finishAnalysisButton.Navigation(navigationToSet)
                .Left(mainValues)
                .Down(uploadInfo, mainValues);

            // Upload info moves down only to the main values and sideways to the finish-analysis
            // button, matching the finish button's own Down link.
            uploadInfo.AutoNestedNavigation(navigationToSet,
                ItemsAbove(uploadInfo), new UitkNavigation.NavInstruction(mainValues),
                default, new UitkNavigation.NavInstruction(finishAnalysisButton)
            );

            mainValues.AutoNestedNavigation(navigationToSet,
                ItemsAbove(mainValues), ItemsBelow(mainValues),
                default, default
            );

            workoutGraph.AutoNestedNavigation(navigationToSet,
                ItemsAbove(workoutGraph), ItemsBelow(workoutGraph),
                default, default
            );

            // Power and heart-rate zones sit side by side, so each names the other in the opposite
            // sideways slot. Secondary values and insights are paired the same way.
            powerZones.AutoNestedNavigation(navigationToSet,
                ItemsAbove(powerZones), ItemsBelow(powerZones),
                default, new UitkNavigation.NavInstruction(heartRateZones));
            
            heartRateZones.AutoNestedNavigation(navigationToSet,
                ItemsAbove(heartRateZones), ItemsBelow(heartRateZones),
                new UitkNavigation.NavInstruction(powerZones), default);

            secondaryValues.AutoNestedNavigation(navigationToSet,
                ItemsAbove(secondaryValues), ItemsBelow(secondaryValues),
                default, new UitkNavigation.NavInstruction(insightsWidget));

            insightsWidget.AutoNestedNavigation(navigationToSet,
                ItemsAbove(insightsWidget), ItemsBelow(insightsWidget),
                new UitkNavigation.NavInstruction(secondaryValues), default);

            // The snapshot box exposes several inner targets, and each gets the same up and down
            // links instead of nested navigation.
            snapshotPreviewBox.NavigationTarget.Targets.ForEach(x =>
                x.Navigation(navigationToSet)
                    .Up(ItemsAbove(snapshotPreviewBox))
                    .Down(ItemsBelow(snapshotPreviewBox))
            );

            routeSegmentsSummary.AutoNestedNavigation(navigationToSet,
                ItemsAbove(routeSegmentsSummary), ItemsBelow(routeSegmentsSummary),
                default, default);

            flybyRidersTable.NestedNavigation(navigationToSet,
                ItemsAbove(flybyRidersTable), ItemsBelow(flybyRidersTable),
                default, default);

            eventLeaderboard.NestedNavigation(navigationToSet,
                ItemsAbove(eventLeaderboard), ItemsBelow(eventLeaderboard),
                default, default);

            lapsTable.AutoNestedNavigation(navigationToSet,
                ItemsAbove(lapsTable), ItemsBelow(lapsTable),
                default, default
            );

            // Matches on the underlying Target reference. If nothing matches, FirstOrDefault
            // returns the default tuple with index 0.
            int IndexOf(UitkNavigation.NavTarget from) =>
                navigableItems.Select((item, i) => (item, i))
                    .FirstOrDefault(x => ReferenceEquals(x.item.Target, from.Target)).i;

            // Reversed so the nearest section comes first. For mainValues (index 2) this gives
            // uploadInfo, then finishAnalysisButton.
            UitkNavigation.NavInstruction ItemsAbove(UitkNavigation.NavTarget from) =>
                new UitkNavigation.NavInstruction(navigableItems.Take(IndexOf(from)).Reverse().ToArray());

            // Always ends with the continue button. For insightsWidget (index 7) this gives
            // snapshotPreviewBox through lapsTable, then continueButton.
            UitkNavigation.NavInstruction ItemsBelow(UitkNavigation.NavTarget from) =>
                new UitkNavigation.NavInstruction(navigableItems.Skip(IndexOf(from) + 1)
                    .Append<UitkNavigation.NavTarget>(continueButton).ToArray());
        }

        protected override void Update()
        {
            // Skips work until a summary is set and the viewport has real height, which excludes
            // layouts not yet computed.
            if (viewModel == null || scrollView.contentRect.height <= 10)
                return;

            // Example: content 3000 tall, viewport 1000, offset 500. Then scrollableLength is
            // 2000, nonScrolled is 1500, and the fraction is 1 - 0.75 = 0.25. A page that cannot
            // scroll counts as fully seen (1).
            var scrollableLength = scrollView.contentContainer.layout.height - scrollView.contentRect.height;
            var nonScrolled = scrollableLength - scrollView.scrollOffset.y;
            var percentNonScrolled = scrollableLength > 0 ? 1f - (nonScrolled / scrollableLength) : 1f;

            // Fades the continue strip once the view is within 30 units of the bottom.
            var paddingAreaScrolled = nonScrolled < 30;
            continueStrip.EnableInClassList("fade", paddingAreaScrolled);

            if (percentNonScrolled > percentOfPageScrolled)
                percentOfPageScrolled = percentNonScrolled;

            // Once past 10 percent the hint is hidden, which also ends the ShowScrollHint loop.
            if (percentOfPageScrolled > 0.1f)
                hintBox.AddToClassList("hidden");
        }

        /// <summary>
        /// On tvOS escape returns to the top and refocuses the finish button. Elsewhere it does
        /// nothing.
        /// </summary>
        public override void OnEscape()
        {
            if (TVControl)
            {
                scrollView.scrollOffset = Vector2.zero;
                Focus(finishAnalysisButton);
            }
        }

        public void Set(ActivitySummaryViewModel newViewModel, bool focusModeActive = false)
        {
            viewModel = newViewModel;
            // The controller is initialised first because the section setters below pass
            // controller methods as callbacks.
            controller.Init(viewModel.ActivityLocalId, viewModel.TrainingSessionId);

            // Picks the subtype-specific sections. An unknown subtype throws before any common
            // field is filled.
            switch (viewModel)
            {
                case RouteActivitySummaryViewModel routeSummary:
                    // The table fills asynchronously and rescans navigation itself when done.
                    SetFlyByRidersTable(routeSummary.FlyByRiders).AsyncCall();
                    SetRouteSegments(routeSummary.RouteSegments);
                    break;
                case WorkoutActivitySummaryViewModel workoutSummary:
                    SetWorkoutGraph(workoutSummary.Workout, workoutSummary.WorkoutEffort, workoutSummary.FtpTestResult,
                        (float)workoutSummary.UserSnapshot.WeightInKg, (float)workoutSummary.UserSnapshot.Ftp);
                    break;
                case EventActivitySummaryViewModel eventSummary:
                    // The event id is handed to the controller before the leaderboard is set up,
                    // since the leaderboard's actions go through the controller.
                    controller.SetEventId(eventSummary.Event.EventSessionGuid);

                    if (eventSummary.HasLeaderboard)
                        SetEventLeaderboard(eventSummary.Leaderboard).AsyncCall();

                    if (eventSummary.HasFlyByRiders)
                        SetFlyByRidersTable(eventSummary.FlyByRiders).AsyncCall();

                    SetRouteSegments(eventSummary.RouteSegments);
                    SetEventRoutePreview(eventSummary.Route.RouteOverview);
                    break;

                default:
                    throw new ArgumentException("Unknown activity type");
            }

            title.text = viewModel.Title.ToUpper();
            activityTypeTag.text = viewModel.TrainingTypeTag.ToUpper();
            // Day and month without leading zeros, then 24-hour time.
            startTime.text = viewModel.StartTime.ToString("d.M.yyyy – HH:mm");

            uploadInfo.Set(() => controller.ShowActivityOnRidersPortal().AsyncCall(), RetryFailedUpload);
            mainValues.Set(viewModel.EarnedExperience, viewModel.EarnedCoins, viewModel.Stats);
            powerZones.Set(viewModel.PowerZones);
            heartRateZones.Set(viewModel.HeartRateZones);
            secondaryValues.Set(viewModel.Stats);
            insightsWidget.Set(viewModel.Insights, () => controller.ShowActivityOnRidersPortal().AsyncCall());
            lapsTable.Set(viewModel.Laps, () => controller.ShowActivityOnRidersPortal().AsyncCall());

            SetSnapshots(focusModeActive);

            // Rescans only after every section's visibility is settled, so navigation sees the
            // sections now shown.
            ReScan();

            // Runs without being awaited. The scroll fraction is reset after it starts, so the
            // hint waits on fresh scrolling.
            ShowOverlays();
            percentOfPageScrolled = 0;
        }

        protected override VisualElement GetTooltipContent(string key, VisualElement target)
        {
            // Tries power zones before heart-rate zones, returns the first non-null content, and
            // otherwise falls back to the base tooltip.
            var visualElements = new[] { powerZones, heartRateZones };
            foreach (var zonesOverview in visualElements)
            {
                var tooltipContent = zonesOverview.GetTooltipContent(key, target, GetTooltipAsset);
                if (tooltipContent != null)
                    return tooltipContent;
            }

            return base.GetTooltipContent(key, target);
        }

        public void UpdateUploadInfo(ActivityUploadState newState) => uploadInfo.Update(newState);

        /// <summary>
        /// In focus mode the snapshot box is hidden and no snapshot loading is started.
        /// </summary>
        public void SetSnapshots(bool focusModeActive = false)
        {
            snapshotPreviewBox.SetDisplay(!focusModeActive);
            if (!focusModeActive)
            {
                // Passes the method itself, leaving the box to decide when to fetch.
                snapshotPreviewBox.Set(controller.GetUploadedSnapshots);
            }
        }

        public void ToggleFtp()
        {
            workoutGraph.ToggleFtp();
        }

        public void SelectSnapshots(IEnumerable<string> snapshots)
        {
            snapshotPreviewBox.UpdateSelectedImages(snapshots);
        }

        private void RetryFailedUpload()
        {
            controller.ReUploadAction().AsyncCall();
            // After starting the re-upload, focus moves to the first value item of the main
            // values.
            Focus(mainValues.Root.Q(classes: "value-item"));
        }

        private async Task SetFlyByRidersTable(ActivitySummaryFlyByRidersViewModel riders)
        {
            flybyRidersTable.SetDisplay(true);
            await flybyRidersTable.Set(riders, controller.IdentifyFriendsInFlyByRiders, controller.SendFriendRequest);

            // A detached root means the screen left its panel during the await, so the rescan is
            // skipped.
            if (root.panel == null)
                return;

            ReScan();
        }

        private async Task SetEventLeaderboard(ActivitySummaryEventLeaderboardViewModel leaderboard)
        {
            eventLeaderboard.SetDisplay(true);
            await eventLeaderboard.Set(leaderboard,
                controller.IdentifyFriendsInEventLeaderboard,
                showFullLeaderboardAction: () => controller.ShowLeaderboardOnRidersPortal().AsyncCall(),
                controller.SendFriendRequest);

            if (root.panel == null)
                return;

            ReScan();
        }

        /// <summary>
        /// A failure while filling segments is logged and the section hidden, so Set still
        /// completes for the rest of the page.
        /// </summary>
        private void SetRouteSegments(ActivitySummaryRouteSegmentsViewModel routeSegments)
        {
            routeSegmentsSummary.SetDisplay(true);
            try
            {
                routeSegmentsSummary.Set(routeSegments,
                    s => Controller.ShowSegmentLeaderboardOnRidersPortal(viewModel.Route.Id, s).AsyncCall());
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Route segments summary failed to display: {ex.Message}");
                routeSegmentsSummary.SetDisplay(false);
            }
        }

        private void SetWorkoutGraph(WorkoutDetail workout, WorkoutRunEffortData workoutEffort, ActivitySummaryFtpTestViewModel ftpTestResult, float weight, float ftp)
        {
            workoutGraph.SetDisplay(true);
            workoutGraph.Set(workout, workoutEffort, ftpTestResult, weight, ftp);
        }

        private void SetEventRoutePreview(RouteOverview routeOverview)
        {
            eventRoutePreview.SetDisplay(true);
            eventRoutePreview.Set(routeOverview);
        }

        private async void ShowOverlays()
        {
            // Waits until the screen is on the stack. If it is still not on top, it only logs and
            // carries on.
            await controller.ScreenPushedToStackTask;
            if (root.panel == null || !IsOnTop)
                Log.Error("For some reason the screen is not on top");

            // All three are evaluated, so several screens may be pushed in this order. The scroll
            // hint runs only when none was pushed.
            var buttonsOverlayShown = ShowButtonsOverlay();
            var ratingShown = ShowRating();
            var recordsShown = ShowRecordsOverlay();

            if (!buttonsOverlayShown && !ratingShown && !recordsShown)
                ShowScrollHint().AsyncCall();
        }

        private bool ShowRecordsOverlay()
        {
            if (viewModel.AchievedRecords == null || viewModel.AchievedRecords.Count == 0)
                return false;

            // Events get no route overview; workouts use their recommended route.
            var routeOverview = viewModel switch
            {
                RouteActivitySummaryViewModel rs => rs.Route.RouteOverview,
                WorkoutActivitySummaryViewModel ws => ws.Workout.RecommendedRouteDetail.RouteOverview,
                _ => null
            };

            controller.TryTriggerPersonalRecordsSnapshot(viewModel.AchievedRecords, routeOverview).AsyncCall();

            personalRecordsScreen = UitkScreensManager.Instance.InstantiateScreen<PersonalRecordsScreen>();
            personalRecordsScreen.SetData(viewModel.AchievedRecords);
            Screens.Push(personalRecordsScreen);
            return true;
        }

        private bool ShowButtonsOverlay()
        {
            if (!TVControl)
                return false;

            var overlay = UitkScreensManager.Instance.InstantiateScreen<ActivitySummaryTvOverlayScreen>();
            // The overlay can close the whole summary, and its analyze action brings back the
            // finish button hidden below.
            overlay.CloseSummaryAction = Close;
            overlay.AnalyzeSummaryAction += () => finishAnalysisButton.visible = true;
            Screens.Push(overlay);

            finishAnalysisButton.visible = false;

            return true;
        }

        private bool ShowRating()
        {
            // Only video routes are rated. Workouts never produce a rating screen, and routes or
            // events only when the user has not rated them yet.
            if (!viewModel.Route.IsVideoRoute)
                return false;
            
            RatingScreen ratingScreen = null;
            switch (viewModel)
            {
                case RouteActivitySummaryViewModel:
                case EventActivitySummaryViewModel:
                    if (viewModel.Route?.WasAlreadyRatedByCurrentUser == false)
                    {
                        ratingScreen = UitkScreensManager.Instance.InstantiateScreen<RatingScreen>();
                        ratingScreen.Set(viewModel.Route);
                    }
                    break;

                case WorkoutActivitySummaryViewModel:
                    break;

                default:
                    Log.Error("Unknown activity type {view-model-type}", viewModel?.GetType()?.Name);
                    break;
            }

            if (ratingScreen == null)
                return false;

            Screens.Push(ratingScreen);
            return true;
        }

        /// <summary>
        /// On non-tvOS platforms, waits two seconds and shows the hint only if the screen is still
        /// on top and under 10 percent has been scrolled. It then animates the icon each second
        /// until that no longer holds.
        /// </summary>
        public async Task ShowScrollHint()
        {
            if (TVControl)
                return;

            await Task.Delay(2000);

            if (root.panel == null || !IsOnTop || percentOfPageScrolled >= 0.1f)
                return;

            hintBox.RemoveFromClassList("hidden");
            while (root.panel != null && IsOnTop && percentOfPageScrolled < 0.1f)
            {
                await Task.Delay(1000);

                // Rechecked after each delay because the user may scroll or leave while waiting.
                if (root.panel == null || !IsOnTop || percentOfPageScrolled >= 0.1f)
                    return;

                await AnimateIcon(hintIcon);
            }
        }

        /// <summary>
        /// Runs one animation cycle by advancing phase classes on each finished transition of top:
        /// phase1 to phase2 to phase3, then none.
        /// </summary>
        private async Task AnimateIcon(VisualElement icon)
        {
            var tsc = new TaskCompletionSource<bool>();
            void Callback(TransitionEndEvent e)
            {
                // Transitions of other properties do not advance the phase.
                if (!e.stylePropertyNames.Contains(new StylePropertyName("top")))
                    return;

                if (icon.ClassListContains("phase1"))
                {
                    icon.AddToClassList("phase2");
                    icon.RemoveFromClassList("phase1");
                }
                else if (icon.ClassListContains("phase2"))
                {
                    icon.AddToClassList("phase3");
                    icon.RemoveFromClassList("phase2");
                }
                else if (icon.ClassListContains("phase3"))
                {
                    icon.RemoveFromClassList("phase3");
                    // The last phase unregisters the handler and completes the task, ending one
                    // cycle.
                    icon.UnregisterCallback<TransitionEndEvent>(Callback);

                    tsc?.SetResult(true);
                }
            }

            icon.RegisterCallback<TransitionEndEvent>(Callback);

            icon.AddToClassList("phase1");
            // The 10-second timeout stops the hint loop from hanging if the final transition never
            // arrives.
            await Task.WhenAny(tsc.Task, Task.Delay(10000));
        }
    }
}
