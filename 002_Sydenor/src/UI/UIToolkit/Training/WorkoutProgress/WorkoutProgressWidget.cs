/*
 * Draws the workout's target profile with the rider's recorded power and heart rate as lines over
 * it, plus a marker at the current workout time. The constructor hooks two generateVisualContent
 * callbacks, one for the profile layer and one for the effort layer. Init must run before
 * SetTraining, since SetTraining reads the workout and effort controller that Init stores.
 * SetTraining supplies FTP, weight and the vertical scale, and the profile does not draw until
 * these are set. The profile drawing returns a time-to-position function that the marker relies
 * on, and MockInit fills the widget with generated data for a customization preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Workout.Training;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutProgress
{
    public class WorkoutProgressWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableHeartRate, ICustomizableMock
    {
        private const float UpdateIntervalMs = 250f;
        /// <summary>
        /// Lower bound for the vertical scale, so a workout whose peak target is under 200 W still
        /// maps 200 W to full height.
        /// </summary>
        private const float MinGraphRangeWatt = 200f;
        /// <summary>
        /// Used when the user profile has no maximum heart rate.
        /// </summary>
        private const float DefaultMaxHeartRate = 200f;
        
        private WorkoutDetail workout;
        /// <summary>
        /// Set only by the profile drawing, so the marker does not move until the graph has been
        /// painted once.
        /// </summary>
        private Func<float, Vector2> riderPosFunc;
        
        private List<Vector2> powerEffortValues = new();
        private List<Vector2> heartRateEffortValues = new();
        
        private float originalWorkoutMaxPower;
        private float ftp;
        private float weight;
        
        private readonly VisualElement background;
        private readonly VisualElement graph;
        private readonly VisualElement effort;
        private readonly float maxHeartRate;
        private readonly IRideScreenCustomizationManager customizationManager;
        private readonly VisualElement playerPositionMarker;
        private readonly VisualElement playerPositionTail;

        private WorkoutTraining training;
        private WorkoutEffortController workoutEffortController;
        /// <summary>
        /// Power sample count at the last rebuild; an unchanged count means there is nothing new to
        /// process.
        /// </summary>
        private int lastSampleCount;
        
        /// <summary>
        /// The setting lives in the customization manager and is read on every effort repaint.
        /// </summary>
        bool ICustomizableHeartRate.GetVisibility() =>
            customizationManager.GetWorkoutProgressWidget(RideScreenVariant.Workout).HeartRateVisibility;

        void ICustomizableHeartRate.SetVisibility(bool value)
        {
            customizationManager.SetWorkoutProgressWidget(
                RideScreenVariant.Workout,
                x => x.HeartRateVisibility = value
            );
            // Repaints so the heart-rate line appears or disappears immediately.
            effort.MarkDirtyRepaint();
        }

        public WorkoutProgressWidget(VisualElement root) : base(root)
        {
            background = root.AssertQ("Background");
            graph = background.AssertQ("WorkoutGraph");
            effort = background.AssertQ("Effort");
            playerPositionMarker = background.AssertQ("PlayerPosition");
            playerPositionTail = playerPositionMarker.AssertQ("Tail");
            graph.generateVisualContent += DrawWorkoutProfile;
            effort.generateVisualContent += DrawEffort;
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();

            var userProfileManager = IoC.Get<IUserProfileManager>();
            maxHeartRate = (float?)userProfileManager.GetUser().MaxHeartRate ?? DefaultMaxHeartRate;
        }

        public void Init(WorkoutDetail workoutToSet, WorkoutEffortController effortController, RouteDetail route)
        {
            workoutEffortController = effortController;
            workout = workoutToSet;
            // The adjusted workout is repainted with the vertical scale computed in SetTraining,
            // which is not recalculated here.
            effortController.OnWorkoutModified += adjustedWorkout =>
            {
                workout = adjustedWorkout;
                graph.MarkDirtyRepaint();
            };

            playerPositionMarker.style.left = 0;
            playerPositionMarker.style.top = 0;

            // Registers SparseUpdate to run on the 250 ms interval.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(UpdateIntervalMs));
        }

        public void SetTraining(WorkoutTraining newTraining)
        {
            training = newTraining;
            // A null training stops SparseUpdate, but ftp and weight keep their previous values.
            if (newTraining == null) return;
            ftp = (float)newTraining.MainRider.Ftp;
            weight = (float)newTraining.MainRider.Weight;
            // Example: a peak of 180 W gives a scale of 200 W, and a peak of 320 W gives 320 W;
            // LINQ Max throws if the workout has no intervals.
            originalWorkoutMaxPower = Mathf.Max(
                workout.Intervals.Max(x => x.MaxVisualValueInWatts(ftp, weight)),
                MinGraphRangeWatt
            );
            UpdateEffort(workoutEffortController.EffortData, newTraining.WorkoutTime);
            graph.MarkDirtyRepaint();
        }

        protected void SparseUpdate()
        {
            if (training == null) return;
            UpdateEffort(workoutEffortController.EffortData, training.WorkoutTime);
        }

        private void UpdateEffort(WorkoutRunEffortData effortData, double workoutDuration)
        {
            // The marker moves on every tick; with no samples yet, LastOrDefault yields a zero
            // vector, so y is 0.
            DrawRiderPin(graph.contentRect, (float)workoutDuration, powerEffortValues.LastOrDefault().y);

            // Only new power samples trigger a rebuild; new heart-rate samples alone do not.
            if (lastSampleCount == effortData.PowerSamples.Count)
                return;
            lastSampleCount = effortData.PowerSamples.Count;

            var result = WorkoutGraphPainter.PrepareEffortData(effortData);
            powerEffortValues = result.PowerSamples;
            heartRateEffortValues = result.HeartRateSamples;

            effort.MarkDirtyRepaint();
        }
        
        private void DrawEffort(MeshGenerationContext mgc)
        {
            if (workout == null || !Root.GetDisplay()) return;
            if (powerEffortValues == null || powerEffortValues.Count < 1) return;
            
            var rect = mgc.visualElement.contentRect;
            // Skips zero, NaN, infinite or tiny rectangles, such as before layout.
            if (!float.IsNormal(rect.width) || rect.width < 10 || !float.IsNormal(rect.height) || rect.height < 10) return;
            
            var duration = workout.Duration;
            // The threshold is the workout time covered by 3 pixels, e.g. a 1800 s workout on 600
            // px gives 9.
            var threshold = 3f / rect.width * duration;
        
            var powerData = WorkoutGraphPainter.DownsampleEffortData(powerEffortValues.ToList(), threshold);
            // Time maps to pixels across the width, and NaN values are kept so the line shows a
            // gap.
            powerData = powerData.Select(x => new Vector2(
                x.x / duration * rect.width,
                float.IsNaN(x.y) ? float.NaN : GetVerticalPosition(rect.height, x.y)
            )).ToList();
            DrawGraphLine(mgc, powerData, Color.white);

            if (((ICustomizableHeartRate)this).GetVisibility() && heartRateEffortValues.Count > 0)
            {
                var heartRateData = WorkoutGraphPainter.DownsampleEffortData(heartRateEffortValues.ToList(), threshold);
                heartRateData = heartRateData.Select(x => new Vector2(
                    x.x / duration * rect.width,
                    float.IsNaN(x.y) ? float.NaN : rect.height - rect.height * x.y / maxHeartRate
                )).ToList();
                DrawGraphLine(mgc, heartRateData, new Color32(216, 58, 86, 255));
            }
        }

        private static void DrawGraphLine(MeshGenerationContext mgc, List<Vector2> drawData, Color32 color)
        {
            var painter = mgc.painter2D;
            painter.lineWidth = 3;
            painter.lineJoin = LineJoin.Round;
            painter.strokeColor = color;
            // A NaN y strokes the current path and makes the next point start a new one, so gaps
            // in the data become breaks in the line.
            var isFirstPoint = true;
            for (var i = 0; i < drawData.Count; i++)
            {
                var t = drawData[i];
                if (isFirstPoint)
                {
                    painter.BeginPath();
                    painter.MoveTo(t);
                    isFirstPoint = false;
                }
                else
                {
                    if (float.IsNaN(t.y))
                    {
                        isFirstPoint = true;
                        painter.Stroke();
                        continue;
                    }

                    painter.LineTo(t);
                }
            }

            painter.Stroke();
        }

        private float GetVerticalPosition(float rectHeight, float actualPower)
        {
            var logStrength = 10f;
            var spikeThreshold = 50f;
            // Power up to twice the scale maps linearly and anything higher is log-compressed;
            // e.g. with a scale of 200, 450 W becomes 400 + 10·ln 2 ≈ 406.9 and lands above the
            // top edge.
            var maxBasePower = originalWorkoutMaxPower * 2;
            var boundedValue = actualPower <= maxBasePower
                ? actualPower
                : maxBasePower + logStrength * Mathf.Log(1 + (actualPower - maxBasePower) / spikeThreshold);
            // Example: height 100, power 100 and a scale of 200 give y 50.
            return rectHeight - boundedValue / originalWorkoutMaxPower * rectHeight;
        }

        private void DrawWorkoutProfile(MeshGenerationContext mgc)
        {
            // FTP and weight stay zero until SetTraining or MockInit sets them.
            if (ftp == 0 || weight == 0) return;
            if (workout == null || !Root.GetDisplay()) return;
            if (workout.Intervals == null || workout.Intervals.Count < 1) return;

            var rect = mgc.visualElement.contentRect;
            if (!float.IsNormal(rect.width) || rect.width < 10 || !float.IsNormal(rect.height) || rect.height < 10) return;
            // The painter returns the time-to-position function that DrawRiderPin uses.
            riderPosFunc = WorkoutGraphPainter.DrawWorkoutProfile(mgc, workout, weight, ftp, originalWorkoutMaxPower);
        }
        
        private void DrawRiderPin(Rect rect, float time, float y)
        {
            if (riderPosFunc == null) return;
            var pos = riderPosFunc.Invoke(time);
            // Lifts the pin up to the effort line when the line is higher, since a smaller y means
            // higher.
            if (!float.IsNaN(y))
                pos.y = Mathf.Min(pos.y, GetVerticalPosition(rect.height, y));
            playerPositionMarker.style.left = (int)pos.x;
            playerPositionMarker.style.top = (int)pos.y;
            // The tail runs from the pin down to the bottom of the background.
            playerPositionTail.style.height = background.contentRect.height - pos.y;
        }

        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            workout = CustomizationMockDataStore.Workout;
            ftp = 120;
            weight = 80;
            // The mock scale uses PrimaryValue only and has no 200 W floor.
            originalWorkoutMaxPower = workout.Intervals.Max(x => WorkoutExtensions.ConvertWorkoutUnitsToWatts(x.PrimaryType, x.PrimaryValue, weight, ftp));
            var totalMockDuration = 300;
            var mockPowerSamples = new List<double>();
            var mockCadenceSamples = new List<double>();
            var mockHeartRateSamples = new List<double>();
            double mockTime = 0;
            double mockSampleDurationMs = 5;
            double mockHeartRate = 130;
            for (var i = 0; i < workout.Intervals.Count && mockPowerSamples.Count < totalMockDuration; i++)
            {
                var segment = workout.Intervals[i];
                var value = WorkoutExtensions.ConvertWorkoutUnitsToWatts(segment.PrimaryType, segment.PrimaryValue, weight, ftp);
                mockHeartRate += 10;
                // Adds one sample per duration unit, capped at 300 in total; power noise is ±5% of
                // the target, and heart rate rises by 10 per segment plus the noise.
                for (var j = 0; j < segment.Duration && mockPowerSamples.Count < totalMockDuration; j++)
                {
                    var noise = (UnityEngine.Random.value - 0.5) * 0.1 * value;
                    var power = Mathf.Max(0f, (float)(value + noise));
                    mockHeartRate += noise;
                    mockPowerSamples.Add(power);
                    mockHeartRateSamples.Add(mockHeartRate);
                    mockCadenceSamples.Add(mockTime);
                    mockTime += mockSampleDurationMs;
                }
            }

            var mockData = new WorkoutRunEffortData(mockPowerSamples, mockHeartRateSamples, mockCadenceSamples);
            // The mock workout time equals the sample cap, 300.
            UpdateEffort(mockData, totalMockDuration);
            background.MarkDirtyRepaint();

            // Redraws the pin whenever layout changes, because the profile function depends on the
            // element's size.
            Root.RegisterCallback<GeometryChangedEvent>(_ =>
            {
                WaitAndDrawMock();
            });
            WaitAndDrawMock();

            async void WaitAndDrawMock()
            {
                // Polls every 10 ms until the profile has been drawn or the element leaves its
                // panel.
                while (Root.panel != null && riderPosFunc == null)
                {
                    await System.Threading.Tasks.Task.Delay(10);
                }
                
                if (Root.panel == null)
                    return;
                // A power of 0 maps to the bottom, so the pin keeps the profile's position.
                DrawRiderPin(graph.contentRect, totalMockDuration, 0);
            }
        }
    }
}
