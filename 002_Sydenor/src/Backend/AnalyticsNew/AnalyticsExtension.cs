/*
 * Maps app-side models and enums to the values reported to analytics. Each method is a standalone
 * extension: a subscription becomes a subscription tier, an activity training type becomes a
 * coarser training category, and several enums become the strings sent as analytic values. The
 * methods share no state and none keeps any.
 */
#region

using ArApp.Bff.Model.Response.TrialChallenge;
using PeldaRia.Analytics.Model;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.TrialChallenge.Model;

#endregion

namespace Sydenor.Backend.AnalyticsNew
{
    public static class AnalyticsExtension
    {
        /// <summary>
        /// Checks run in a fixed order and the first match wins, so reordering them changes
        /// results. A subscription that is valid and in an active trial fails the first test and
        /// returns Trial. One that is expired, out of trial, paused and has an available
        /// subscription skips Cancelled because of the pause and ends as Paused.
        /// </summary>
        public static AnalyticsSubscriptionType ToAnalyticsSubscriptionType(this UserSubscription subscription)
        {
            if (subscription.IsValid && !subscription.IsInTrial)
            {
                return AnalyticsSubscriptionType.Premium;
            }

            if (subscription.IsTrialActive)
            {
                return AnalyticsSubscriptionType.Trial;
            }
            
            if (subscription.IsExpired && !subscription.IsInTrial && subscription.HasAvailableSubscription && !subscription.IsPaused)
            {
                return AnalyticsSubscriptionType.Cancelled;
            }
            
            // Reached only after the Trial check failed, so this covers a trial that has lapsed.
            if (subscription.IsExpired && subscription.IsInTrial)
            {
                return AnalyticsSubscriptionType.Expired;
            }

            if (subscription.IsPaused)
            {
                return AnalyticsSubscriptionType.Paused;
            }

            // Anything matching no earlier rule, including a subscription with none of the tested
            // flags set, reports as Free.
            return AnalyticsSubscriptionType.Free;
        }

        /// <summary>
        /// Several activity kinds collapse into one category: both workout kinds report as Workout,
        /// and races and group rides report as Event. Any kind not listed falls back to Training.
        /// </summary>
        public static AnalyticTrainingType ToAnalyticTrainingType(this ActivityTrainingType activityTrainingType)
        {
            return activityTrainingType switch
            {
                ActivityTrainingType.Route => AnalyticTrainingType.Training,
                ActivityTrainingType.Workout => AnalyticTrainingType.Workout,
                ActivityTrainingType.WorkoutFtpTest => AnalyticTrainingType.Workout,
                ActivityTrainingType.Race => AnalyticTrainingType.Event,
                ActivityTrainingType.GroupRide => AnalyticTrainingType.Event,
                ActivityTrainingType.PowerControlWorkout => AnalyticTrainingType.PowerControlWorkout,
                _ => AnalyticTrainingType.Training,
            };
        }

        /// <summary>
        /// Unlisted modes report their enum member name lower-cased.
        /// </summary>
        public static string ToAnalyticValue(this AnalyticPanoramaModeType modeType)
        {
            return modeType switch
            {
                AnalyticPanoramaModeType.Training => "training",
                AnalyticPanoramaModeType.Spectator => "spectator",
                _ => modeType.ToString().ToLower(),
            };
        }

        /// <summary>
        /// Unlike the panorama mapping, the member name keeps its original casing, for listed and
        /// unlisted values alike.
        /// </summary>
        public static string ToAnalyticValue(this VideoPlayerPreference pref)
        {
            return pref switch
            {
                VideoPlayerPreference.Compatibility => nameof(VideoPlayerPreference.Compatibility),
                VideoPlayerPreference.None => nameof(VideoPlayerPreference.None),
                VideoPlayerPreference.HighQuality => nameof(VideoPlayerPreference.HighQuality),
                _ => pref.ToString(),
            };
        }

        /// <summary>
        /// Listed task types use snake_case strings, while any other type reports its enum member
        /// name as is, with no conversion.
        /// </summary>
        public static string ToContextAnalyticValue(this TrialChallengeTaskType type)
        {
            return type switch
            {
                TrialChallengeTaskType.DoWorkout => "do_workout",
                TrialChallengeTaskType.RideRoute => "ride_route",
                TrialChallengeTaskType.RideTimeTrial => "ride_time_trial",
                _ => type.ToString(),
            };
        }

        /// <summary>
        /// Only email-and-password login has a provider string; every other auth type reports an
        /// empty string.
        /// </summary>
        public static string ToAnalyticValue(this AuthType loginType)
        {
            return loginType == AuthType.EmailPass ? "email" : string.Empty;
        }
    }
}
