/*
 * Checks that a long-term challenge turned into its model by ConvertToModel tracks which stage is
 * current, which unlocks next, and how far the user has come. Stage dates are offsets from today,
 * so the result does not depend on the day the test runs. Later steps change the model's user
 * stages directly to move the progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.LongTermChallenge;
using Xunit;

namespace Sydenor.Tests.Backend.LongTermChallenge
{
    public class LongTermChallengeDataTests
    {
        /// <summary>
        /// Builds a stage that unlocks unlockDay days from today's UTC midnight, with empty reward
        /// part lists.
        /// </summary>
        private static LongTermChallengeStageContractData Stage(string id, int unlockDay) => new LongTermChallengeStageContractData
        {
            Id = id,
            TaskId = id,
            UnlockDateUtc = DateTime.UtcNow.Date.AddDays(unlockDay),
            Rewards = new LongTermChallengeStageRewardContractData { Parts = new List<LongTermChallengeStageRewardAvatarPartContractData>() },
            YearlyPlanRewards = new LongTermChallengeStageRewardContractData { Parts = new List<LongTermChallengeStageRewardAvatarPartContractData>() },
        };

        [Fact]
        public void StagesUnlockInTurnAndProgressFollowsTheCompletedOnes()
        {
            // Stages unlock 10 days ago, 5 days ago and in 10 days; the user completed the first.
            var challenge = new LongTermChallengeContractData
            {
                Id = "ltc",
                StartDate = DateTime.UtcNow.AddDays(-11),
                EndDate = DateTime.UtcNow.AddDays(30),
                Stages = new List<LongTermChallengeStageContractData> { Stage("1", -10), Stage("2", -5), Stage("3", 10) },
                UserData = new LongTermChallengeUserContractData
                {
                    HasJoined = true,
                    Stages = new List<LongTermChallengeUserStageContractData> { new() { Id = "1", HasCompleted = true }, new() { Id = "2", HasCompleted = false } },
                },
            }.ConvertToModel();

            Assert.True(challenge.HasStarted());
            Assert.False(challenge.HasEnded());
            // Stage 2 unlocked 5 days ago and is not completed, so it is current; stage 3 unlocks
            // in 10 days, so it is next.
            Assert.Equal("2", challenge.GetCurrentStage().Id);
            Assert.Equal("3", challenge.GetNextToUnlockStage().Id);
            // TaskId, the string "2" in the contract, becomes the integer 2 in the model.
            Assert.Equal(2, challenge.Stages.First(s => s.Id == "2").TaskId);
            Assert.True(challenge.UserCompletedStage("1"));
            Assert.False(challenge.UserCompletedAllStages());
            // Only the first stage (at 0 of the 20-day span) is done.
            Assert.Equal(0f, challenge.GetUserChallengeProgressValue());

            challenge.UserData.Stages[1].HasCompleted = true;
            // Stage 2 lies 5 days into the 20-day span from -10 to +10, so progress is 5 / 20 =
            // 0.25.
            Assert.Equal(0.25f, challenge.GetUserChallengeProgressValue(), 3);

            // Stage 3 had no user entry; adding one as completed makes all stages done and
            // progress reach 1.
            challenge.UserData.Stages.Add(new Sydenor.Backend.LongTermChallenge.Model.LongTermChallengeUserStageData { Id = "3", HasCompleted = true });
            Assert.True(challenge.UserCompletedAllStages());
            Assert.Equal(1f, challenge.GetUserChallengeProgressValue());
        }
    }
}
