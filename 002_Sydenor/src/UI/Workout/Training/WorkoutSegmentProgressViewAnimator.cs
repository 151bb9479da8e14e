/*
 * Runs a two-card carousel over the workout's segments: a full-size card for the segment in
 * progress and a smaller card previewing the next one. A label shows the current target converted
 * to watts. PrepareIntervals sets the starting state from the workout clock, then UpdateAnimator
 * is called with the clock. When a new segment starts, the preview becomes current, the old card
 * slides out, and on completion it is reused as the new preview. Only two card objects exist, and
 * three fields rotate them through the current, next and disappearing roles.
 */
using System;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutSegmentProgressViewAnimator : UIRect
    {
        private static readonly Vector2 MainIntervalPosition = new Vector2(-WorkoutSegmentProgressBarView.DefaultSize.x / 2, 0);
        private static readonly Vector2 MainIntervalPositionDisappear = new Vector2(-530, 0);
        /// <summary>
        /// The preview sits one card width plus the 24-unit gap to the right, −210 + 420 + 24 =
        /// 234, and slightly raised. It reads MainIntervalPosition, which is declared above and so
        /// is set first.
        /// </summary>
        private static readonly Vector2 NextIntervalPosition = new Vector2(MainIntervalPosition.x + WorkoutSegmentProgressBarView.DefaultSize.x + ViewsSpace, 5.75f);
        private const float ViewsSpace = 24;

        private WorkoutSegmentProgressBarView currentView;
        private WorkoutSegmentProgressBarView nextView;
        private WorkoutSegmentProgressBarView disappearingView;
        /// <summary>
        /// Last multiplier received. It is applied to every segment prepared later, and 1 shows
        /// targets unchanged.
        /// </summary>
        private float currentModificatorValueCached = 1.0f;
        private WorkoutDetail workoutData;
        private WorkoutSegment currentInterval;
        private WorkoutSegment nextInterval;

        private UILabel targetValueLabel;
        private double userWeight;
        private double userFtp;

        protected override void Initialize()
        {
            base.Initialize();

            currentView = Create<WorkoutSegmentProgressBarView>(transform, "WorkoutSegmentProgressBarView_currentView");
            nextView = Create<WorkoutSegmentProgressBarView>(transform, "WorkoutSegmentProgressBarView_nextView");
            targetValueLabel = LabelFactory.Create(transform, 28, Consts.Fonts.Workouts.FiraSansCondensed700);
            targetValueLabel.FontStyle = FontStyles.Bold;
            targetValueLabel.Color = Consts.Colors.Workouts.White;
            targetValueLabel.name = nameof(targetValueLabel);

            Shadow shadow = targetValueLabel.AddComponent<Shadow>();
            shadow.effectColor = Consts.Colors.Workouts.Black48;
            shadow.effectDistance = new Vector2(-1f, -2f);

            // Stays inactive until PrepareIntervals runs.
            Active = false;
        }

        public void PrepareIntervals(double workoutTime, WorkoutDetail workout, double weight, double ftp)
        {
            Active = true;

            userWeight = weight;
            userFtp = ftp;
            
            workoutData = workout;

            currentInterval = workoutData.GetInterval(workoutTime);
            // The next segment is the one after the current one in the interval list, or null when
            // the current one is last.
            var intervalIndex = workoutData.Intervals.IndexOf(currentInterval) + 1;
            nextInterval = intervalIndex < workoutData.Intervals.Count ? workoutData.Intervals[intervalIndex] : null;

            PrepareWorkoutUnits();

            if (nextInterval == null)
            {
                nextView.Hidden = true;
            }
            else
            {
                nextView.PrepareSegment(nextInterval, workoutData, currentModificatorValueCached, workoutTime, weight, ftp);
                // A zero position is treated as not yet placed, so a card that already has a
                // position keeps it.
                if (nextView.Position == Vector2.zero)
                {
                    nextView.Position = NextIntervalPosition;
                }

                // The preview is drawn at 75% scale, with value alpha 0.8, hidden titles and a
                // full slider.
                nextView.SetScaleXY(0.75f);
                nextView.PrepareTimer();
                nextView.SetTransparent(0.8f, 0, 1);
            }

            PrepareCurrentSegment(workoutTime);

            if (workoutData.WorkoutSegmentsType != SegmentType.Ftp && workoutData.WorkoutSegmentsType != SegmentType.PowerWeight)
            {
                targetValueLabel.Hidden = true;
            }
        }

        private void PrepareCurrentSegment(double workoutTime)
        {
            currentView.PrepareSegment(currentInterval, workoutData, currentModificatorValueCached, workoutTime, userWeight, userFtp);
            if (currentView.Position == Vector2.zero)
            {
                currentView.Position = MainIntervalPosition;
            }

            UpdateTargetValueLabel();
        }

        private void UpdateTargetValueLabel()
        {
            if(workoutData.WorkoutSegmentsType != SegmentType.Ftp || workoutData.WorkoutSegmentsType != SegmentType.PowerWeight)
            {
                // Converts the current segment's multiplied primary value into watts using the
                // user's weight and FTP, and shows it in parentheses.
                double powerInWatt = workoutData.WorkoutSegmentsType.ConvertWorkoutUnitsToWatts(currentInterval.PrimaryValue * currentModificatorValueCached, userWeight, userFtp);
                targetValueLabel.Text = "(" + SegmentType.Power.GetUnitFormatter().Format(powerInWatt) + ")";
                NeedsLayoutChildren = true;
            }
        }

        private void PrepareWorkoutUnits()
        {
            currentView.WorkoutTargetFormatter = workoutData.WorkoutSegmentsType.GetUnitFormatter();
            nextView.WorkoutTargetFormatter = currentView.WorkoutTargetFormatter;
        }

        /// <summary>
        /// The new current card returns to full scale at the main spot, while the old one fades and
        /// slides left to −530. RevealSegment runs when that slide ends.
        /// </summary>
        private void ChangeSegmentsAnimation()
        {
            currentView.SetScaleAnimated(Vector3.one);
            currentView.SetPositionAnimated(MainIntervalPosition);

            currentView.SetTransparentAnimated(1, 1, 1);

            disappearingView.SetTransparentAnimated(0, 0, 0);
            disappearingView.SetPositionAnimated(MainIntervalPositionDisappear, 1.0f, RevealSegment);
        }

        /// <summary>
        /// The card that just slid out becomes the new preview. It is prepared with a start time of
        /// 0 because it only shows the full duration for now. PrepareCurrentSegment rebinds it with
        /// the real clock once it becomes current.
        /// </summary>
        private void RevealSegment()
        {
            nextView = disappearingView;

            if (nextInterval == null)
            {
                nextView.Hidden = true;
                return;
            }


            nextView.Position = NextIntervalPosition;

            nextView.SetScaleXY(0.75f);
            nextView.SetTransparentAnimated(0.8f, 0, 1);
            nextView.PrepareSegment(nextInterval, workoutData, currentModificatorValueCached, 0, userWeight, userFtp);
            nextView.PrepareTimer();

            if (workoutData.WorkoutSegmentsType == SegmentType.Ftp || workoutData.WorkoutSegmentsType == SegmentType.PowerWeight)
            {
                targetValueLabel.SetAlphaAnimated(1, 0.5f, optCompletion: null);
            }
        }


        /// <summary>
        /// The preview is updated only when it exists and is visible. It is null between a segment
        /// change and the end of the slide-out.
        /// </summary>
        public void UpdateCurrentMultiplicator(float newValue)
        { 
            currentModificatorValueCached = newValue;
            currentView.UpdateValueChange(newValue);

            if (nextView != null && !nextView.Hidden)
            {
                nextView.UpdateValueChange(newValue);
            }

            UpdateTargetValueLabel();
        }

        public void UpdateAnimator(double workoutTime)
        {
            // After the last card hides itself, currentInterval is cleared, so later calls return
            // here until PrepareIntervals runs again.
            if (currentInterval == null) return;
            if (currentView.Hidden)
            {
                targetValueLabel.Hidden = true;
                currentInterval = null;
                return;
            }

            var newIntervalData = workoutData.GetInterval(workoutTime);
            if (!currentInterval.Equals(newIntervalData))
            {
                // If a change arrives before the previous slide-out has finished, no preview is
                // assigned yet. The card still sliding out is then taken as the incoming one.
                if (nextView == null) nextView = disappearingView; 

                currentInterval = newIntervalData;

                int newIntervalIndex = workoutData.Intervals.IndexOf(currentInterval) + 1;
                nextInterval = workoutData.Intervals.Count > newIntervalIndex ? workoutData.Intervals[newIntervalIndex] : null;

                // Current becomes disappearing and the preview becomes current. The preview slot
                // stays empty until RevealSegment fills it.
                disappearingView = currentView;
                currentView = nextView;
                nextView = null;

                PrepareCurrentSegment(workoutTime);

                ChangeSegmentsAnimation();

                if (workoutData.WorkoutSegmentsType == SegmentType.Ftp || workoutData.WorkoutSegmentsType == SegmentType.PowerWeight)
                {
                    // With no further segment, RevealSegment returns early and never fades the
                    // label in, so it is faded in here instead. Otherwise it is cleared, and
                    // RevealSegment brings it back.
                    if (nextInterval == null)
                    {
                        targetValueLabel.Alpha = -2;
                        targetValueLabel.SetAlphaAnimated(1f, 1.5f, optCompletion: null);
                    }
                    else
                    {
                        targetValueLabel.Alpha = 0;
                    }
                }
            }

            // Runs on every call, so the current card's fill and countdown follow the clock even
            // when no segment changed.
            currentView.UpdateData(workoutTime);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            targetValueLabel.TrimSize();
            // The x value is half this view's width minus the label width, half a card width and
            // an 18-unit gap, which ends the label just before the current card.
            targetValueLabel.Position = new Vector2(Width * 0.5f - targetValueLabel.Width - WorkoutSegmentProgressBarView.DefaultSize.x * 0.5f - 18, 39);
        }
    }
}
