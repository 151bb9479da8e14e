/*
 * Lists the workout's intervals as rows and keeps the current one highlighted with its progress.
 * Init supplies the workout and subscribes to edits from the effort controller. SetTraining reads
 * the rider's FTP and weight, builds one row per interval, and hands the timing to the base Update
 * loop. Each update, the current interval is found from the training's workout time and every row
 * gets a past, current or following state. Only a window of rows around the current one is shown,
 * sized to the resolved layout height. A mock path replays the same logic from fixed data for the
 * customization preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Workout.Training;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutList
{
    public class WorkoutListWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableAffected, ICustomizableMock
    {
        /// <summary>
        /// At most one past row and five following rows are shown around the current one.
        /// </summary>
        private const int DisplayLimitPast = 1;
        private const int DisplayLimitFuture = 5;

        /// <summary>
        /// Row heights used to estimate how many rows fit. The current row uses the taller height.
        /// </summary>
        private const float ActiveListItemHeight = 100f;
        private const float InactiveListItemHeight = 48f;

        private WorkoutEffortController effortController;
        private WorkoutTraining training;
        private WorkoutDetail workout;

        private float ftp;
        private float weight;
        
        private readonly VisualTreeAsset itemTemplate;
        private readonly VisualElement list;
        private readonly Label currentSegmentLabel;
        private readonly Label totalSegmentsCount;
        private readonly VisualElement workoutListSpacer;

        private WorkoutListItem[] items;

        /// <summary>
        /// Example: list height 300 plus spacer 100 gives 400. Subtracting 100 leaves 300, and 300
        /// / 48 floors to 6. The clamp to 0..6 keeps 6, and adding 1 for the current row gives 7.
        /// If the spacer is missing, the nullable sum is null, the space becomes -100, and the
        /// limit falls to 1.
        /// </summary>
        private int ListItemDisplayLimit
        {
            get
            {
                float contentSpace = list.resolvedStyle.height;
                float? spacerSpace = workoutListSpacer?.resolvedStyle?.height;

                float? totalContentSpace = contentSpace + spacerSpace;
                float availableSpace = (totalContentSpace ?? 0f) - ActiveListItemHeight;

                int listItemDisplayLimit = Mathf.Clamp(Mathf.FloorToInt(availableSpace / InactiveListItemHeight), 0, DisplayLimitPast + DisplayLimitFuture) + 1;
                return listItemDisplayLimit;
            }
        }
        
        private readonly IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;
        private TrainingStatsMainIndicatorType mainIndicatorType;
        
        public WorkoutListWidget(VisualElement root) : base(root)
        {
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();

            currentSegmentLabel = root.AssertQ<Label>("CurrentSegmentIndex");
            totalSegmentsCount = root.AssertQ<Label>("TotalSegmentsCount");

            list = root.AssertQ("List");
            itemTemplate = list.Children().First().GetTemplate();

            // The spacer is looked up by class in the parent and can be null. ListItemDisplayLimit
            // copes with that.
            workoutListSpacer = root.parent?.Q(null, "workout-list-spacer");
            currentSegmentLabel.text = "-";
            totalSegmentsCount.text = "/-";

            // The placeholder row is removed only after its template has been captured.
            list.Clear();
        }

        public void Init(WorkoutDetail workoutToSet, WorkoutEffortController workoutEffortController, RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            mainIndicatorType = customizationManager.GetMainWidget(rideScreenVariant).MainIndicatorType;
            
            effortController = workoutEffortController;
            workout = workoutToSet;
            // Later edits to the workout arrive through UpdateWorkout and refresh existing rows in
            // place.
            effortController.OnWorkoutModified += UpdateWorkout;
        }

        public void SetTraining(WorkoutTraining trainingToSet)
        {
            training = trainingToSet;

            if (training == null)
                return;

            // set user values for FTP and Weight
            ftp = (float)training.MainRider.Ftp;
            weight = (float)training.MainRider.Weight;
            
            // clear
            list.Clear();

            // With no intervals, the list stays empty and items is not rebuilt.
            if (workout?.Intervals == null || workout.Intervals.Count < 1)
                return;

            Populate();
            Update();
        }

        private void Populate()
        {
            List<WorkoutSegment> intervals = workout.Intervals;
            items = new WorkoutListItem[intervals.Count];

            currentSegmentLabel.text = 1.ToString();
            totalSegmentsCount.text = $"/ {intervals.Count}";

            float segmentStartTime = 0f;
            for (int i = 0; i < intervals.Count; i++)
            {
                WorkoutSegment segment = intervals[i];
                // A running total of durations, passed to each row as its time value.
                segmentStartTime += segment.Duration;

                var workoutItem = new WorkoutListItem(itemTemplate.CloneTree(), segment, ftp, weight, segmentStartTime, mainIndicatorType);
                list.Add(workoutItem.Root);
                items[i] = workoutItem;
            }
        }
        
        private void UpdateWorkout(WorkoutDetail adjustedWorkout)
        {
            // Applies new segments to the rows already built, matched by index, rather than
            // rebuilding the list.
            if (training == null || adjustedWorkout?.Intervals == null || adjustedWorkout.Intervals.Count < 1)
                return;

            workout = adjustedWorkout;

            for (var i = 0; i < workout.Intervals.Count; i++)
            {
                var item = items[i];

                if (item == null)
                    continue;
                
                var segment = workout.Intervals[i];
                item.UpdateSegment(segment, mainIndicatorType);
            }
        }

        protected override void Update()
        {
            // Nothing runs until both a training and a non-empty workout are present.
            if (training == null || workout?.Intervals == null || workout.Intervals.Count < 1)
                return;

            UpdateSegmentStateAndVisibility(training.WorkoutTime);
        }

        private void UpdateSegmentStateAndVisibility(double currentWorkoutDuration)
        {
            // generic logic
            int currentIndex = workout.GetIntervalIndex(currentWorkoutDuration);
            currentSegmentLabel.text = (currentIndex + 1).ToString();

            int itemCount = ListItemDisplayLimit;

            // Example with 20 intervals, current index 3 and a limit of 7: end = min(19, 8, 9) = 8
            // and start = max(0, 2) = 2. That shows rows 2..8: one past, the current one, and five
            // following. With a limit of 3: end = min(19, 8, 5) = 5 and start = 3, so past rows
            // are dropped first.
            int endIndex = Mathf.Min(workout.Intervals.Count - 1, currentIndex + DisplayLimitFuture, currentIndex + (itemCount - 1));
            int startIndex = Mathf.Max(0, endIndex - (itemCount - 1));

            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                
                // Rows before the current index are Previous, the row at the index is Current, and
                // the rest are Following.
                switch (i)
                {
                    case var _ when i < currentIndex:
                        item.CurrentState = WorkoutListItem.State.Previous;
                        break;

                    case var _ when i == currentIndex:
                        item.CurrentState = WorkoutListItem.State.Current;
                        break;

                    default:
                        item.CurrentState = WorkoutListItem.State.Following;
                        break;
                }

                item.SetDisplay(!(i < startIndex || i > endIndex));
            }

            UpdateActiveItemProgress(items[currentIndex], currentWorkoutDuration);
        }

        private void UpdateActiveItemProgress(WorkoutListItem activeItem, double currentWorkoutDuration)
        {
            double timeLeft = activeItem.EndsAt - currentWorkoutDuration;
            // Fraction of the current interval already elapsed. Example: StartsAt 60, Duration 120
            // and time 90 give 0.25.
            float percentage = (float)((currentWorkoutDuration - activeItem.StartsAt) / activeItem.Duration);
            activeItem.UpdateProgress(timeLeft, percentage);
        }

        void ICustomizableAffected.OnCustomizeUpdate()
        {
            // The main indicator type can change in customization, so it is re-read and every row
            // is redrawn with it.
            mainIndicatorType = customizationManager.GetMainWidget(rideScreenVariant).MainIndicatorType;
            for (var i = 0; i < workout.Intervals.Count; i++)
            {
                var item = items[i];

                if (item == null)
                    continue;
                
                var segment = workout.Intervals[i];
                item.UpdateSegment(segment, mainIndicatorType);
            }
        }

        void ICustomizableMock.MockInit(RideScreenVariant variant)
        {
            rideScreenVariant = variant;
            mainIndicatorType = customizationManager.GetMainWidget(rideScreenVariant).MainIndicatorType;
            
            // Fixed sample values stand in for the rider's FTP and weight.
            workout = CustomizationMockDataStore.Workout;
            ftp = 120f;
            weight = 80f;
            
            Populate();
            // The preview pins the position at 20% of the workout's duration.
            UpdateSegmentStateAndVisibility(workout.Duration * 0.2);
            
            // The window size depends on resolved layout heights, so the preview is recomputed
            // every 250 ms to follow layout changes.
            RegisterUpdateFunc(() => UpdateSegmentStateAndVisibility(workout.Duration * 0.2), TimeSpan.FromMilliseconds(250));
        }
    }
}
