/*
 * Container ids for the challenge task grid and the challenge swimlanes and grids.
 */
namespace Sydenor.Backend.Challenge.Content
{
    public static class ChallengeContent
    {
        public const string ChallengeTasksGridContainerId = "ChallengeTasksGridContainerId";
        
        /// <summary>
        /// The value drops the SwimLane part that the constant's name carries.
        /// </summary>
        public const string RecommendedChallengesSwimLaneContainerId = "RecommendedChallengesContainerId";
        public const string UserChallengesSwimLaneContainerId = "UserChallengesSwimLaneContainerId";
        public const string AvailableChallengesSwimLaneContainerId = "AvailableChallengesSwimLaneContainerId";
        public const string CompletedChallengesSwimLaneContainerId = "CompletedChallengesSwimLaneContainerId";
        /// <summary>
        /// This is the same string as AchievementsContent.CompletedChallengesGridContainerId.
        /// </summary>
        public const string CompletedChallengesGridContainerId = "CompletedChallengesGridContainerId";
    }
}
