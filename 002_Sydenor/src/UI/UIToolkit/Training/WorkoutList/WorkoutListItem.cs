/*
 * Renders one row of a workout segment list. It looks up its child elements from a template root
 * and fills in the duration, cadence and target labels. It then colours the zone badge and
 * progress bar from the segment's FTP zone. The constructor receives the segment's end time and
 * derives the start from the segment duration, so a caller building a list passes running end
 * times. UpdateProgress moves the progress bar and, for ramp segments, recomputes the zone as the
 * target changes. UpdateSegment swaps in a new segment and refreshes the target text and zone,
 * while CurrentState switches one of three USS classes on the background.
 */
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using global::PeldaRia.Utils.Formatters;

namespace Sydenor.UI.UIToolkit.Training.WorkoutList
{
    public class WorkoutListItem : UitkTemplateScript
    {
        /// <summary>
        /// Each value corresponds to one of the class names below, which CurrentState applies to
        /// the background.
        /// </summary>
        public enum State
        {
            Following,
            Previous,
            Current
        }

        private const string FollowingClassName = "following";
        private const string PreviousClassName = "previous";
        private const string CurrentClassName = "current";

        /// <summary>
        /// Both times share one timeline with segment.Duration, which the duration label treats as
        /// seconds.
        /// </summary>
        public double StartsAt { get; private set; }
        public double EndsAt { get; private set; }
        public double Duration => EndsAt - StartsAt;

        private readonly VisualElement background;
        private readonly VisualElement zoneInfo;
        private readonly Label zoneName;
        private readonly Label durationLabel;
        private readonly Label cadenceLabel;
        private readonly Label powerLabel;
        private readonly VisualElement progressBackground;
        private readonly VisualElement progressCurrent;
        private readonly Label progressLabel;

        private readonly float ftp;
        private readonly float weight;
        /// <summary>
        /// Used as a fraction of the segment: UpdateProgress turns it into a percent width and
        /// UpdateZoneElements interpolates the ramp target with it.
        /// </summary>
        private float currentProgress;
        private WorkoutSegment currentSegment;

        private State currentState;

        public State CurrentState
        {
            get => currentState;
            set
            {
                // Skips the class updates when the state has not changed.
                if (currentState == value)
                    return;

                currentState = value;
                // Exactly one of the three classes is enabled after each change.
                background.EnableInClassList(FollowingClassName, currentState == State.Following);
                background.EnableInClassList(PreviousClassName, currentState == State.Previous);
                background.EnableInClassList(CurrentClassName, currentState == State.Current);
            }
        }

        public WorkoutListItem(VisualElement root, WorkoutSegment segment, float ftp, float weight, double endsAt, TrainingStatsMainIndicatorType mainIndicatorType) : base(root)
        {
            // Example: endsAt 600 with a 120 s segment gives StartsAt 480.
            StartsAt = endsAt - segment.Duration;
            EndsAt = endsAt;

            // Cadence exists only for a cadence secondary target and is the midpoint of its range,
            // e.g. 80 and 90 give 85.
            var cadence = segment.SecondaryType != SegmentType.Cadence ? null : (float?)((segment.SecondaryMin + segment.SecondaryMax) / 2f);
            background = root.AssertQ("Background");
            zoneInfo = root.AssertQ("ZoneInfo");
            zoneName = zoneInfo.AssertQ<Label>("ZoneName");
            durationLabel = root.AssertQ<Label>("Duration");
            cadenceLabel = root.AssertQ<Label>("Cadence");
            powerLabel = root.AssertQ<Label>("Power");
            progressBackground = root.AssertQ("ProgressBackground");
            progressCurrent = progressBackground.AssertQ("ProgressCurrent");
            progressLabel = progressBackground.AssertQ<Label>("RemainingLabel");

            // Keeps the row at its own size instead of letting the list layout compress it.
            Root.style.flexShrink = 0;

            this.ftp = ftp;
            this.weight = weight;
            currentSegment = segment;

            // Clearing the name first means the equality check in UpdateZoneElements cannot match
            // leftover template text and skip the first colouring.
            zoneName.text = string.Empty;
            UpdateZoneElements();

            var duration = System.TimeSpan.FromSeconds(segment.Duration);
            // Examples: 3900 s gives "1 h 5 m", 3600 s gives "1 h", 150 s gives "2 m 30 s", 120 s
            // gives "2 min" and 45 s gives "45 s".
            if (duration.TotalHours >= 1)
                durationLabel.text = duration.Minutes > 0
                    ? $"{(int)duration.TotalHours} h {duration.Minutes} m"
                    : $"{(int)duration.TotalHours} h";
            else if (duration.TotalMinutes >= 1)
                durationLabel.text = duration.Seconds > 0
                    ? $"{duration.Minutes} m {duration.Seconds} s"
                    : $"{duration.Minutes} min";
            else
                durationLabel.text = $"{duration.Seconds} s";

            SetPowerLabel(mainIndicatorType, cadence != null);

            // Hiding the label also records that there is no cadence, because UpdateSegment later
            // reads visible as the cadence flag.
            if (cadence != null)
                cadenceLabel.text = Sydenor.Backend.Utils.Units.FormatCadence(cadence.Value).ToUpper();
            else
                cadenceLabel.visible = false;
        }

