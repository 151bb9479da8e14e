/*
 * Drives a target-power widget that replaces the zone line while a non-FTP-test training runs in
 * sim mode. SetTraining caches rider FTP, weight and cumulative interval start times. SparseUpdate
 * then locates the current interval, derives its watt target and passes it to UpdateValues.
 * SparseUpdate is registered with a 250 ms span and also runs directly after setup, workout edits
 * and customization changes. UpdateValues formats the target in the chosen indicator unit, tints
 * it by zone and places a pointer showing the rider's power within a ±35 W band around the target.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Training;
using UnityEngine;
using UnityEngine.UIElements;
using PeldaRia.Maths;
using Consts = Sydenor.UI.Common.Consts;
using static Sydenor.Backend.Training.Customization.TrainingStatsMainIndicatorTypeExtensions;


namespace Sydenor.UI.UIToolkit.Training.Main
{
    public class MainWidgetTargetPowerLine : UitkTemplateScript
    {
        private readonly IRideScreenCustomizationManager customizationManager;
        /// <summary>
        /// External zone-line element, always displayed in the opposite state to Root by
        /// SparseUpdate.
        /// </summary>
        private readonly VisualElement zones;
        private readonly VisualElement leftHighlight;
        private readonly VisualElement rightHighlight;
        private readonly VisualElement valueBox;
        private readonly Label value;
        private readonly VisualElement targetLine;
        private readonly VisualElement currentPowerPointer;
        
        private WorkoutTraining training;
        private WorkoutDetail workout;
        private TrainingStatsMainIndicatorType mainIndicatorType;
        /// <summary>
        /// Start time of each interval, indexed like the workout's intervals and built once in
        /// SetTraining from training.Workout.
        /// </summary>
        private float[] intervalStartTimes;
        private float ftp;
        private float weight;

        public bool IsReady => training != null;
        public bool IsSimMode => training.ClassicWorkoutControlMode == ResistanceControlMode.SimMode;
        /// <summary>
        /// The &amp;&amp; short-circuits, so IsSimMode, which dereferences training, is only read
        /// once a training is set.
        /// </summary>
        public bool ShouldShow => IsReady && IsSimMode;

        public MainWidgetTargetPowerLine(VisualElement root, VisualElement zoneLine) : base(root)
        {
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
            
            zones = zoneLine;
            leftHighlight = root.AssertQ("LeftHighlight");
            rightHighlight = root.AssertQ("RightHighlight");
            valueBox = root.AssertQ("Value");
            value = valueBox.AssertQ<Label>();
            targetLine = root.AssertQ("TargetLine");
            currentPowerPointer = root.AssertQ("CurrentPowerPointer");
            
            // SparseUpdate is registered with the base class together with a 250 ms span.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(250));
            
            targetLine.visible = false;
            currentPowerPointer.SetDisplay(false);
            leftHighlight.AddToClassList("hidden");
            rightHighlight.AddToClassList("hidden");
            
            // Root stays hidden until SparseUpdate sees a training that passes ShouldShow.
            Root.SetDisplay(false);
        }
        
        public void Init(WorkoutEffortController workoutEffortController)
        {
            // With a null controller no subscription is made, so workout keeps the value set in
            // SetTraining.
            if (workoutEffortController != null)
            {
                workoutEffortController.OnWorkoutModified += WorkoutModified;
            }
        }

        public void SetTraining(WorkoutTraining newTraining, RideScreenVariant variant)
        {
            // Clearing training makes ShouldShow false; this path does not call SparseUpdate, so
            // the widget is hidden and the zone line shown on the next SparseUpdate.
            if (newTraining == null || newTraining.MainRider.Workout.IsFtpTest)
            {
                training = null;
                return;
            }
            mainIndicatorType = customizationManager.GetMainWidget(variant).MainIndicatorType;
            training = newTraining;

            workout = training.Workout;
            
            ftp = (float)training.MainRider.Ftp;
            weight = (float)training.MainRider.Weight;
            intervalStartTimes = new float[training.Workout.Intervals.Count];
            // Index 0 is written unconditionally, so the workout needs at least one interval.
            intervalStartTimes[0] = 0;
            // Each start is the previous start plus the previous duration, e.g. durations 60, 120,
            // 90 give starts 0, 60, 180.
            for (var i = 1; i < training.Workout.Intervals.Count; i++)
            {
                intervalStartTimes[i] = intervalStartTimes[i - 1] + training.Workout.Intervals[i - 1].Duration;
            }

            // Resets pointer and highlights so nothing drawn for a previous training remains until
            // UpdateValues repaints them.
            targetLine.visible = false;
            currentPowerPointer.SetDisplay(false);
            leftHighlight.AddToClassList("hidden");
            rightHighlight.AddToClassList("hidden");

            SparseUpdate();
        }

        public void WorkoutModified(WorkoutDetail modifiedWorkout)
        {
            if (training == null)
            {
                return;
            }
            
            // Only the segment list is replaced; ftp, weight and intervalStartTimes keep the
            // values computed in SetTraining.
            workout = modifiedWorkout;
            SparseUpdate();
        }

        public void CustomizationChanged(RideScreenVariant variant)
        {
            // No training check is needed here because SparseUpdate hides the widget when
            // ShouldShow is false.
            mainIndicatorType = customizationManager.GetMainWidget(variant).MainIndicatorType;
            SparseUpdate();
        }
        
        private void SparseUpdate()
        {
            if (!ShouldShow)
            {
                zones.SetDisplay(true);
                Root.SetDisplay(false);
                return;
            }
            
            zones.SetDisplay(false);
            Root.SetDisplay(true);
            
            // A zero width means layout has not resolved yet; positioning the pointer needs real
            // widths, so drawing waits for a later call.
            if(Root.contentRect.width <= 0)
                return;
            
            var interval = workout.Intervals[training.CurrentIntervalIndex];

            // Free ride has no target, so only the label is shown, with a clear tint and no
            // pointer or highlights.
            if (interval.IntervalType == IntervalType.FreeRide)
            {
                value.text = I18n.Get("FreeRideSegmentLabel").ToUpper();
                valueBox.style.unityBackgroundImageTintColor = Consts.Colors.Clear;
                targetLine.visible = false;
                currentPowerPointer.SetDisplay(false);
                leftHighlight.AddToClassList("hidden");
                rightHighlight.AddToClassList("hidden");
                return;
            }
            
            // Interval types other than FreeRide, Ramp and Constant leave the widget as last
            // drawn.
            if (interval.IntervalType == IntervalType.Ramp)
            {
                // Fraction of the ramp elapsed, e.g. start 60 s, duration 120 s, workout time 90 s
                // gives 0.25, and Mathf.Lerp from 100 to 200 then yields 125 in workout units.
                var ratio = (float)((training.WorkoutTime - intervalStartTimes[training.CurrentIntervalIndex]) / interval.Duration);
                var instantTarget = Mathf.Lerp(interval.PrimaryStartValue, interval.PrimaryEndValue, ratio);
                // Converts the interpolated value to watts according to the interval's unit type,
                // using the cached weight and FTP.
                var currentPowerTarget = WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, instantTarget, weight, ftp);
                UpdateValues(interval, currentPowerTarget);
            }
            else if (interval.IntervalType == IntervalType.Constant)
            {
                var currentPowerTarget = WorkoutExtensions.ConvertWorkoutUnitsToWatts(interval.PrimaryType, interval.PrimaryValue, weight, ftp);
                UpdateValues(interval, currentPowerTarget);
            }
        }
        
        private void UpdateValues(WorkoutSegment interval, float currentPowerTarget)
        {
            // The target is shown in the same unit as the main indicator, e.g. 250 W with FTP 200
            // reads as 125 %, and the 3-second variants format the target identically.
            value.text = mainIndicatorType switch
            {
                TrainingStatsMainIndicatorType.Power => Units.FormatPower(currentPowerTarget, global::PeldaRia.Utils.Formatters.UnitFormat.Style1),
                TrainingStatsMainIndicatorType.Power3SecAvg => Units.FormatPower(currentPowerTarget, global::PeldaRia.Utils.Formatters.UnitFormat.Style1),
                TrainingStatsMainIndicatorType.PowerPerWeight => Units.FormatWkg(currentPowerTarget / weight),
                TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg => Units.FormatWkg(currentPowerTarget / weight),
                TrainingStatsMainIndicatorType.Ftp => Units.FormatFtpValue(currentPowerTarget / ftp * 100) + " %",
                TrainingStatsMainIndicatorType.Ftp3SecAvg => Units.FormatFtpValue(currentPowerTarget / ftp * 100) + " %",
                _ => Units.FormatPower(currentPowerTarget, global::PeldaRia.Utils.Formatters.UnitFormat.Style1)
            };
            
            // The zone colour comes from the interval's PrimaryValue, not the instantaneous ramp
            // target.
            var zone = FtpZoneInfo.GetSegmentZone(interval.PrimaryValue, ftp, weight, interval.PrimaryType);
            
            valueBox.style.unityBackgroundImageTintColor = zone.Color;
            targetLine.visible = true;
            targetLine.style.backgroundColor = zone.Color;

            // The pointer uses the same averaging as the main indicator: a 3-second moving average
            // for the 3SecAvg variants, otherwise the instantaneous power.
            double currentPower = mainIndicatorType.Is3SecAvg()
                ? training.MainRider.PowerBuffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds)
                : training.MainRider.GetCurrentValue(SydenorAttribute.Power);
            
            // Without a valid positive reading, the pointer and both highlights are hidden.
            if (double.IsNaN(currentPower) || currentPower <= 0)
            {
                currentPowerPointer.SetDisplay(false);
                leftHighlight.AddToClassList("hidden");
                rightHighlight.AddToClassList("hidden");
            }
            else
            {
                // The left highlight appears only below target minus 35 W and the right only above
                // target plus 35 W, e.g. target 200 and power 150 shows the left one.
                leftHighlight.EnableInClassList("hidden", currentPower >= currentPowerTarget - 35);
                rightHighlight.EnableInClassList("hidden", currentPower <= currentPowerTarget + 35);
                currentPowerPointer.SetDisplay(true);
                // Maps the ±35 W band to 0..1, e.g. target 200 and power 182.5 give 0.25.
                var relativePosition = VTMath.InverseLerp(currentPowerTarget - 35, currentPowerTarget + 35, (float)currentPower);
                SetPowerPointerPosition(relativePosition);
            }
        }
        
        /// <param name="relativePosition">
        /// left: 0; left zone line: 0.25; target: 0.50; right zone line: 0.75; Right: 1.00
        /// </param>
        private void SetPowerPointerPosition(float relativePosition)
        {
            // Same layout guard as SparseUpdate, since the widths below would be zero.
            if(Root.contentRect.width <= 0)
                return;
            
            var targetLineWidth = targetLine.contentRect.width;
            var pointerWidth = currentPowerPointer.contentRect.width;
            
            // Offset from the centre scales with the target line width, e.g. 0.25 on a 200 px line
            // gives -50 px.
            var relative = (relativePosition - 0.5f) * targetLineWidth;
            
            // Clamping keeps the pointer inside Root, e.g. Root 400 and pointer 20 restrict x to
            // 10..390, so the -50 px offset gives 150.
            var x = Mathf.Clamp(
                Root.contentRect.width / 2 + relative,
                pointerWidth / 2, 
                Root.contentRect.width - pointerWidth / 2);
            
            currentPowerPointer.style.translate = new StyleTranslate(new Translate(x, 0f));
        }
    }
}
