/*
 * Checks two managers over fake clients. WeeklyGoalManager keeps its goals after a claim that
 * fails and makes no new fetch, but after a successful claim it reads the goals from the server
 * again and sees them claimed. QuestLogManager separates the quest with a reward item from the
 * listed quests, resolves that reward's item through the avatar manager and passes claims to the
 * client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.QuestLog;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Tests.Support;
using Xunit;

namespace Sydenor.Tests.Backend.Goals
{
    public class GoalClaimTests
    {
        /// <summary>
        /// Returns one fixed instant, so no time passes for the manager's cache during the test.
        /// </summary>
        private class Clock : ICurrentDateTimeProvider
        {
            public DateTime GetNow() => new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            public long UnixTimeMilliseconds() => new DateTimeOffset(GetNow()).ToUnixTimeMilliseconds();
        }

        [Fact]
        public async Task A_claimed_weekly_goal_is_read_again_from_the_server_and_a_failed_claim_keeps_the_goals()
        {
            var claimable = true;
            var fetches = 0;
            var failClaims = false;
            // Every call that is not a claim counts as a goal fetch; a claim either fails while
            // failClaims is set or makes the next fetch return the goal as claimed.
            var client = Fake<IBffWeeklyGoalsClient>.Of((name, args) =>
            {
                if (name == nameof(IBffWeeklyGoalsClient.ClaimWeeklyGoalAsync))
                {
                    if (failClaims) return Task.FromException(new HttpRequestException("offline"));
                    claimable = false;
                    return Task.CompletedTask;
                }

                fetches++;
                return Task.FromResult(new WeeklyGoalsContractData
                {
                    WeeklyGoals = new List<WeeklyGoalContractData> { new WeeklyGoalContractData { Id = "wg-distance", IsClaimable = claimable, CompletedAt = claimable ? DateTime.MinValue : new DateTime(2026, 1, 1) } }
                });
            });
            using var ioc = new TestIoC(Fake<IEventAggregator>.Of());
            var clock = new Clock();
            var manager = new WeeklyGoalManager("rider-anna", client, new BasicSydenorCacheBuilderFactory(clock), clock);

            Assert.True((await manager.GetWeeklyGoalsAsync()).goals[0].IsClaimable);
            failClaims = true;
            // The failing claim returns false instead of throwing.
            Assert.False(await manager.ClaimWeeklyGoal("wg-distance"));
            Assert.True((await manager.GetWeeklyGoalsAsync()).goals[0].IsClaimable);
            // Still one fetch: the failed claim neither dropped nor reloaded the held goals.
            Assert.Equal(1, fetches);

            failClaims = false;
            Assert.True(await manager.ClaimWeeklyGoal("wg-distance"));
            var goal = (await manager.GetWeeklyGoalsAsync()).goals[0];
            Assert.False(goal.IsClaimable);
            Assert.True(goal.CompletedAt > DateTime.MinValue);
            // The second fetch came after the successful claim, which is why the goal now shows
            // IsClaimable false and a CompletedAt later than MinValue.
            Assert.Equal(2, fetches);
        }

        [Fact]
        public async Task The_quest_log_lists_its_quests_apart_from_the_reward_and_claims_go_to_the_server()
        {
            var claimed = new List<string>();
            // The fake records the id of each claim from args[0] and answers any other call with
            // the same three quests.
            var client = Fake<IBffQuestsClient>.Of((name, args) =>
            {
                if (name == nameof(IBffQuestsClient.ClaimTheQuestAsync))
                {
                    claimed.Add((string)args[0]);
                    return Task.CompletedTask;
                }

                return Task.FromResult(new List<QuestContractData>
                {
                    new QuestContractData { Id = "quest-first-ride", IsClaimable = true, UnlockedAt = new DateTime(2025, 1, 2) },
                    new QuestContractData { Id = "quest-explorer", UnlockedAt = new DateTime(2025, 1, 2) },
                    new QuestContractData { Id = "quest-reward", RewardItemId = "jersey-explorer", UnlockedAt = DateTime.MinValue }
                });
            });
            var jersey = new AvatarPartItem();
            // The avatar fake resolves only "jersey-explorer" and returns null for anything else.
            var avatars = Fake<IUserAvatarManager>.Of((name, args) => name == nameof(IUserAvatarManager.GetAvatarPartItemById) && (string)args[0] == "jersey-explorer" ? Task.FromResult(jersey) : null);
            using var ioc = new TestIoC(Fake<IEventAggregator>.Of());
            var manager = new QuestLogManager(client, avatars);

            var quests = await manager.GetQuests();
            // The quest carrying a RewardItemId is left out of the list; the other two keep their
            // server order.
            Assert.Equal(new[] { "quest-first-ride", "quest-explorer" }, quests.ConvertAll(q => q.Id));
            // The reward quest has no IsClaimable flag and an UnlockedAt of DateTime.MinValue, and
            // the reward holds the very item object the avatar manager returned.
            var reward = await manager.GetQuestLogReward();
            Assert.Same(jersey, reward.Item);
            Assert.False(reward.IsOpen);
            Assert.False(reward.IsClaimable);
            Assert.Equal("quest-reward", await manager.GetMainRewardQuestId(default));

            await manager.ClaimQuest("quest-first-ride");
            // Claiming passes the quest id to the client exactly once.
            Assert.Equal(new[] { "quest-first-ride" }, claimed);
        }
    }
}
