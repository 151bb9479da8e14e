/*
 * Container ids for a global challenge's stages, progress, special reward and leaderboard
 * sections; each value equals its constant's name.
 */
namespace Sydenor.Backend.GlobalChallenge.Content
{
    public static class GlobalChallengeContent
    {
        public const string StagesSwimLaneContainerId = "StagesSwimLaneContainerId";
        public const string ProgressContainerId = "ProgressContainerId";
        public const string SpecialRewardContainerId = "SpecialRewardContainerId";       
        public const string LeaderboardContainerId = "LeaderboardContainerId";
    }
}
