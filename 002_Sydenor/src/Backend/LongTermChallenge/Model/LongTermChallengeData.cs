/*
 * Holds a long-term challenge as plain data: its dates and images, an ordered list of stages with
 * their unlock state and rewards, and the user's progress. The user's progress is a separate list
 * of stage entries, matched to the challenge stages by stage Id. The query methods only read these
 * lists. Completion checks look up the user list once per stage. The progress value combines stage
 * unlock dates with completion to place the user between the first and last stage. Null lists in
 * the lookups give false, null or zero instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.LongTermChallenge.Model
{
    /// <summary>
    /// A long-term challenge: stages that unlock one after another, and the user's progress in them.
    /// </summary>
    public class LongTermChallengeData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RegisteredUsersCount { get; set; }
        public string ImageUrl { get; set; }
        public string MapImageUrl { get; set; }
        public string CompletedStageBadgeUrl { get; set; }
        public List<LongTermChallengeStageData> Stages { get; set; } = new List<LongTermChallengeStageData>();
        public LongTermChallengeUserData UserData { get; set; } = new LongTermChallengeUserData();

        /// <summary>
        /// StartDate goes through ToUniversalTime, so a Local or Unspecified kind is taken as local
        /// time and shifted before the comparison, while a Utc kind is compared as is; EndDate
        /// below works the same way.
        /// </summary>
        public bool HasStarted() => DateTime.UtcNow >= StartDate.ToUniversalTime();

        public bool HasEnded() => DateTime.UtcNow >= EndDate.ToUniversalTime();

        /// <summary>
        /// True only when the user list has an entry with this Id marked completed; a null
        /// UserData, a null user Stages list or no matching entry gives false.
        /// </summary>
        public bool UserCompletedStage(string stageId) =>
            UserData?.Stages?.Any(s => s.Id == stageId && s.HasCompleted) == true;

        /// <summary>
        /// A null or empty stage list counts as not completed, so the progress value never reports
        /// 1 for a challenge without stages.
        /// </summary>
        public bool UserCompletedAllStages() =>
            Stages != null && Stages.Count > 0 && Stages.All(s => UserCompletedStage(s.Id));

        /// <summary>
        /// The stage to ride now: the last one that is unlocked; null before the first unlocks.
        /// </summary>
        public LongTermChallengeStageData GetCurrentStage() => Stages?.LastOrDefault(s => s.IsUnlocked);

        /// <summary>
        /// The first stage in list order that is still locked; null when every stage is unlocked or
        /// the list is null.
        /// </summary>
        public LongTermChallengeStageData GetNextToUnlockStage() => Stages?.FirstOrDefault(s => !s.IsUnlocked);

        /// <summary>
        /// The main reward is the first avatar part of the last stage.
        /// </summary>
        public LongTermChallengeStageRewardAvatarPartData GetMainReward() =>
            Stages?.LastOrDefault()?.Rewards?.Parts?.FirstOrDefault();

        /// <summary>
        /// 0..1 along the stages' unlock times, up to the last completed stage (1 when all are
        /// completed), as the progress bars place their stage markers.
        /// </summary>
        public float GetUserChallengeProgressValue()
        {
            if (Stages == null || Stages.Count == 0)
                return 0;
            if (UserCompletedAllStages())
                return 1;

            // Taken in list order, not by date, so the result relies on the first and last entries
            // holding the earliest and latest unlock dates.
            var lastCompleted = Stages.LastOrDefault(s => UserCompletedStage(s.Id));
            var first = Stages.First().UnlockDate;
            var last = Stages.Last().UnlockDate;
            // Gives zero when nothing is completed, a date is missing, or the first and last dates
            // are equal; the last case also keeps the division below from dividing by zero.
            if (lastCompleted?.UnlockDate == null || first == null || last == null || last <= first)
                return 0;

            // Example: the first stage unlocks on day 0, the last on day 30, and the last
            // completed stage unlocked on day 10, giving 10/30 ≈ 0.33; completing only the first
            // stage gives 0.
            return (float)((lastCompleted.UnlockDate.Value - first.Value).TotalSeconds / (last.Value - first.Value).TotalSeconds);
        }
    }

    public class LongTermChallengeStageData
    {
        public string Id { get; set; }
        public int TaskId { get; set; }
        public string BadgeUrl { get; set; }
        public string CompletedBadgeUrl { get; set; }
        public float RelativeBadgePositionX { get; set; }
        public float RelativeBadgePositionY { get; set; }
        public DateTime? UnlockDate { get; set; }
        public bool IsUnlocked { get; set; }
        public LongTermChallengeStageRewardData Rewards { get; set; }
        public LongTermChallengeStageRewardData YearlyPlanRewards { get; set; }
    }

    public class LongTermChallengeUserData
    {
        public bool HasJoined { get; set; }
        public List<LongTermChallengeUserStageData> Stages { get; set; } = new List<LongTermChallengeUserStageData>();
    }

    public class LongTermChallengeUserStageData
    {
        public string Id { get; set; }
        public bool HasCompleted { get; set; }
    }

    public class LongTermChallengeStageRewardData
    {
        public int Coins { get; set; }
        public int Experience { get; set; }
        public List<LongTermChallengeStageRewardAvatarPartData> Parts { get; set; } = new List<LongTermChallengeStageRewardAvatarPartData>();
    }

    public class LongTermChallengeStageRewardAvatarPartData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }
}
