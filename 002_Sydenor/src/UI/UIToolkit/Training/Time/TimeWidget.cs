/*
 * Shows the elapsed time of a training once per second, plus the remaining workout time and the
 * current lap where they apply. Init must run first: it stores the settings that SetTraining
 * reads, registers the one-second refresh and sets up the lap box. SetTraining then chooses the
 * time source. SparseUpdate tries a workout first, then any other training, then the alternative
 * delegate, and otherwise shows zero. The lap label is set from ridden distance in SetTraining and
 * afterwards from lap-finish events of the splits controller.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Time
{
    public class TimeWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        /// <summary>
        /// Refresh period handed to RegisterUpdateFunc, so the labels change at most once per
        /// second.
        /// </summary>
        private const int UpdateIntervalMs = 1000;

        private readonly Label timeLabel;
        private readonly VisualElement remainingDurationBox;
        private readonly Label remainingDurationLabel;

        private readonly VisualElement lapBox;
        private readonly Label lapLabel;
        private readonly Label lapValueLabel;

        private ITraining training;
        /// <summary>
        /// Read only while training is null, that is before SetTraining runs or after it was given
        /// a warmup or cooldown training.
        /// </summary>
        private Func<double> altTimeSource;

        private TrainingScreenSettings settings;

        public TimeWidget(VisualElement root) : base(root)
        {
            timeLabel = root.AssertQ<Label>("TimeValue");
            remainingDurationBox = root.AssertQ("RemainingDurationBox");
            remainingDurationLabel = remainingDurationBox.AssertQ<Label>("Value");

            lapBox = root.AssertQ("LapBox");
            lapLabel = lapBox.AssertQ<Label>("LapLabel");
            lapValueLabel = lapBox.AssertQ<Label>("Value");
        }

        public void Init(TrainingScreenSettings settingsToSet, SplitsController splitsController = null, Func<double> alternativeTimeSource = null)
        {
            settings = settingsToSet;
            altTimeSource = alternativeTimeSource;

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(UpdateIntervalMs));

            // The lap box needs both a multi-lap event and a splits controller; without the
            // controller it stays hidden, since nothing else would advance the count.
            if (settings.IsMultiLap() && splitsController != null)
            {
                lapBox.SetDisplay(true);
                lapLabel.text = I18n.Training.Get("lapLabel").ToUpper();
                lapValueLabel.text = $"1/{settings.EventData.Laps}";

                // The label adds one to lapIndex, so an index of 0 shows as "1/Laps"; the display
                // check skips the update if the box has since been hidden.
                splitsController.OnLapFinishSplitPassedAction += (_, _, lapIndex, _) =>
                {
                    if (lapBox.GetDisplay())
                    {
                        lapValueLabel.text = $"{lapIndex + 1}/{settings.EventData.Laps}";
                    }
                };
            }
            else
            {
                lapBox.SetDisplay(false);
            }

            // Shows zero, with the remaining-time box hidden, until the first refresh fires.
            PrintTime(TimeSpan.Zero);
        }

        public void SetTraining(ITraining trainingToSet)
        {
            // Warmup and cooldown clear training instead of storing it, so SparseUpdate falls back
            // to the alternative source or to zero.
            if (trainingToSet is WarmupTraining or CooldownTraining)
            {
                training = null;
                return;
            }

            training = trainingToSet;

            if (settings.IsMultiLap() && training is RouteTraining routeTraining)
            {
                // Integer division of ridden distance by lap length gives the zero-based lap, e.g.
                // a 20000 m route with 4 laps gives 5000 m per lap, and a RouteDistance of 12300 m
                // gives 2, shown as "3/4".
                int currentLap = (int)(routeTraining.MainRider.RouteDistance / (settings.Route.RouteOverview.DistanceMeters / settings.EventData.Laps));
                lapValueLabel.text = $"{currentLap + 1}/{settings.EventData.Laps}";
            }
        }

        private void PrintTime(TimeSpan time, TimeSpan? remainingTime = null)
        {
            timeLabel.text = TimeFormatter.Format(time.TotalSeconds, TimeFormat.Style1);

            // Only the workout branch of SparseUpdate passes a remaining time, so the remaining
            // box appears for workouts alone.
            remainingDurationBox.SetDisplay(remainingTime is not null);
            if (remainingTime is not null)
            {
                remainingDurationLabel.text = TimeFormatter.Format(remainingTime.Value.TotalSeconds, TimeFormat.Style1);
            }
        }

        private void SparseUpdate()
        {
            if (training is WorkoutTraining workoutTraining)
            {
                // Remaining time is workout duration minus workout time, e.g. 3600 - 600 shows
                // 3000 s, while the main label shows moving time rather than workout time.
                PrintTime(TimeSpan.FromSeconds(workoutTraining.MovingTime),
                    TimeSpan.FromSeconds(workoutTraining.Workout.Duration - workoutTraining.WorkoutTime));
            }
            else if (training != null)
            {
                PrintTime(TimeSpan.FromSeconds(training.GetTrainingElapsedTime()));
            }
            else if (altTimeSource != null)
            {
                double time = altTimeSource.Invoke();
                // A NaN from the delegate is shown as zero.
                if (Double.IsNaN(time))
                {
                    time = 0.0;
                }

                PrintTime(TimeSpan.FromSeconds(time));
            }
            else
            {
                PrintTime(TimeSpan.Zero);
            }
        }
    }
}
