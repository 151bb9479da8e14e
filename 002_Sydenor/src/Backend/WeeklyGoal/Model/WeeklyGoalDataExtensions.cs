using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Translation;
using PeldaRia.Utils;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public static class WeeklyGoalDataExtensions
    {
        /// <summary>
        /// Completion comes only from the timestamp, not from ValueProgress reaching TargetValue.
        /// </summary>
        public static bool IsComplete(this WeeklyGoalData weeklyGoal)
        {
            return weeklyGoal.CompletedAt > DateTime.MinValue;
        }

        public static (int completeCount, int totalCount) GetWeeklyGoalsProgress(this IList<WeeklyGoalData> weeklyGoals)
        {
            // Null and empty lists both give (0, 0), so callers need no null check.
            if (weeklyGoals.IsNullOrEmpty())
            {
                return (0, 0);
            }

            var completedCount = weeklyGoals.Count(wg => wg.IsComplete());
            var totalCount = weeklyGoals.Count;

            return (completedCount, totalCount);
        }

        public static string GetCtaButtonText(this WeeklyGoalData weeklyGoal)
        {
            return weeklyGoal.GoalType switch
            {
                GoalType.Distance =>  I18n.Get("WeeklyGoalsStartDistance"),
                GoalType.Elevation=>  I18n.Get("WeeklyGoalsStartElevation"),
                GoalType.Workout =>   I18n.Get("WeeklyGoalsStartWorkout"),
                _ =>                  I18n.Get("WeeklyGoalsStartDefault")
            };
        }

        /// <summary>
        /// Gets the count of weekly goals that the user can still claim.
        /// </summary>
        /// <param name="weeklyGoals">List of weekly goals with their IsClaimable flags.</param>
        /// <returns>Count of goals that are claimable.</returns>
        public static int GetClaimableGoalCount(this List<WeeklyGoalData> weeklyGoals)
        {
            if (weeklyGoals.IsNullOrEmpty())
            {
                return 0;
            }

            // Only the IsClaimable flag decides, so a goal claimable after completion is counted.
            return weeklyGoals.Count(wg => wg.IsClaimable);
        }

        /// <summary>
        /// All weekly goals complete and the full completion reward has been completed.
        /// </summary>
        public static bool AllComplete(this (List<WeeklyGoalData> WeeklyGoals, AllGoalsRewardData? Reward) data)
        {
            // Needs a non-null list and a non-null Reward; with an empty list, All is true and
            // only the reward timestamp decides.
            return data.WeeklyGoals.All(wg => wg.IsComplete())
                && data.Reward.CompletedAt > DateTime.MinValue;
        }
    }
}
