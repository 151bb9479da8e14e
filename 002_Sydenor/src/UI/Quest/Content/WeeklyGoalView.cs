/*
 * Weekly goal row: adds a value label and a target label beside the progress bar. Set casts to
 * WeeklyGoalData, treats a CompletedAt later than DateTime.MinValue as completed, and sets claim
 * state, coins and CTA text. SetInProgress picks a fractional or a parts-based bar from
 * ProgressType and formats the labels by GoalType in the caller's unit system. SetSizes narrows
 * the bar to make room, and SetNaiveLayout and Recenter place the labels to its right.
 */
using System;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UserProfile;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Goal.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.WeeklyGoal.Model;
using ArApp.Bff.Model.Response;

namespace Sydenor.UI.Quest.Content
{
    public class WeeklyGoalView : GoalView
    {
        private UILabel valueLabel;
        private UILabel targetLabel;

        protected override void Initialize()
        {
            base.Initialize();

            valueLabel = LabelFactory.Design3.Create(transform, "valueLabel",
                LabelStyles.Text20Bold, Colors.Design3.Text.Default);
            targetLabel = LabelFactory.Design3.Create(transform, "targetLabel",
               LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
        }
        
        public override void Set(GoalData goalData, Action ctaAction, Action claimAction, UnitSystem unitSystem)
        {
            base.Set(goalData, ctaAction, claimAction, unitSystem);
            
            var weeklyGoalData = (WeeklyGoalData)goalData;
            var isCompleted = weeklyGoalData.CompletedAt > DateTime.MinValue;
            
            SetClaim(weeklyGoalData.IsClaimable, isCompleted, weeklyGoalData.DeepLinkUrl);

            coinsLabel.Text = $"+{weeklyGoalData.CoinsForCompletion}";
            CtaButton.Text = weeklyGoalData.GetCtaButtonText();
        }

        /// <summary>
        /// Distance is converted with alwaysKmOrMiles and shown with two decimals; climb is
        /// converted and rounded to a whole number. Workout is rounded, so 3.6 shows as "4". Any
        /// other type gives an empty label.
        /// </summary>
        private static string FormatValue(GoalType goalType, float progress, UnitSystem unitSystem)
        {
            return goalType switch
            {
                GoalType.Distance => $"{Units.ConvertDistance(progress, unitSystem, alwaysKmOrMiles: true):0.00}",
                GoalType.Climb => $"{Units.ConvertClimb(progress, unitSystem):0}",
                GoalType.Workout => $"{progress:0}",
                _ => string.Empty
            };
        }

        /// <summary>
        /// The " / " prefix lets the target read on from the value, since the target label is
        /// placed at the value label's right edge.
        /// </summary>
        private static string FormatTarget(GoalType goalType, int targetValue, UnitSystem unitSystem)
        {
            return goalType switch
            {
                GoalType.Distance => $" / {Units.FormatDistance(targetValue, unitSystem)}",
                GoalType.Climb => $" / {Units.FormatClimb(targetValue, unitSystem)}",
                GoalType.Workout => $" / {targetValue:0}",
                _ => string.Empty
            };
        }

        public override bool IsGoalComplete(GoalData goalData)
        {
            return ((WeeklyGoalData)goalData).IsComplete();
        }

        protected override void SetInProgress(GoalData goalData, UnitSystem unitSystem)
        {
            // The base call gets metric units; unitSystem is used only for the two labels.
            base.SetInProgress(goalData, UnitSystem.Metric);

            var weeklyGoalData = (WeeklyGoalData)goalData;
            ProgressBarView.Active = true;
            
            if (weeklyGoalData.ProgressType == ProgressType.Simple)
            {
                // Simple progress is a fraction, e.g. 7.5 of a target of 10 gives 0.75.
                ProgressBarView.Set(weeklyGoalData.ValueProgress / weeklyGoalData.TargetValue);
            } 
            else if (weeklyGoalData.ProgressType == ProgressType.Parts)
            {
                // Parts mode truncates progress to an int: 2.9 of a target of 5 shows as 2 of 5
                // parts.
                ProgressBarView.Set(weeklyGoalData.TargetValue, (int)weeklyGoalData.ValueProgress);
            }
            else
            {
                // An unknown progress type hides the bar, but the labels below are still filled.
                ProgressBarView.Active = false;
                log.Warn("Unexpected progress type, weekly goal id {0}, progress type {1}", weeklyGoalData.Id, 
                    weeklyGoalData.ProgressType);
            }

            valueLabel.Text = FormatValue(weeklyGoalData.GoalType, weeklyGoalData.ValueProgress, unitSystem);
            targetLabel.Text = FormatTarget(weeklyGoalData.GoalType, weeklyGoalData.TargetValue, unitSystem);
        }

        protected override void SetSizes(float mainContentWidth)
        {
            base.SetSizes(mainContentWidth);

            // When both labels are inactive the bar keeps the width the base gave it.
            if (!targetLabel.Active && !valueLabel.Active)
            {
                return;
            }
            
            valueLabel.TrimSize();
            targetLabel.TrimSize();

            // Example: labels 60 and 80 wide shrink the bar by 164, the extra 24 being the gap
            // before the value label.
            ProgressBarView.Width -= valueLabel.Width + targetLabel.Width + 24;
        }

        protected override void SetNaiveLayout(float contentLeft)
        {
            base.SetNaiveLayout(contentLeft);
            
            if (!targetLabel.Active && !valueLabel.Active)
            {
                return;
            }
            
            valueLabel.CenterY = ProgressBarView.CenterY;
            // The 24 gap matches the space reserved in SetSizes, and the target label follows
            // directly after the value label.
            valueLabel.Left = ProgressBarView.Right + 24;

            targetLabel.CenterY = valueLabel.CenterY;
            targetLabel.Left = valueLabel.Right;
        }

        protected override void Recenter(float space) 
        {
            // Applies the same label placement again after the base has moved the bar.
            base.Recenter(space);
            
            if (!targetLabel.Active && !valueLabel.Active)
            {
                return;
            }
            
            valueLabel.CenterY = ProgressBarView.CenterY;
            valueLabel.Left = ProgressBarView.Right + 24;

            targetLabel.CenterY = valueLabel.CenterY;
            targetLabel.Left = valueLabel.Right;
        }
    }
}
