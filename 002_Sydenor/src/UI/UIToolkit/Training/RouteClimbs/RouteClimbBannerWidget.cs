/*
 * Runs a ride-screen banner for route climbs that moves through approach, start, finish and
 * results panels in response to events from a climbs controller. Init subscribes to the
 * controller. The approaching event fills labels right away, while the start and end events run
 * async sequences that wait fixed delays and stop once a newer event has cancelled their token or
 * the widget has left its panel. SwitchState shows or hides the main part through a "hidden" class
 * and slides a vertical content strip by setting its top offset, so the panel for the new state
 * scrolls into view. Whether the root is displayed depends on three things together: the last
 * requested visibility, the SuppressWidget flag and the customization setting for the ride screen
 * variant.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.RouteClimbs
{
    public class RouteClimbBannerWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableAffected
    {
        /// <summary>
        /// States follow the order of the panels in the sliding strip; None means the banner is
        /// hidden.
        /// </summary>
        private enum State
        {
            None,
            Approach,
            Start,
            Finished,
            Results
        }

        private State currentState = State.None;
        /// <summary>
        /// Shared by the start and finish sequences; reading FreshToken cancels whichever sequence
        /// is running, so only the newest one continues past its next wait.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Keeps the last scheduled show or hide action so the next state switch can pause it
        /// before it fires, for example a hide that is still due 500 ms after a new climb has
        /// appeared.
        /// </summary>
        private IVisualElementScheduledItem scheduledHiding;

        private readonly VisualElement background;
        private readonly VisualElement mainPart;
        private readonly VisualElement mainPartContentSpace;

        private readonly Label approachClimbApproachingIn;
        private readonly Label approachClimbName;
        private readonly VisualElement approachIcon;
        private readonly Label distance;
        private readonly Label elevation;
        private readonly Label grade;

        private readonly VisualElement startIcon;

        private readonly VisualElement finishIcon;

        private readonly Label summaryClimbName;
        private readonly VisualElement summaryIcon;
        private readonly Label summaryTime;
        private readonly Label summaryAvgPower;

        private IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;
        private RouteClimbsController climbsController;
        private bool suppressWidget;
        private bool shouldBeVisible;

        /// <summary>
        /// Each read cancels the previous source and creates a new one, so reading it has a side
        /// effect and should happen once per sequence.
        /// </summary>
        private CancellationToken FreshToken
        {
            get
            {
                cts?.Cancel();
                cts = new CancellationTokenSource();
                return cts.Token;
            }
        }

        /// <summary>
        /// Returns false while no customization manager is set, for example before Init, so the
        /// widget stays undisplayed.
        /// </summary>
        private bool RouteClimbWidgetAllowed => customizationManager?.GetRouteClimbsWidget(rideScreenVariant).RouteClimbsVisibility ?? false;

        /// <summary>
        /// Setting the flag reapplies display without changing the requested visibility, because
        /// the null argument keeps shouldBeVisible as it was.
        /// </summary>
        public bool SuppressWidget
        {
            get => suppressWidget;
            set
            {
                suppressWidget = value;
                UpdateWidgetVisibility(null);
            }
        }

        /// <summary>
        /// Looks up every element by name path with AssertQ, then starts in the hidden layout:
        /// state None, not displayed, strip top at 0 and the main part carrying the "hidden" class.
        /// </summary>
        public RouteClimbBannerWidget(VisualElement root) : base(root)
        {
            background = root.AssertQ("Background");
            mainPart = root.AssertQ("MainPart");
            mainPartContentSpace = mainPart.AssertQ("ContentSpace");

            var approachState = mainPart.AssertQ("ApproachState");
            approachIcon = approachState.AssertQ("CategoryIcon");
            approachClimbApproachingIn = approachState
                .AssertQ("Info")
                .AssertQ<Label>("ApproachingIn");
            approachClimbName = approachState
                .AssertQ("Info")
                .AssertQ<Label>("Name");

            var data = approachState.AssertQ("Data");
            distance = data
                .AssertQ("Distance")
                .AssertQ<Label>("Value");
            elevation = data
                .AssertQ("Elevation")
                .AssertQ<Label>("Value");
            grade = data
                .AssertQ("Grade")
                .AssertQ<Label>("Value");

            var startState = mainPart.AssertQ("StartState");
            startIcon = startState.AssertQ("CategoryIcon");

            var finishState = mainPart.AssertQ("FinishState");
            finishIcon = finishState.AssertQ("CategoryIcon");

            var summaryState = mainPart.AssertQ("SummaryState");
            summaryIcon = summaryState.AssertQ("CategoryIcon");
            summaryClimbName = summaryState.AssertQ("Info").AssertQ<Label>("Name");
            summaryTime = summaryState.AssertQ("Time").AssertQ<Label>("Value");
            summaryAvgPower = summaryState.AssertQ("AvgPower").AssertQ<Label>("Value");

            // currentState is already None, so this call returns at once and the lines below set
            // the hidden layout directly.
            SwitchState(State.None);
            UpdateWidgetVisibility(false);
            mainPartContentSpace.style.top = 0;
            mainPart.AddToClassList("hidden");
        }

        /// <summary>
        /// With a null controller the widget is only kept hidden and nothing is subscribed. The
        /// start and end handlers each read FreshToken when they fire, so every new start or end
        /// event cancels the sequence already running.
        /// </summary>
        public void Init(RouteClimbsController routeClimbsController, IRideScreenCustomizationManager manager, RideScreenVariant variant)
        {
            if (routeClimbsController == null)
            {
                UpdateWidgetVisibility(false);
                return;
            }
            rideScreenVariant = variant;
            customizationManager = manager;
            climbsController = routeClimbsController;
            climbsController.OnClimbApproaching += SetApproaching;
            climbsController.OnClimbStarted += (climb, data) => SetStart(climb, data, FreshToken).AsyncCall();
            climbsController.OnClimbEnded += (completed, time, avgPower) => SetFinished(completed, time, avgPower, FreshToken).AsyncCall();
            SwitchState(State.None);
        }

        /// <summary>
        /// Registers on the panel's visual tree root rather than on this widget, so compact mode
        /// follows the width of the whole screen.
        /// </summary>
        protected override void OnAttach(AttachToPanelEvent evt)
        {
            base.OnAttach(evt);
            Root.panel?.visualTree?.RegisterCallback<GeometryChangedEvent>(RootGeometryChanged);
        }

        /// <summary>
        /// Cancels any running start or finish sequence without creating a new token, so that
        /// sequence's next Wait reports cancellation and it stops.
        /// </summary>
        private void SetApproaching(RouteClimb climb, float eta)
        {
            cts?.Cancel();

            SetClimbType(climb.ClimbCategory);
            SwitchState(State.Approach);
            UpdateApproachingIn(eta);
            approachClimbName.text = climb.Name;
            distance.text = Units.FormatDistance(climb.DistanceMeters, UnitSystem);
            elevation.text = Units.FormatClimb(climb.ElevationMeters, UnitSystem);
            grade.text = Units.FormatSlope(climb.AverageGrade);
        }

        /// <summary>
        /// 125 s shows the minutes text with 2, and 45.7 s shows the seconds text with 45. NaN,
        /// negative values and an hour or more show the plain approaching text.
        /// </summary>
        private void UpdateApproachingIn(float time)
        {
            if (float.IsNaN(time) || time < 0 || time >= 3600)
            {
                approachClimbApproachingIn.text = I18n.Get("RouteSegmentApproaching").ToUpper();
                return;
            }

            if (time >= 60f)
            {
                approachClimbApproachingIn.text = I18n.Get("RouteSegmentApproachingInMin", Mathf.FloorToInt(time / 60f)).ToUpper();
                return;
            }

            approachClimbApproachingIn.text = I18n.Get("RouteSegmentApproachingInSec", Mathf.FloorToInt(time)).ToUpper();
        }

        /// <summary>
        /// Sets the icon and the summary name first so the results panel later shows this climb.
        /// When more than 2 of distance is already done, it returns and leaves the current state as
        /// it is. Otherwise it shows the start panel for 3 s and then hides the banner, unless it
        /// was cancelled.
        /// </summary>
        private async Task SetStart(RouteClimb climb, RouteClimbsController.ClimbRemainingData data, CancellationToken ct)
        {
            SetClimbType(climb.ClimbCategory);
            summaryClimbName.text = climb.Name;

            if (data.DistanceDone > 2f)
            {
                // Show start screen only if we meet climb start at apprearance
                return;
            }

            SwitchState(State.Start);
            if (await Wait(3000, ct))
            {
                return;
            }

            SwitchState(State.None);
        }

        /// <summary>
        /// An uncompleted climb hides the banner at once. A completed climb shows the finished
        /// panel for 3 s, then the results for 9 s, then hides. Each wait ends the sequence early
        /// if a newer event cancelled the token or the root has left its panel.
        /// </summary>
        private async Task SetFinished(bool climbCompleted, float totalTime, float avgWeightedPower, CancellationToken ct)
        {
            if (!climbCompleted)
            {
                SwitchState(State.None);
                // Do not show summary screen
                return;
            }

            SwitchState(State.Finished);
            if (await Wait(3000, ct))
            {
                return;
            }

            // The results labels are filled only after the finished wait, so a cancelled sequence
            // leaves the earlier values in place.
            summaryTime.text = TimeFormatter.Format(totalTime, TimeFormat.Style3);
            summaryAvgPower.text = Units.FormatWkg(avgWeightedPower).ToUpper();

            SwitchState(State.Results);
            if (await Wait(9000, ct))
            {
                return;
            }

            SwitchState(State.None);
        }

        /// <summary>
        /// Sets the same category icon on all four panels so whichever panel is showing matches the
        /// climb.
        /// </summary>
        private void SetClimbType(RouteClimb.ClimbType category)
        {
            Texture2D icon = RouteClimbsResources.GetIcon(category);

            approachIcon.style.backgroundImage = new StyleBackground(icon);
            startIcon.style.backgroundImage = new StyleBackground(icon);
            finishIcon.style.backgroundImage = new StyleBackground(icon);
            summaryIcon.style.backgroundImage = new StyleBackground(icon);
        }

        /// <summary>
        /// Switching to the current state does nothing, not even an offset update. Moving to None
        /// adds the "hidden" class and takes the root off display 500 ms later. Moving out of None
        /// first sets the strip position without a transition, displays the root, and then removes
        /// "hidden" 1 ms later. In every case the animated offset is applied after 50 ms.
        /// </summary>
        private void SwitchState(State state)
        {
            if (state == currentState)
            {
                return;
            }

            State prevState = currentState;
            currentState = state;
            // Pausing keeps a pending hide from taking the banner off display after it has been
            // shown again, and keeps a pending reveal from firing after a hide.
            scheduledHiding?.Pause();

            if (state == State.None)
            {
                // Hiding
                mainPart.AddToClassList("hidden");
                scheduledHiding = Root.schedule.Execute(() => UpdateWidgetVisibility(false));
                scheduledHiding.ExecuteLater(500);
            }
            else if (prevState == State.None)
            {
                // Showing
                UpdatePreOffset(state);
                UpdateWidgetVisibility(true);
                scheduledHiding = Root.schedule.Execute(() => mainPart.RemoveFromClassList("hidden"));
                scheduledHiding.ExecuteLater(1);
            }

            // The lambda captures this switch's state and prevState, so the delayed update uses
            // them even if another switch happens within the 50 ms.
            mainPartContentSpace.schedule.Execute(() => UpdateOffset(state, prevState)).ExecuteLater(50);
        }

        /// <summary>
        /// With transitions off, places the strip 96 short of the target panel so that UpdateOffset
        /// then animates the last stretch. For example, Finished sets top to -288, and UpdateOffset
        /// then moves it to -384; Approach sets top to 96, then moves to 0.
        /// </summary>
        private void UpdatePreOffset(State state)
        {
            int offset = state switch
            {
                State.None => -96,
                State.Approach => -96,
                State.Start => 96,
                State.Finished => 288,
                State.Results => 480,
                _ => -96
            };
            mainPartContentSpace.AddToClassList("no-transition");
            mainPartContentSpace.schedule.Execute(() => mainPartContentSpace.style.top = -offset)
                .ExecuteLater(1);
        }

        /// <summary>
        /// Panels sit 192 apart: Approach 0, Start 192, Finished 384, Results 576. On hiding, the
        /// strip keeps moving past the panel it left, from Start 192 to 288 and from Results 576 to
        /// 668; every other previous state goes to -96. Removing "no-transition" makes the change
        /// animate.
        /// </summary>
        private void UpdateOffset(State state, State prevState)
        {
            int offset = state switch
            {
                State.None => prevState == State.Start
                    ? 288
                    : prevState == State.Results
                        ? 668
                        : -96,
                State.Approach => 0,
                State.Start => 192,
                State.Finished => 384,
                State.Results => 576,
                _ => -96
            };
            mainPartContentSpace.RemoveFromClassList("no-transition");
            mainPartContentSpace.schedule.Execute(() => mainPartContentSpace.style.top = -offset)
                .ExecuteLater(2);
        }

        /// <summary>
        /// The delay does not observe the token, so it always runs its full length. The method
        /// returns true when the caller should stop: the token was cancelled or the root is no
        /// longer attached to a panel.
        /// </summary>
        private async Task<bool> Wait(int ms, CancellationToken ct)
        {
            await Task.Delay(ms);
            return ct.IsCancellationRequested || Root?.panel == null;
        }

        /// <summary>
        /// Ignores NaN widths and widths under 10 px. Otherwise a width under 1600 adds the compact
        /// class; for example, 1280 is compact and 1920 is not.
        /// </summary>
        private void RootGeometryChanged(GeometryChangedEvent evt)
        {
            float width = (evt.target as VisualElement)?.contentRect.width ?? 0;
            if (float.IsNaN(width) || width < 10f)
            {
                return;
            }

            bool compact = width < 1600f;
            background.EnableInClassList("compact", compact);
        }
        
        /// <summary>
        /// A null argument keeps the last requested visibility. The widget is displayed only when
        /// it was requested, is not suppressed and is allowed by the customization setting.
        /// </summary>
        private void UpdateWidgetVisibility(bool? setVisible = null)
        {
            if (setVisible != null)
            {
                shouldBeVisible = setVisible.Value;
            }
            
            SetDisplay(shouldBeVisible && !suppressWidget && RouteClimbWidgetAllowed);
        }

        /// <summary>
        /// Re-checks display after a customization change without changing the requested
        /// visibility.
        /// </summary>
        void ICustomizableAffected.OnCustomizeUpdate()
        {
            UpdateWidgetVisibility();
        }
    }
}
