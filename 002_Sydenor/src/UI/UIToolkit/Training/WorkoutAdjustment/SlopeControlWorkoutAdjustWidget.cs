/*
 * Lets the rider view and change the target slope of a slope-control workout. Button taps and
 * CompApp set-target messages write a clamped value into the training's TargetValue, then refresh
 * the labels through UpdateValues. A 100 ms poll picks up changes made elsewhere. Each frame,
 * while the rider is moving, a scroll offset advances and the graph is redrawn as a straight
 * profile line at the shown slope. Increase, Decrease and Change dereference the training, so they
 * rely on SetTraining having supplied one.
 */
using System;
using System.Linq;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjustment.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjustment
{
    public class SlopeControlWorkoutAdjustWidget : UitkTemplateScript,
        ITrainingScreenWidget, ICustomizableEditation, ICustomizableAffected, ICustomizableMock,
        Caliburn.Micro.IHandle<CompAppActionMessage<CompAppSetTargetValueAction>>
    {
        private const double RepeatedActionDelay = 1000; // ms
        private const double RepeatedActionInterval = 200; // ms

        private const float GraphLineThickness = 3.0f;
        private const float GraphIntervalSpacing = 2.0f;
        private const float GraphDurationSec = 3f;

        private readonly Button increaseButton;
        private readonly Button decreaseButton;

        private readonly Label currentValueSign;
        private readonly Label currentValue;

        private readonly Label routeName;

        private readonly VisualElement graph;

        private SlopeControlWorkoutTraining training;

        private double lastSlopeValue;

        /// <summary>
        /// Scroll offset of the profile in graph segments. Update lowers it by elapsed seconds and
        /// wraps it, so it stays between -1 and 0.
        /// </summary>
        private float firstGraphSegment;

        private readonly IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;

        public SlopeControlWorkoutAdjustWidget(VisualElement root) : base(root)
        {
            rideScreenVariant = RideScreenVariant.Workout;
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();

            increaseButton = root.AssertQ<Button>("Increase");
            decreaseButton = root.AssertQ<Button>("Decrease");

            currentValueSign = root.AssertQ("CurrentValue").AssertQ<Label>("Sign");
            currentValue = root.AssertQ("CurrentValue").AssertQ<Label>("Value");

            routeName = root.AssertQ<Label>("RouteName");

            graph = root.AssertQ("Graph");

            // The first callback steps the slope by the default 0.001 (0.1 percentage points). The
            // second callback, given with the 1000 ms delay and 200 ms interval, steps by 0.005.
            increaseButton.Clicked(() => Increase(), () => Increase(0.005f), TimeSpan.FromMilliseconds(RepeatedActionDelay),
                TimeSpan.FromMilliseconds(RepeatedActionInterval));

            decreaseButton.Clicked(() => Decrease(), () => Decrease(0.005f), TimeSpan.FromMilliseconds(RepeatedActionDelay),
                TimeSpan.FromMilliseconds(RepeatedActionInterval));

            currentValueSign.text = string.Empty;
            currentValue.text = "0.0";
            lastSlopeValue = 0.0;

            // training is still null here, so both buttons start soft-disabled until SetTraining
            // provides one.
            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);

            graph.generateVisualContent += DrawProfilePreview;

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
        }

        public void SetTraining(SlopeControlWorkoutTraining trainingToSet)
        {
            training = trainingToSet;
            // A null training hides the widget, empties the route name and shows 0.0.
            SetDisplay(training != null);
            routeName.text = training?.RouteData?.RouteOverview?.Name ?? string.Empty;

            decreaseButton.SetSoftEnabled(training != null);
            increaseButton.SetSoftEnabled(training != null);

            UpdateValues(training?.TargetValue ?? 0);
        }

        private void SparseUpdate()
        {
            if (training == null)
                return;
            
            var slope = training?.TargetValue ?? 0;
            
            // Relabels only when TargetValue has moved since the last shown value, so changes made
            // outside this widget appear within about 100 ms.
            if (Math.Abs(slope - lastSlopeValue) > 0.00001)
                UpdateValues(slope);
        }

        protected override void Update()
        {
            base.Update();

            // Speed is NaN when there is no training or rider; below 1 the graph stops scrolling
            // and keeps its last frame.
            double speed =training?.MainRider?.GetCurrentValue(Sydenor.Backend.SydenorAttribute.Speed) ?? double.NaN;

            if (double.IsNaN(speed) || speed < 1)
                return;

            firstGraphSegment -= UnityEngine.Time.deltaTime;

            // Adding one segment back keeps the offset bounded. The evenly spaced straight line
            // repeats every segment, so the jump is not visible.
            if (firstGraphSegment < -1)
                firstGraphSegment += 1;

            graph.MarkDirtyRepaint();
        }

        private void UpdateValues(double currentSlope)
        {
            lastSlopeValue = currentSlope;
            
            // Values within 0.00001 of zero get no sign, and the number is shown as a percentage
            // with one decimal: 0.035 becomes "+" and "3.5".
            currentValueSign.text = currentSlope < -0.00001 ? "-" : currentSlope > 0.00001 ? "+" : string.Empty;
            currentValue.text = $"{Math.Abs(currentSlope * 100):0.0}";

            // Matches the -0.01 to 0.2 clamp used by Increase, Decrease and Change, so each button
            // greys out at its own end of the range.
            decreaseButton.SetSoftEnabled(currentSlope > -0.01f);
            increaseButton.SetSoftEnabled(currentSlope < 0.2f);
        }

        private void DrawProfilePreview(MeshGenerationContext mgc)
        {
            if (training == null)
                return;

            var rect = mgc.visualElement.contentRect;

            if (float.IsNaN(rect.width) || float.IsNaN(rect.height) || rect.width <= 0 || rect.height <= 0)
                return;

            // Five points one segment apart, shifted by the offset and scaled so GraphDurationSec
            // segments span the width. With width 300 and offset -0.5 they land at -50, 50, 150,
            // 250 and 350.
            var xPoints = new[] { 0.0f, 1.0f, 2.0f, 3.0f, 4.0f }
                .Select(x => x + firstGraphSegment)
                .Select(x => x / GraphDurationSec * rect.width).ToList();

            // Height change per segment: slope times GraphDurationSec, clamped to plus or minus
            // height/width, times height, and negated because UI y grows downward. Slope 0.05 in a
            // 300 by 100 rect gives 0.15 times 100, so -15.
            var perMeterHeightAtStart = -Mathf.Clamp((float)lastSlopeValue * GraphDurationSec, -rect.height/rect.width, rect.height/rect.width) * rect.height;

            var yPoints = new[] { 0.0f, perMeterHeightAtStart, perMeterHeightAtStart*2, perMeterHeightAtStart*3, perMeterHeightAtStart*4 }.ToList();

            // Segment index at the horizontal centre. Its height is subtracted below so the line
            // crosses the centre 10 px from the top. With offset -0.5 and -15 per segment, the
            // index is 2, middleHeight is -30, and the y values become 40, 25, 10, -5 and -20.
            var firstVisibleXPoint = 1.5f - firstGraphSegment;
            
            var middleHeight = firstVisibleXPoint * perMeterHeightAtStart;
            
            var yPointsAdjusted = yPoints.Select(y => y - middleHeight + 10f).ToList();
            
            var renderData = xPoints.Select((x, i) => new RouteGraphPainter.RouteDrawData()
            {
                X = x,
                Y = yPointsAdjusted[i],
                Color = RouteGraphPainter.RouteSlopeColor(lastSlopeValue)
            }).ToList();
            
            RouteGraphPainter.DrawSpacedRouteMesh(mgc, renderData, GraphIntervalSpacing);
            RouteGraphPainter.DrawSpacedRouteLine(mgc, renderData, GraphLineThickness, GraphIntervalSpacing);
        }

        private void Increase(float amount = 0.001f)
        {
            // Assigns the clamped sum to TargetValue and shows it; at 0.2 a further step stays at
            // 0.2.
            UpdateValues(training.TargetValue = Math.Clamp(training.TargetValue + amount, -0.01f, 0.2f));
        }

        private void Decrease(float amount = 0.001f)
        {
            UpdateValues(training.TargetValue = Math.Clamp(training.TargetValue - amount, -0.01f, 0.2f));
        }

        /// <summary>
        /// Sets the target straight from an outside value with the same clamp, so 0.3 becomes 0.2.
        /// </summary>
        private void Change(double value)
        {
            UpdateValues(training.TargetValue = Math.Clamp((float)value, -0.01f, 0.2f));
        }

        void Caliburn.Micro.IHandle<CompAppActionMessage<CompAppSetTargetValueAction>>.Handle(CompAppActionMessage<CompAppSetTargetValueAction> message)
        {
            // Messages without data, or arriving while no training is set, are ignored.
            if (message?.Data == null)
                return;

            if (training == null)
                return;
            
            Change(message.Data.Value);
        }


        public void MockInit(RideScreenVariant variant)
        {
        }

        /// <summary>
        /// Pushes the customization screen for slope-control workouts; the callback given to Init
        /// reruns MockInit for the current variant.
        /// </summary>
        void ICustomizableEditation.OnCustomizeEdit()
        {
            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<WorkoutAdjustmentCustomizationScreen>();
            
            customizationScreen.Init(rideScreenVariant, Sydenor.Backend.Activity.Model.ActivityTrainingType.SlopeControlWorkout, () =>
            {
                MockInit(rideScreenVariant);
            });
            
            Screens.Push(customizationScreen);
        }

        void ICustomizableEditation.OnCustomizeReset()
        {
            customizationManager.SetPauseButtonWidget(rideScreenVariant, _ => PauseButtonWidgetCustomization.CreateDefault(rideScreenVariant));
        }

        public void OnCustomizeUpdate()
        {
            
        }
    }
}
