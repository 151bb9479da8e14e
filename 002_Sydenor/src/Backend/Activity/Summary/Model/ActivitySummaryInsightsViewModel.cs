/*
 * Collects candidate insights for an activity summary and exposes only the first one. The
 * constructor checks group-ride performance, then a personal record on the route, then beating the
 * route's estimated time. Each check appends a card only when its condition holds, so the call
 * order sets priority. Route-based checks first require that a non-workout route was fully
 * completed, and times are formatted in one shared style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Translation;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryInsightsViewModel
    {
        private const string IconStopwatch = "Images/Design3/ActivitySummary/Insights/icon-stopwatch";
        private const string IconPower = "Images/Design3/ActivitySummary/Insights/icon-power";
        private const string IconLeader = "Images/Design3/ActivitySummary/Insights/icon-leader";

        /// <summary>
        /// Insertion order matters: GetInsight returns the first entry, so later insights are kept
        /// but not shown.
        /// </summary>
        private readonly IList<ActivitySummaryInsightViewModel> insights;

        public ActivitySummaryInsightsViewModel(ITrainingActivity activity, RouteDetail route, EventDetail eventDetail)
        {
            insights = new List<ActivitySummaryInsightViewModel>();

            // Example: a group-ride leader who also sets a new route record gets both cards, but
            // the leader card is shown.
            TryAddGroupRidePerformanceInsight(activity, eventDetail);
            TryAddPersonalRecordOnRouteInsight(activity, route);
            TryAddEstimatedTimeBeatInsight(activity, route);
        }

        public bool HasInsight => !insights.IsNullOrEmpty();

        public ActivitySummaryInsightViewModel GetInsight()
        {
            return insights.FirstOrDefault();
        }

        private void TryAddPersonalRecordOnRouteInsight(ITrainingActivity activity, RouteDetail route)
        {
            // Rides with a modified reality level never produce a record card, even when finished.
            if (!WasRouteCompleted(activity) || activity.RealityLevelModified)
            {
                return;
            }

            var activityMovingTime = TimeSpan.FromSeconds(activity.MovingTimeInSeconds);
            // Only a strictly faster time counts. Example: a previous record of 30:00 and moving
            // time 29:10 give a card showing 29:10 as new and 30:00 as previous. An equal time
            // gives none.
            if (route.PersonalRecord <= activityMovingTime)
            {
                return;
            }

            var title = I18n.Get("ActivitySummaryInsightsPersonalRecordTitle");
            var primaryValueTitle = I18n.Get("ActivitySummaryInsightsPersonalRecordNewPR");
            var primaryValue = FormatTime(activityMovingTime);
            var secondaryValueTitle = I18n.Get("ActivitySummaryInsightsPersonalRecordPreviousPR");
            var secondaryValue = FormatTime(route.PersonalRecord);
            var insight = new ActivitySummaryInsightViewModel(title, IconStopwatch, "#F68D40", primaryValueTitle, primaryValue, secondaryValueTitle, secondaryValue);
            insights.Add(insight);
        }

        private void TryAddEstimatedTimeBeatInsight(ITrainingActivity activity, RouteDetail route)
        {
            if (!WasRouteCompleted(activity))
            {
                return;
            }

            var activityMovingTime = TimeSpan.FromSeconds(activity.MovingTimeInSeconds);
            var etaTime = route.RouteOverview.EstimatedTime;
            // The comparison is strict as well: finishing exactly on the estimate adds no card.
            if (etaTime <= activityMovingTime)
            {
                return;
            }

            var title = I18n.Get("ActivitySummaryInsightsEstimatedTimeTitle");
            var primaryValueTitle = I18n.Get("ActivitySummaryInsightsEstimatedTimeYourTime");
            var primaryValue = FormatTime(activityMovingTime);
            var secondaryValueTitle = I18n.Get("EtaLabel");
            var secondaryValue = FormatTime(etaTime);
            var insight = new ActivitySummaryInsightViewModel(title, IconStopwatch, "#4FAAFF", primaryValueTitle, primaryValue, secondaryValueTitle, secondaryValue);
            insights.Add(insight);
        }

        private void TryAddGroupRidePerformanceInsight(ITrainingActivity activity, EventDetail eventDetail)
        {
            // The check requires both a group-ride activity type and event detail of the
            // group-ride subtype.
            if (activity.ActivityType != ActivityTrainingType.GroupRide || !(eventDetail is EventGroupRideDetail groupRideDetail))
            {
                return;
            }

            // The group leader gets a title-only card and skips the power-saving check.
            if (groupRideDetail.LeaderId == activity.UserSnapshot.FirebaseUid)
            {
                var insightForLeader = new ActivitySummaryInsightViewModel(I18n.Get("ActivitySummaryInsightsGroupRiderLeaderTitle"), IconLeader, "#FCCD00");
                insights.Add(insightForLeader);
                return;
            }

            // A missing saving counts as 0. A fraction of 0.234 becomes 23.4, and the cast below
            // truncates it to "23 %".
            var powerSavingPercentage = activity.GroupRidePowerSavingPercentage.GetValueOrDefault() * 100D;
            // Average power is only used as a gate: without power stats no performance card is
            // added, although its value is not shown.
            var averagePower = activity.TimeseriesStats.TryGetValue(SydenorAttribute.Power, out var powerStats) ? powerStats.Avg : double.NaN;
            if (double.IsNaN(averagePower))
            {
                return;
            }

            var title = I18n.Get("ActivitySummaryInsightsGroupRidePerformanceTitle");
            var primaryValueTitle = I18n.Get("ActivitySummaryInsightsGroupRidePerformancePowerSavings");
            var primaryValue = $"{(int)powerSavingPercentage} %";
            var insight = new ActivitySummaryInsightViewModel(title, IconPower, "#8F8BA7", primaryValueTitle, primaryValue);
            insights.Add(insight);
        }

        private static bool WasRouteCompleted(ITrainingActivity activity)
        {
            // Workout activity types never count as a completed route, which blocks both route
            // insights for them.
            switch (activity.ActivityType)
            {
                case ActivityTrainingType.PowerControlWorkout:
                case ActivityTrainingType.SlopeControlWorkout:
                case ActivityTrainingType.Workout:
                case ActivityTrainingType.WorkoutFtpTest:
                    return false;
            }

            if (activity.CompletionPercentage != null)
            {
                // Completion within 0.01 of 1 counts as finished: 0.995 passes, 0.98 does not, and
                // a null percentage never does.
                return Math.Abs(activity.CompletionPercentage.Value - 1D) < 0.01f;
            }

            return false;
        }

        private static string FormatTime(TimeSpan time)
        {
            return TimeFormatter.Format(time.TotalSeconds, TimeFormat.Style1);
        }
    }
}
