/*
 * Draws one workout segment as a compact card. The card has a slider that fills as the segment
 * elapses, the target value with an optional secondary value after a divider, and a countdown to
 * the segment's end. Initialize builds the child elements once. PrepareSegment must then bind a
 * segment, color the slider and set the end time before UpdateValueChange, PrepareTimer or
 * UpdateData run, since those read the stored segment. UpdateData is driven by the workout clock
 * and hides the card once that clock passes the segment end.
 */
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WorkoutSegment = Sydenor.Backend.Workout.Model.WorkoutSegment;
using WorkoutType = Sydenor.Backend.Workout.WorkoutType;
using SegmentType = Sydenor.Backend.Workout.Model.SegmentType;
using Consts = Sydenor.UI.Common.Consts;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutSegmentProgressBarView : UIRect
    {
        /// <summary>
        /// Width and height of the whole card, which the animator uses to place cards side by side.
        /// It reads FixedWidth before that constant is declared, which works because constants are
        /// fixed at compile time.
        /// </summary>
        public static readonly Vector2 DefaultSize = new Vector2(FixedWidth, 88.0f);
        /// <summary>
        /// The fill bar is 2 units taller than the background strip it sits in.
        /// </summary>
        private static readonly Vector2 SliderSize = new Vector2(FixedWidth, 8.0f);
        private static readonly Vector2 SliderSizeBackground = new Vector2(FixedWidth, 6.0f);
        private const float FixedWidth = 420.0f;

        public UnitFormatter WorkoutTargetFormatter;
        private UnitSystem unitSystem;

        private const float BackgroundDarken = 0.76f;
        /// <summary>
        /// Shared by every instance and created by the first Initialize that runs, so all fills use
        /// one material with a 40% white tint.
        /// </summary>
        private static Material linearGradientMaterial;
        private WorkoutSegment segment;
        /// <summary>
        /// Decides in SetTimerText whether the countdown is shown as a time or as a distance.
        /// </summary>
        private DurationContractType durationType;
        /// <summary>
        /// Workout clock value at which this segment ends, stored as start plus segment duration.
        /// </summary>
        private double segmentEndDuration;
        private UIImage sliderFill;
        private UIImage background;

        private UILabel targetValue;
        private UILabel cadenceValue;
        private UILabel remainingDuration;
        private UILabel powerLabel;
        private UILabel cadenceLabel;
        private UILabel endsInLabel;

        private Outline sliderBackgroundOutline;
        private WorkoutType workoutType;
        private UIView delimiterView;



        protected override void Initialize()
        {
            base.Initialize();

            if (linearGradientMaterial == null)
            {
                linearGradientMaterial = new Material(Resources.Load<Shader>("Shaders/UISpecial/LinearGradientGUI"));
                linearGradientMaterial.color = new Color(1f, 1f, 1f, 0.4f);
            }

            Size = DefaultSize;

            background = Create<UIImage>(transform, "Slider Background");
            background.Size = SliderSizeBackground;

            sliderFill = Create<UIImage>(background.transform, "Slider Fill");
            sliderFill.Size = SliderSize;
            sliderFill.ImageComponent.material = linearGradientMaterial;
            // The fill gets a 2-unit outline and the background a 1-unit one, whose color
            // PrepareSegment replaces per segment.
            CreateOutline(sliderFill.gameObject, 2);

            sliderBackgroundOutline = CreateOutline(background.gameObject, 1);

            targetValue = CreateValueLabel("targetValue");
            cadenceValue = CreateValueLabel("cadenceValue");

            delimiterView = Create<UIView>(transform, nameof(delimiterView));
            delimiterView.BackgroundColor = Consts.Colors.Workouts.White80;
            delimiterView.Width = 2;

            remainingDuration = LabelFactory.Create(transform, 28, Consts.Fonts.Workouts.FiraSansCondensed700);
            remainingDuration.FontStyle = FontStyles.Bold;
            remainingDuration.Color = Consts.Colors.Workouts.White;
            remainingDuration.Alignment = TextAnchor.MiddleRight;
            remainingDuration.name = nameof(remainingDuration);
            remainingDuration.Size = new Vector2(140, 34);

            powerLabel = CreateTitle(I18n.Workout.Get("power", true), nameof(powerLabel));
            cadenceLabel = CreateTitle(I18n.Workout.Get("CadenceLabel", true), nameof(cadenceLabel));
            endsInLabel = CreateTitle(I18n.Workout.Get("intervalEndTime", true), nameof(endsInLabel));
            // Falls back to the enum default when no profile manager or user is available.
            unitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? default(UnitSystem);
        }

        /// <summary>
        /// Adds an Outline offset down and left by the given thickness, starting out white.
        /// </summary>
        private Outline CreateOutline(GameObject go, int thickness)
        {
            Outline outline = go.AddComponent<Outline>();
            outline.effectColor = Consts.Colors.Workouts.White;
            outline.effectDistance = new Vector2(-thickness, -thickness);

            return outline;
        }

        /// <summary>
        /// Binds a segment and resets the bar. startTime is the clock value where this segment
        /// begins, so a start of 100 and a duration of 60 store an end of 160.
        /// </summary>
        public void PrepareSegment(WorkoutSegment interval, WorkoutDetail workout, float currentModificatorValue, double startTime, double weight, double ftp)
        {
            segment = interval;
            workoutType = workout.WorkoutType;
            durationType = workout.DurationType;

            Color color = interval.GetColor(ftp, weight);
            sliderFill.Color = color;

            // A color built from RGB alone has alpha 1, so the multiply darkens each channel to
            // 76% and also sets alpha to 0.76.
            background.Color = new Color(color.r, color.g, color.b) * BackgroundDarken;
            // The outline is a blend of 44% segment color and 56% white.
            sliderBackgroundOutline.effectColor = color * 0.44f + Consts.Colors.Workouts.White * 0.56f;

            segmentEndDuration = startTime + interval.Duration;
            // The fill starts empty, and UpdateData widens it as time passes.
            sliderFill.Size = new Vector2(0, SliderSize.y);

            UpdateValueChange(currentModificatorValue);
        }


        /// <summary>
        /// The shown target is the primary value times the current multiplier, for example 200 ×
        /// 1.05 = 210. The secondary value is then laid out when the segment has one.
        /// </summary>
        public void UpdateValueChange(float currentModificatorValue)
        {
            float targetValueToPrint = segment.PrimaryValue * currentModificatorValue;
            var secondaryValueToPrint = segment.GetSecondaryValue();
            // For a ramp-test segment, a multiplier that moves the target by more than 0.01 is
            // ignored. The test target then always shows its base value.
            if (workoutType == WorkoutType.RampTest && segment.IsTestSegment && Math.Abs(targetValueToPrint - segment.PrimaryValue) > 0.01f)
            {
                targetValueToPrint = segment.PrimaryValue;
            }

            targetValue.Text = segment.PrimaryType.GetUnitFormatter().Format(targetValueToPrint);
            targetValue.TrimSize();

            // The divider, secondary value and its title show only when the segment has a
            // secondary type. Without one, the method returns before positioning them.
            delimiterView.Active = cadenceValue.Active = cadenceLabel.Active = segment.SecondaryType != SegmentType.None;
            if (segment.SecondaryType == SegmentType.None)
                return;

            cadenceValue.Text = segment.SecondaryType.GetUnitFormatter().Format(secondaryValueToPrint).ToUpper();
            cadenceValue.TrimSize();

            // The target text width changes with its value, so the divider and the secondary value
            // are moved each time to keep 16-unit gaps.
            delimiterView.Left = targetValue.Right + 16;
            cadenceValue.Left = delimiterView.Right + 16;

            cadenceLabel.Left = cadenceValue.Left;
        }

        /// <summary>
        /// Shows the full segment duration, as used for the preview card before its segment starts.
        /// </summary>
        public void PrepareTimer()
        {
            SetTimerText((float)segment.Duration);
        }

        public void UpdateData(double workoutDuration)
        {
            // The ratio is the share of the segment still left, (end − now) / duration. With an
            // end of 160, a duration of 60 and a clock of 130, it is 0.5, so the fill is 420 × 0.5
            // = 210 wide and the timer reads 30. Past the end the ratio is negative and the card
            // hides itself.
            var spentDurationPercent = (segmentEndDuration - workoutDuration) / segment.Duration;

            if (spentDurationPercent < 0)
            {
                Hidden = true;
                return;
            }

            sliderFill.Size = new Vector2((float)(SliderSize.x * (1 - spentDurationPercent)), SliderSize.y);
            // The cast drops the fraction, so 30.7 remaining shows as 30.
            SetTimerText((int)(segmentEndDuration - workoutDuration));
        }

        /// <summary>
        /// Formats the remaining amount as a time for time-based workouts and as a distance in the
        /// user's unit system for distance-based ones. Any other duration type throws.
        /// </summary>
        private void SetTimerText(float durationLeft)
        {
            remainingDuration.Text = durationType switch
            {
                DurationContractType.TIME => TimeFormatter.Format(durationLeft, TimeFormat.Style15),
                DurationContractType.DISTANCE => Units.FormatDistance(durationLeft, unitSystem),
                _ => throw new ArgumentException(string.Format("Workout duration type of unknown type {0:G}", this.durationType), "DurationType")
            };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sliderFill.Layout(0, 0.5f, 0, 0.5f);
            background.Layout(0, 0, 0, 0, 0, 24);

            targetValue.TrimSize();
            targetValue.Layout(0, 0, 0, 0, 0, 40);

            remainingDuration.Layout(1, 0, 1, 0, 0, 39);
            powerLabel.TrimSize();
            powerLabel.Layout(0, 1, 0, 1);
            endsInLabel.TrimSize();
            endsInLabel.Layout(1, 1, 1, 1);

            // The divider spans from the top of the value row to the bottom of the title row. The
            // 16-unit chain from UpdateValueChange is repeated here so it holds after any
            // relayout.
            delimiterView.Height = powerLabel.Bottom - targetValue.Top;
            delimiterView.Position = new Vector2(targetValue.Right + 16, targetValue.Top);

            cadenceValue.Position = new Vector2(delimiterView.Right + 16, targetValue.Top);

            cadenceLabel.Position = new Vector2(cadenceValue.Left, powerLabel.Top);
        }

        /// <summary>
        /// Each group animates only when one of its labels differs from the requested alpha, so
        /// repeated calls with equal values start no new animation. Values are checked through
        /// remainingDuration, titles through powerLabel and the slider through sliderFill.
        /// </summary>
        public void SetTransparentAnimated(float alpha, float labelAlpha, float sliderAlpha)
        {
            if (remainingDuration.Alpha != alpha)
            {
                remainingDuration.SetAlphaAnimated(alpha);
                targetValue.SetAlphaAnimated(alpha);
                cadenceValue.SetAlphaAnimated(alpha);
            }

            if (powerLabel.Alpha != labelAlpha)
            {
                powerLabel.SetAlphaAnimated(labelAlpha);
                endsInLabel.SetAlphaAnimated(labelAlpha);
                cadenceLabel.SetAlphaAnimated(labelAlpha);
            }

            if (sliderFill.Alpha != sliderAlpha)
            {
                sliderFill.SetAlphaAnimated(sliderAlpha);
                background.SetAlphaAnimated(sliderAlpha);
            }
        }

        /// <summary>
        /// Uses the same three groups and checks as SetTransparentAnimated but applies the alpha at
        /// once.
        /// </summary>
        public void SetTransparent(float alpha, float labelAlpha, float sliderAlpha)
        {
            if (remainingDuration.Alpha != alpha)
            {
                remainingDuration.Alpha = alpha;
                targetValue.Alpha = alpha;
                cadenceValue.Alpha = alpha;
            }

            if (powerLabel.Alpha != labelAlpha)
            {
                powerLabel.Alpha = labelAlpha;
                endsInLabel.Alpha = labelAlpha;
                cadenceLabel.Alpha = labelAlpha;
            }

            if (sliderFill.Alpha != sliderAlpha)
            {
                sliderFill.Alpha = sliderAlpha;
                background.Alpha = sliderAlpha;
            }
        }

        private UILabel CreateValueLabel(string goName)
        {
            var valueLabel = LabelFactory.Create(transform, 28, Consts.Fonts.Workouts.FiraSansCondensed700);
            valueLabel.FontStyle = FontStyles.Bold;
            valueLabel.Color = Consts.Colors.Workouts.White;
            valueLabel.name = goName;

            return valueLabel;
        }

        private UILabel CreateTitle(string text, string goName)
        {
            var titleLabel = LabelFactory.Create(transform, text, 16, Consts.Fonts.Workouts.FiraSansCondensed400);
            titleLabel.Color = Consts.Colors.Workouts.White;
            titleLabel.name = goName;

            // Titles start half a card wide and anchored lower-left, then shrink to fit their
            // text.
            titleLabel.Size = new Vector2(DefaultSize.x / 2, 16);
            titleLabel.Alignment = TextAnchor.LowerLeft;
            titleLabel.TrimSize();

            return titleLabel;
        }
    }
}
