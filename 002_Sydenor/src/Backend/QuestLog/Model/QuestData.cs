/*
 * Holds one quest's display data, adding to the shared goal data the experience, coin and badge
 * rewards, the quest's goals, and its start and unlock times.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Goal.Model;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.QuestLog.Model
{
    public class QuestData : GoalData
    {
        public int Experience { get; set; }
        public int Coins { get; set; }
        public BadgeContractData BadgeToReward { get; set; }
        public List<QuestGoalContractData> Goals { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime UnlockedAt { get; set; }
    }
}
