/*
 * Extension methods that turn the client's long-term challenge contract objects into app model
 * objects, following the tree from the challenge down to stages, rewards and avatar parts, and
 * from user data down to user stages. Each overload converts its own fields and then calls the
 * matching overload for every nested object, so one call on the top-level data converts the whole
 * tree into new lists. Nested collections and `UserData` are read without null checks, so each of
 * them must be present in the input.
 */
using System;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.LongTermChallenge.Model;

namespace Sydenor.Backend.LongTermChallenge
{
    public static class LongTermChallengeConverter
    {
        /// <summary>
        /// Builds the top-level model and converts each stage and the user data through the
        /// overloads below.
        /// </summary>
        public static LongTermChallengeData ConvertToModel(this LongTermChallengeContractData data)
        {
            return new LongTermChallengeData()
            {
                Id                    = data.Id,
                Title                 = data.Title,
                Description           = data.Description,
                StartDate             = data.StartDate,
                EndDate               = data.EndDate,
                RegisteredUsersCount  = data.RegisteredUsersCount,
                ImageUrl              = data.ImageUrl,
                MapImageUrl           = data.MapImageUrl,
                CompletedStageBadgeUrl = data.CompletedStageBadgeUrl,
                Stages                = data.Stages.Select(s => s.ConvertToModel()).ToList(),
                UserData              = data.UserData.ConvertToModel(),
            };
        }

        public static LongTermChallengeStageData ConvertToModel(this LongTermChallengeStageContractData data)
        {
            return new LongTermChallengeStageData()
            {
                Id                     = data.Id,
                TaskId                 = int.TryParse(data.TaskId, out var taskId) ? taskId : 0,
                BadgeUrl               = data.BadgeUrl,
                RelativeBadgePositionX = data.RelativeBadgePositionX,
                RelativeBadgePositionY = data.RelativeBadgePositionY,
                UnlockDate             = data.UnlockDateUtc,
                IsUnlocked             = data.UnlockDateUtc <= DateTime.UtcNow,
                CompletedBadgeUrl      = data.CompletedBadgeUrl,
                Rewards                = data.Rewards.ConvertToModel(),
                YearlyPlanRewards      = data.YearlyPlanRewards.ConvertToModel(),
            };
        }

        /// <summary>
        /// Keeps the join flag and converts the per-user stage completion list.
        /// </summary>
        public static LongTermChallengeUserData ConvertToModel(this LongTermChallengeUserContractData data)
        {
            return new LongTermChallengeUserData()
            {
                HasJoined = data.HasJoined,
                Stages    = data.Stages.Select(s => s.ConvertToModel()).ToList(),
            };
        }

        public static LongTermChallengeUserStageData ConvertToModel(this LongTermChallengeUserStageContractData data)
        {
            return new LongTermChallengeUserStageData()
            {
                Id           = data.Id,
                HasCompleted = data.HasCompleted,
            };
        }

        /// <summary>
        /// Copies coins and experience and converts each avatar part reward into its model.
        /// </summary>
        public static LongTermChallengeStageRewardData ConvertToModel(this LongTermChallengeStageRewardContractData data)
        {
            return new LongTermChallengeStageRewardData()
            {
                Coins      = data.Coins,
                Experience = data.Experience,
                Parts      = data.Parts.Select(p => p.ConvertToModel()).ToList()
            };
        }

        public static LongTermChallengeStageRewardAvatarPartData ConvertToModel(this LongTermChallengeStageRewardAvatarPartContractData data)
        {
            return new LongTermChallengeStageRewardAvatarPartData()
            {
                Id = data.Id,
                Title = data.Title,
                Description = data.Description,
                ImageUrl = data.ImageUrl,
            };
        }
    }
}
