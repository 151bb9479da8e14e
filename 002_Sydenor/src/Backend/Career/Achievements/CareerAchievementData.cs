/*
 * Models a career achievement read from and written to JSON, with extension methods that copy it,
 * classify it by its first goal, judge completion and unlock state, fetch its avatar rewards and
 * build display strings. GoalsDefinitions holds the target for each goal id, and GoalsProgress
 * holds the value the user has reached under the same ids. A value in UnlockedAt other than
 * DateTime.MinValue marks the achievement as done. Goal values are judged only when IsCompleted is
 * given pending increments. Several helpers read both lists without null checks, so the data must
 * supply them.
 */
using Sydenor.Backend.Storage;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Career.Achievements
{
    [Serializable]
    public class CareerAchievementData : BaseData
    {
        [JsonPropertyName("id")]
        public string Id;
        
        [JsonPropertyName("successorOf")]
        public string PreviousAchievementId;

        [JsonPropertyName("title")]
        public string Title;
        
        [JsonPropertyName("description")]
        public string Description;

        [JsonPropertyName("notificationOnly")]
        public bool NotificationOnly;

        [JsonPropertyName("outdoor")]
        public bool IsOutdoor;

        [JsonPropertyName("badgeToReward")]
        public CareerBadgeData Badge;
        
        [JsonPropertyName("partId")]
        public string RewardItemId;
        
        [JsonPropertyName("presetId")]
        public string RewardPresetId;

        [JsonPropertyName("experience")]
        public int ExperienceReward;

        [JsonPropertyName("coins")]
        public int CoinsReward;

        [JsonPropertyName("points")]
        public int AchievementPoints;

        /// <summary>
        /// DateTime.MinValue, the default, means the achievement has no start time, and IsStarted
        /// checks for that value.
        /// </summary>
        [JsonPropertyName("startedAt")]
        [JsonConverter(typeof(NullSkipConverter<DateTime>))]
        public DateTime StartedAt;

        /// <summary>
        /// Stays at DateTime.MinValue until the achievement is unlocked, and any other value makes
        /// IsCompleted return true at once.
        /// </summary>
        [JsonPropertyName("unlockedAt")]
        [JsonConverter(typeof(NullSkipConverter<DateTime>))]
        public DateTime UnlockedAt;

        /// <summary>
        /// Holds the target value for each goal id, and only the first entry decides the
        /// achievement type.
        /// </summary>
        [JsonPropertyName("goalsToAchieve")]
        public List<CareerAchievementGoalData> GoalsDefinitions;
        
        [JsonPropertyName("goalsProgress")]
        public List<CareerAchievementGoalData> GoalsProgress;
    }

    public static class CareerAchievementDataExtension
    {
        /// <summary>
        /// Builds a new instance field by field, FirebaseUid included, and copies the badge and
        /// each goal entry through their own DeepCopy, so the copy gets new badge and goal objects;
        /// a null source or null list stays null.
        /// </summary>
        public static CareerAchievementData DeepCopy(this CareerAchievementData source) => 
            source == null ? null : new CareerAchievementData
            {
                FirebaseUid = source.FirebaseUid,
                Id = source.Id,
                PreviousAchievementId = source.PreviousAchievementId,
                Title = source.Title,
                NotificationOnly = source.NotificationOnly,
                IsOutdoor = source.IsOutdoor,
                Badge = source.Badge?.DeepCopy(),
                RewardItemId = source.RewardItemId,
                RewardPresetId = source.RewardPresetId,
                ExperienceReward = source.ExperienceReward,
                CoinsReward = source.CoinsReward,
                AchievementPoints = source.AchievementPoints,
                StartedAt = source.StartedAt,
                UnlockedAt = source.UnlockedAt,
                GoalsDefinitions = source.GoalsDefinitions?.Select(g => g.DeepCopy()).ToList(),
                GoalsProgress = source.GoalsProgress?.Select(g => g.DeepCopy()).ToList(),
                Description = source.Description,
            };

        public static CareerAchievementGoalData DeepCopy(this CareerAchievementGoalData source) =>
            source == null ? null : new CareerAchievementGoalData
            {
                Id = source.Id,
                Value = source.Value,
            };

        public static CareerBadgeData DeepCopy(this CareerBadgeData source) => 
            source == null ? null : new CareerBadgeData
            {
                Id = source.Id,
                Title = source.Title,
                Url = source.Url,
                LockedUrl = source.LockedUrl,
            };

        /// <summary>
        /// Maps the first goal definition's id to a type, with outdoor and indoor ids sharing a
        /// type. Ids listed as Unknown, any unlisted id and an empty definition list all give
        /// Unknown. GoalsDefinitions must not be null.
        /// </summary>
        public static AchievementType GetAchievementType(this CareerAchievementData achievementData)
        {
            var goal = achievementData.GoalsDefinitions.FirstOrDefault();
            if (goal == null)
                return AchievementType.Unknown;

            return goal.Id switch
            {
                "outdoorDistanceInMeters" => AchievementType.Distance,
                "distanceInMeters" => AchievementType.Distance,
                "elevationInMeters" => AchievementType.Elevation,
                "kilocaloriesBurned" => AchievementType.Calories,
                "movingTimeInSeconds" => AchievementType.Duration,
                "outdoorMovingTimeInSeconds" => AchievementType.Duration,
                "outdoorKilocaloriesBurned" => AchievementType.Calories,
                "outdoorElevationInMeters" => AchievementType.Elevation,
                "countriesVisitedCount" => AchievementType.CountriesVisited,
                "workoutsCompletedCount" => AchievementType.WorkoutsCompleted,
                "routesCompleted" => AchievementType.Unknown,
                "workoutsCompleted" => AchievementType.Unknown,
                "anyRouteRidden" => AchievementType.Unknown,
                "anyWorkoutDone" => AchievementType.Unknown,
                _ => AchievementType.Unknown,
            };
        }

        /// <summary>
        /// Unlocked means complete, and with no increments nothing else counts. Otherwise each
        /// definition is matched to progress entries with the same id, the pending increment for
        /// that goal is added, and any shortfall returns false. Example: a target of 10000 with
        /// progress 9500 and an increment of 600 gives 10100, so a single-goal achievement is
        /// complete; with an increment of 400 the sum is 9900 and the method returns false.
        /// </summary>
        public static bool IsCompleted(this CareerAchievementData thiz,
            Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> increments = null)
        {
            if (thiz.UnlockedAt != DateTime.MinValue)
                return true;

            if (increments == null)
                return false;

            var completedGoalsCount = 0;
            foreach (var goal in thiz.GoalsDefinitions)
            foreach (var progress in thiz.GoalsProgress)
            {
                if (!progress.Id.Equals(goal.Id))
                    continue;

                // A goal with no entry in increments adds 0, so only the stored progress counts
                // for it.
                var increment = increments.TryGetValue(goal.Id.ToAchievementGoalName(), out var inc) ? inc.Value : 0;
                if (progress.Value + increment < goal.Value)
                    return false;

                completedGoalsCount++;
            }

            // A definition without a progress entry leaves the count short, so the result is
            // false; a repeated progress id is counted once per repeat.
            return completedGoalsCount == thiz.GoalsDefinitions.Count;
        }

        /// <summary>
        /// Open when there is no predecessor, when the achievement is already unlocked, or when the
        /// predecessor is missing from allAchievements; otherwise the predecessor must itself be
        /// unlocked. Both completion checks pass no increments, so only UnlockedAt is read.
        /// </summary>
        public static bool IsUnlocked(this CareerAchievementData achievement, List<CareerAchievementData> allAchievements)
        {
            if (string.IsNullOrEmpty(achievement.PreviousAchievementId))
                return true;

            if (achievement.IsCompleted())
                return true;

            var previousAchievement = allAchievements.FirstOrDefault(a => a.Id == achievement.PreviousAchievementId);
            if (previousAchievement == null)
                return true;

            return previousAchievement.IsCompleted();

        }

        /// <summary>
        /// Returns null without calling the manager when no reward item id is set; otherwise it
        /// returns the manager's lookup result as is.
        /// </summary>
        public static async Task<AvatarPartItem> GetRewardItem(this CareerAchievementData achievement, IUserAvatarManager userAvatarManager)
        {
            if (string.IsNullOrEmpty(achievement.RewardItemId))
                return null;

            var itemResults = await userAvatarManager.GetAvatarPartItemById(achievement.RewardItemId);
            return itemResults;
        }

        public static async Task<AvatarPresetData> GetRewardPreset(this CareerAchievementData achievement, IUserAvatarManager userAvatarManager)
        {
            if (string.IsNullOrEmpty(achievement.RewardPresetId))
                return null;

            var preset = await userAvatarManager.GetPresetById(achievement.RewardPresetId);
            return preset;
        }

        public static bool IsStarted(this CareerAchievementData thiz)
        {
            return thiz.StartedAt != DateTime.MinValue;
        }

        /// <summary>
        /// Calls IsCompleted without increments, so "in progress" means started and not yet
        /// unlocked, whatever the goal values say.
        /// </summary>
        public static bool IsInProgress(this CareerAchievementData thiz)
        {
            return thiz.IsStarted() && !thiz.IsCompleted();
        }

        /// <summary>
        /// Divides summed progress by summed targets across all goals, without clamping, so the
        /// result can exceed 1. Example: targets of 100 and 50 with progress of 75 and 50 give 125
        /// / 150 ≈ 0.83. A total of zero gives NaN or infinity under double division.
        /// </summary>
        public static double GetProgress(this CareerAchievementData thiz)
        {
            var totalGoal = thiz.GoalsDefinitions.Sum(g => g.Value);
            var userProgress = thiz.GoalsProgress.Sum(p => p.Value);
            return userProgress / totalGoal;
        }
        
        public static double GetTotalGoalTargetValue(this CareerAchievementData achievement)
        {
            return achievement.GoalsDefinitions.Sum(g => g.Value);
        }
        
        /// <summary>
        /// Copies each element through the single-item DeepCopy, so null elements stay null; the
        /// list itself must not be null.
        /// </summary>
        public static List<CareerAchievementData> DeepCopy(this List<CareerAchievementData> thiz)
        {
            return thiz.Select(a => a.DeepCopy()).ToList();
        }
        
        /// <summary>
        /// Returns the current value, the required value and the required unit as strings, picked
        /// by GetAchievementType. GetCurrent caps the current value at the total target. The unit
        /// formatters return a value part and a unit part, and only the required unit is kept.
        /// Duration and count types return an empty unit, and Unknown returns three empty strings.
        /// </summary>
        public static (string currentValueFormattedValue, string requiredValueFormattedValue, string requiredValueFormattedUnit) GetAchievementProgressStrings(this CareerAchievementData achievement, UnitSystem unitSystem)
        {
            var type = achievement.GetAchievementType();
            
            switch (type)
            {
                case AchievementType.Distance:
                {
                    var current = Units.FormatDistanceParts(achievement.GetCurrent(), unitSystem);
                    var required = Units.FormatDistanceParts(achievement.GoalsDefinitions.Sum(g => g.Value), unitSystem);
                    return (current[0], required[0], required[1]);
                }
                case AchievementType.Elevation:
                {
                    var current = Units.FormatClimbParts(achievement.GetCurrent(), unitSystem);
                    var required = Units.FormatClimbParts(achievement.GoalsDefinitions.Sum(g => g.Value), unitSystem);
                    return (current[0], required[0], required[1]);
                }
                case AchievementType.Calories:
                {
                    var current = Units.FormatCaloriesParts(achievement.GetCurrent());
                    var required = Units.FormatCaloriesParts(achievement.GoalsDefinitions.Sum(g => g.Value));
                    return (current[0], required[0], required[1]);
                }
                case AchievementType.Duration:
                {
                    // Duration goal ids measure seconds, and they are formatted in one style with
                    // no separate unit.
                    var current = TimeFormatter.Format(achievement.GetCurrent(), TimeFormat.Style10);
                    var required = TimeFormatter.Format(achievement.GoalsDefinitions.Sum(g => g.Value), TimeFormat.Style10);
                    return (current, required, string.Empty);
                }
                case AchievementType.CountriesVisited:
                case AchievementType.WorkoutsCompleted:
                {
                    var current = achievement.GetCurrent().ToString();
                    var required = achievement.GoalsDefinitions.Sum(g => g.Value).ToString();
                    return (current, required, string.Empty);
                }
                default:
                    return (string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Sums progress and caps it at the summed targets; for example, progress of 12000 against
        /// a 10000 target returns 10000.
        /// </summary>
        private static double GetCurrent(this CareerAchievementData achievement)
        {
            var current = achievement.GoalsProgress.Sum(g => g.Value);
            var goal = achievement.GoalsDefinitions.Sum(g => g.Value);
            return current > goal ? goal : current;
        }
    }
}
