/*
 * Holds one career achievement as read from JSON and adds helpers for it: deep copies, completion
 * and unlock checks, reward lookups, progress sums and display strings. Both start and completion
 * depend on timestamps that stay at DateTime.MinValue until they are set. IsCompleted can also add
 * pending in-app increments to the stored goal progress, matching goals by id and converting each
 * id to a goal name with ToAchievementGoalName. IsUnlocked and IsInProgress build on IsCompleted,
 * and GetAchievementProgressStrings turns numeric progress into the text parts shown for each
 * achievement type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.Achievement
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

        [JsonPropertyName("startedAt")]
        [JsonConverter(typeof(NullSkipConverter<DateTime>))]
        public DateTime StartedAt;

        [JsonPropertyName("unlockedAt")]
        [JsonConverter(typeof(NullSkipConverter<DateTime>))]
        public DateTime UnlockedAt;
        
        [JsonPropertyName("goalsToAchieve")]
        public List<CareerAchievementGoalData> GoalsDefinitions;
        
        [JsonPropertyName("goalsProgress")]
        public List<CareerAchievementGoalData> GoalsProgress;
        
        public AchievementType Type { get; set; }
    }
    
    public static class CareerAchievementDataExtension
    {
        /// <summary>
        /// Builds a new instance and copies the badge and both goal lists element by element, so
        /// changes to the copy's badges or goals do not reach the source. Strings and value fields
        /// are assigned directly, and a null badge or null list stays null.
        /// </summary>
        public static CareerAchievementData DeepCopy(this CareerAchievementData source)
        {
            if (source == null)
            {
                return null;
            }
            
            return new CareerAchievementData
            {
                FirebaseUid = source.FirebaseUid,
                Type = source.Type,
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
        }
        
        public static CareerAchievementGoalData DeepCopy(this CareerAchievementGoalData source)
        {
            if (source == null)
            {
                return null;
            }
            
            return new CareerAchievementGoalData()
            {
                Id = source.Id,
                Value = source.Value
            };
        }

        /// <summary>
        /// Private helper, called only by the CareerBadgeData copy to copy its template.
        /// </summary>
        private static TemplateBadgeData DeepCopy(this TemplateBadgeData source)
        {
            if (source == null)
            {
                return null;
            }
            
            return new TemplateBadgeData()
            {
                HighResolutionUrl = source.HighResolutionUrl,
                LowResolutionUrl = source.LowResolutionUrl,
                TextColor = source.TextColor
            };
        }
        
        public static CareerBadgeData DeepCopy(this CareerBadgeData source)
        {
            if (source == null)
            {
                return null;
            }
            
            return new CareerBadgeData()
            {
                Id = source.Id,
                Title = source.Title,
                Url = source.Url,
                LockedUrl = source.LockedUrl,
                Template = source.Template?.DeepCopy()
            };
        }
        
        /// <summary>
        /// A set UnlockedAt always wins. Otherwise the result is false when there are no
        /// increments, so a call with no argument reports only an unlock that is already recorded.
        /// With increments, each definition is checked against its matching progress entries plus
        /// the increment stored under the goal's name, or 0 if none. Example: distanceInMeters
        /// target 5000, progress 4200 and increment 1000 give 5200, which passes. An increment of
        /// 500 gives 4700, and the method returns false at once.
        /// </summary>
        public static bool IsCompleted(this CareerAchievementData thiz, Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> increments = null)
        {
            if (thiz.UnlockedAt != DateTime.MinValue)
            {
                return true;
            }
            
            if (increments == null)
            {
                return false;
            }
            
            int completedGoals =  0;
            
            foreach (var goal in thiz.GoalsDefinitions)
            {
                foreach (var progress in thiz.GoalsProgress)
                {
                    if (progress.Id.Equals(goal.Id))
                    {
                        // Ids outside the four known names map to Unknown and use whatever
                        // increment is stored under that key, or 0 if there is none.
                        double increment = increments.TryGetValue(goal.Id.ToAchievementGoalName(), out var incrementGoal) ? incrementGoal.Value : 0;

                        if (progress.Value + increment < goal.Value)
                        {
                            return false;
                        }

                        completedGoals++;
                    }
                }
            }
            
            // A definition with no matching progress entry adds nothing to the count, so it makes
            // the result false.
            return completedGoals == thiz.GoalsDefinitions.Count;
        }

        /// <summary>
        /// The checks run in order. No predecessor id returns true, this achievement already
        /// unlocked returns true, and a predecessor missing from allAchievements returns true.
        /// Otherwise the predecessor's own UnlockedAt decides. Both IsCompleted calls pass no
        /// increments, so pending progress is not considered.
        /// </summary>
        public static bool IsUnlocked(this CareerAchievementData achievement, List<CareerAchievementData> allAchievements)
        {
            if (string.IsNullOrEmpty(achievement.PreviousAchievementId))
            {
                return true;
            }

            if (achievement.IsCompleted())
            {
                return true;
            }

            var previousAchievement = allAchievements.FirstOrDefault(a => a.Id == achievement.PreviousAchievementId);

            if (previousAchievement == null)
            {
                return true;
            }

            return previousAchievement.IsCompleted();
        }
        
        public static async Task<AvatarPartItem> GetRewardItem(this CareerAchievementData achievement, IUserAvatarManager userAvatarManager)
        {
            // A null or empty id returns null without calling the manager.
            return string.IsNullOrEmpty(achievement.RewardItemId) ? null : await userAvatarManager.GetAvatarPartItemById(achievement.RewardItemId);
        }
       
        public static async Task<AvatarPresetData> GetRewardPreset(this CareerAchievementData achievement, IUserAvatarManager userAvatarManager)
        {
            return string.IsNullOrEmpty(achievement.RewardPresetId) ? null : await userAvatarManager.GetPresetById(achievement.RewardPresetId);
        }
        
        public static bool IsStarted(this CareerAchievementData thiz)
        {
            return thiz.StartedAt != DateTime.MinValue;
        }

        public static bool IsInProgress(this CareerAchievementData thiz)
        {
            // Calls IsCompleted without increments, so only a set UnlockedAt ends the in-progress
            // state.
            return thiz.IsStarted() && !thiz.IsCompleted();
        }
        
        public static double GetProgress(this CareerAchievementData thiz)
        {
            var totalAchievementGoals = thiz.GoalsDefinitions.Sum(g => g.Value);
            var totalProgressGoalsAchieved = thiz.GoalsProgress.Sum(p => p.Value);

            // Divides the summed progress by the summed targets across all goals. The result is
            // not capped, so overshooting a goal gives more than 1. Example: targets 3000 and 2000
            // with progress 2500 and 0 give 0.5.
            return totalProgressGoalsAchieved / totalAchievementGoals;
        }
        
        public static List<CareerAchievementData> DeepCopy(this List<CareerAchievementData> thiz)
        {
            // Copies each element with the single-achievement DeepCopy.
            return thiz.Select(a => a.DeepCopy()).ToList();
        }
        
        /// <summary>
        /// Returns the current value text, the goal text and a unit label. For distance, climb and
        /// calories, the first two items are element 0 of each formatted array, and the label is
        /// element 1 of the goal's array. Moving time has no separate label and returns a single
        /// space. Activity and challenge counts use invariant-culture numbers with an empty label.
        /// Any other type returns three empty strings.
        /// </summary>
        public static (string, string, string) GetAchievementProgressStrings(this AchievementType type, double currentProgress, double totalGoal, UnitSystem unitSystem)
        {
            switch (type)
            {
                case AchievementType.DistanceType:
                {
                    string[] currentValueDistance = Units.FormatDistanceParts(currentProgress, unitSystem);
                    string[] totalGoalDistance = Units.FormatDistanceParts(totalGoal, unitSystem);
                    return(currentValueDistance[0], totalGoalDistance[0], totalGoalDistance[1]);
                }
                case AchievementType.ClimbType:
                {
                    string[] currentValueClimb = Units.FormatClimbParts(currentProgress, unitSystem);
                    string[] totalGoalClimb = Units.FormatClimbParts(totalGoal, unitSystem);
                    return (currentValueClimb[0], totalGoalClimb[0], totalGoalClimb[1]);
                }
                case AchievementType.CaloriesType:
                {
                    string[] currentValueCalories = Units.FormatCaloriesParts(currentProgress);
                    string[] totalGoalCalories = Units.FormatCaloriesParts(totalGoal);
                    return (currentValueCalories[0], totalGoalCalories[0], totalGoalCalories[1]);
                }
                case AchievementType.MovingTimeType:
                {
                    string currentValueMovingTime = TimeFormatter.Format(currentProgress, TimeFormat.Style10);
                    string totalGoalMovingTime = TimeFormatter.Format(totalGoal, TimeFormat.Style10);
                    return (currentValueMovingTime, totalGoalMovingTime, " ");
                }
                case AchievementType.ActivityType:
                case AchievementType.ChallengeType:
                {
                    string currentValue = currentProgress.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    string totalGoalValue = totalGoal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    return (currentValue, totalGoalValue, string.Empty);
                }
                default:
                    return (string.Empty, string.Empty, string.Empty);
            }
        }
        
        public static double GetCurrent(this CareerAchievementData achievement)
        {
            var current = achievement.GoalsProgress.Sum(g => g.Value);
            var total = achievement.GoalsDefinitions.Sum(g => g.Value);

            // Caps the summed progress at the summed targets. For example, progress 7 against a
            // total of 5 returns 5.
            return current > total ? total : current;
        }
    }
}
