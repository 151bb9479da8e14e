/*
 * Holds the converted global challenge as mutable plain objects. These cover challenge-wide
 * details, per-stage targets and rewards, promotional and real rewards, virtual rewards and the
 * current user's participation. GlobalChallengeManager returns the top-level type from
 * GetChallengeDataAsync and passes it to OnDataLoaded. Reference-typed members start out as empty
 * objects or lists, so a freshly created instance can be walked without null checks, though any
 * setter can still replace them with null.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string LogoUrl { get; set; }
        public string WebUrl { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double CurrentMeters { get; set; }
        public double MetersPerTierToQualify { get; set; }
        /// <summary>
        /// PromoReward is a single real-reward record, kept apart from the RealRewards list.
        /// </summary>
        public GlobalChallengeRealRewardsData PromoReward { get; set; } = new GlobalChallengeRealRewardsData();
        public GlobalChallengeVirtualRewardsData VirtualRewards { get; set; } = new GlobalChallengeVirtualRewardsData();
        /// <summary>
        /// Stages holds the challenge's stage definitions, while the user's own per-stage progress
        /// is kept separately in UserData.Stages.
        /// </summary>
        public List<GlobalChallengeStageData> Stages { get; set; } = new List<GlobalChallengeStageData>();
        public List<GlobalChallengeRealRewardsData> RealRewards { get; set; } = new List<GlobalChallengeRealRewardsData>();
        public GlobalChallengeUserData UserData { get; set; } = new GlobalChallengeUserData();
        public int RegisteredUsersCount { get; set; }
        public string GradientStopColor { get; set; }
        public string GradientStartColor { get; set; }
        public string TrophyBadgeUrl { get; set; }
    }

    public class GlobalChallengeVirtualRewardsData
    {
        public int Coins { get; set; }
        public int Experience { get; set; }
        /// <summary>
        /// Parts starts as an empty list, created through a target-typed new().
        /// </summary>
        public List<GlobalChallengeVirtualRewardAvatarPartData> Parts { get; set; } = new();
    }

    public class GlobalChallengeVirtualRewardAvatarPartData
    {
        public string Id { get; set; }
        public string ImageUrl { get; set; }
    }

    public class GlobalChallengeStageData
    {
        public string Id { get; set; }
        public string BadgeUrl { get; set; }
        public GlobalChallengeStageState State { get; set; }
        public double TargetMeters { get; set; }
        public GlobalChallengeVirtualRewardsData VirtualRewards { get; set; } = new GlobalChallengeVirtualRewardsData();
        public List<GlobalChallengeRealRewardsData> RealRewards { get; set; } = new List<GlobalChallengeRealRewardsData>();
    }

    public class GlobalChallengeRealRewardsData
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// Per-user state: overall joined, completed and claimed flags, plus a list of stage entries
    /// that each carry their own Id, meters and flags.
    /// </summary>
    public class GlobalChallengeUserData
    {
        public bool Joined { get; set; }
        public bool Completed { get; set; }
        public bool RewardClaimed { get; set; }
        public List<GlobalChallengeUserStageData> Stages { get; set; } = new List<GlobalChallengeUserStageData>();
    }

    public class GlobalChallengeUserStageData
    {
        public string Id { get; set; }
        public double Meters { get; set; }
        public bool Completed { get; set; }
        public bool RewardClaimed { get; set; }
    }
}