        public void UpdateSegment(WorkoutSegment segment, TrainingStatsMainIndicatorType mainIndicatorType)
        {
            currentSegment = segment;
            // The cadence text itself is not refreshed, so only the constructor's segment decides
            // whether cadence is shown.
            SetPowerLabel(mainIndicatorType, cadenceLabel.visible);
            UpdateZoneElements();
        }

        public void UpdateProgress(double remainingDuration, float progress)
        {
            currentProgress = progress;
            // A progress of 0.25 gives a 25% wide fill.
            progressCurrent.style.width = new Length(progress * 100f, LengthUnit.Percent);
            progressLabel.text = TimeFormatter.Format(remainingDuration, TimeFormat.Style3);

            // Only ramps can change zone mid-segment, since their target moves with progress.
            if (currentSegment.IntervalType == IntervalType.Ramp)
                UpdateZoneElements();
        }

        private void UpdateZoneElements()
        {
            FtpZoneInfo zone;
            if (currentSegment.IntervalType == IntervalType.Ramp)
            {
                // Example: a start of 100, an end of 200 and progress 0.5 give 150.
                var currentValue = Mathf.Lerp(currentSegment.PrimaryStartValue, currentSegment.PrimaryEndValue,
                    currentProgress);
                zone = FtpZoneInfo.GetSegmentZone(currentValue, ftp, weight, currentSegment.PrimaryType);
            }
            else
                zone = FtpZoneInfo.GetSegmentZone(currentSegment.PrimaryValue, ftp, weight, currentSegment.PrimaryType);

            // Avoids restyling on every progress tick while the zone stays the same.
            if (zoneName.text.Equals(zone.Name))
                return;

            zoneName.text = zone.Name;

            zoneInfo.style.backgroundColor = zone.Color;
            progressCurrent.style.backgroundColor = zone.Color;
            // The track behind the fill uses the zone colour at 32% alpha.
            progressBackground.style.backgroundColor = zone.Color.WithAlpha(0.32f);

            SetLabelColors(zone);
        }

        private void SetPowerLabel(TrainingStatsMainIndicatorType mainIndicatorType, bool cadenceShown)
        {
            // Free-ride segments have no target, so a translated label is shown and always kept
            // visible.
            if (currentSegment.IntervalType == IntervalType.FreeRide)
            {
                powerLabel.text = Backend.Translation.I18n.Get("FreeRideSegmentLabel");
                powerLabel.style.opacity = 1;
                return;
            }

            var power = WorkoutExtensions.ConvertWorkoutUnitsToWatts(currentSegment.PrimaryType, currentSegment.PrimaryValue, weight, ftp);
            var primaryStart = WorkoutExtensions.ConvertWorkoutUnitsToWatts(currentSegment.PrimaryType, currentSegment.PrimaryStartValue, weight, ftp);
            var primaryEnd = WorkoutExtensions.ConvertWorkoutUnitsToWatts(currentSegment.PrimaryType, currentSegment.PrimaryEndValue, weight, ftp);
            // Opacity 0 hides a zero target while keeping its layout space.
            powerLabel.style.opacity = power > 0 ? 1 : 0;

            var isRamp = currentSegment.IntervalType == IntervalType.Ramp;
            // The indicator type picks the unit, ramps show a start–end range, and unknown types
            // fall back to watts; e.g. 250 W at FTP 200 shows 125 followed by " %".
            var value = mainIndicatorType switch
            {
                TrainingStatsMainIndicatorType.Power or TrainingStatsMainIndicatorType.Power3SecAvg => isRamp
                    ? Sydenor.Backend.Utils.Units.FormatPowerRange(primaryStart, primaryEnd)
                    : Sydenor.Backend.Utils.Units.FormatPower(power, UnitFormat.Style1),
                TrainingStatsMainIndicatorType.PowerPerWeight or TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg =>
                    isRamp
                        ? Sydenor.Backend.Utils.Units.FormatWkgRange(primaryStart / weight, primaryEnd / weight)
                        : Sydenor.Backend.Utils.Units.FormatWkg(power / weight),
                TrainingStatsMainIndicatorType.Ftp or TrainingStatsMainIndicatorType.Ftp3SecAvg => isRamp
                                  ? Sydenor.Backend.Utils.Units.FormatFtpValueRange(primaryStart / ftp * 100,
                                      primaryEnd / ftp * 100) + " %"
                                  : Sydenor.Backend.Utils.Units.FormatFtpValue(power / ftp * 100) + " %",
                _ => isRamp
                    ? Backend.Utils.Units.FormatPowerRange(primaryStart, primaryEnd)
                    : Backend.Utils.Units.FormatPower(power, UnitFormat.Style1)
            };

            // With cadence shown, a line break is inserted after every hyphen so a range wraps
            // onto two lines.
            if (cadenceShown)
                value = value.Replace("-", "-\n");
            
            powerLabel.text = value;
        }

        private void SetLabelColors(FtpZoneInfo zone)
        {
            // Bright zone colours enable "on-color" on both labels, and other colours enable
            // "default".
            var installDark = zone.Color.IsBright();
            zoneName.EnableInClassList("on-color", installDark);
            zoneName.EnableInClassList("default", !installDark);

            progressLabel.EnableInClassList("on-color", installDark);
            progressLabel.EnableInClassList("default", !installDark);
        }
    }
}
