/*
 * Extension methods that map backend contract types to the app's model types field by field.
 * Nested objects go through their own ConvertToModel overloads, and collections become new lists
 * with Select(...).ToList(), which keeps the contract order. Stage states pass through a switch
 * that throws on values it does not know. In the leaderboard conversion, UserEntry is the only
 * member that is null-checked.
 */
using System;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.GlobalChallenge
{
    public static class GlobalChallengeConverter
    {
        /// <summary>
        /// Stage order is kept, and GetCurrentStageIndex and the stage reward titles depend on that
        /// list position.
        /// </summary>
        public static GlobalChallengeData ConvertToModel(this GlobalChallengeContractData data)
        {
            // The nested members and lists converted here are dereferenced without checks, so each
            // of them must be present or the conversion throws.
            return new GlobalChallengeData
            {
                Id = data.Id,
                Title = data.Title,
                Description = data.Description,
                ImageUrl = data.ImageUrl,
                LogoUrl = data.LogoUrl,
                WebUrl = data.WebUrl,
                StartDate = data.StartDate,
                EndDate = data.EndDate,
                CurrentMeters = data.CurrentMeters,
                MetersPerTierToQualify = data.MetersPerTierToQualify,
                RegisteredUsersCount = data.RegisteredUsersCount,
                GradientStartColor = data.GradientStartColor,
                GradientStopColor = data.GradientStopColor,
                TrophyBadgeUrl = data.TrophyBadgeUrl,
                PromoReward = data.PromoReward.ConvertToModel(),
                VirtualRewards = data.VirtualRewards.ConvertToModel(),
                RealRewards = data.RealRewards.Select(r => r.ConvertToModel()).ToList(),
                Stages = data.Stages.Select(s => s.ConvertToModel()).ToList(),
                UserData = data.UserData.ConvertToModel()
            };
        }

        /// <summary>
        /// State goes through ConvertToStageState, so one stage with an unknown state makes the
        /// whole challenge conversion throw.
        /// </summary>
        public static GlobalChallengeStageData ConvertToModel(this GlobalChallengeStageContractData data)
        {
            return new GlobalChallengeStageData
            {
                Id = data.Id,
                BadgeUrl = data.BadgeUrl,
                State = data.State.ConvertToStageState(),
                TargetMeters = data.TargetMeters,
                VirtualRewards = data.VirtualRewards.ConvertToModel(),
                RealRewards = data.RealRewards.Select(r => r.ConvertToModel()).ToList(),
            };
        }

        /// <summary>
        /// Stages keep the contract order, but the controller and the data extensions match user
        /// stages to challenge stages by Id, not by position.
        /// </summary>
        public static GlobalChallengeUserData ConvertToModel(this GlobalChallengeUserContractData data)
        {
            return new GlobalChallengeUserData
            {
                Joined = data.Joined,
                Completed = data.Completed,
                RewardClaimed = data.RewardClaimed,
                Stages = data.Stages.Select(s => s.ConvertToModel()).ToList()
            };
        }

        /// <summary>
        /// Meters is the per-stage contribution read by GetCurrentStageContributedMeters.
        /// </summary>
        public static GlobalChallengeUserStageData ConvertToModel(this GlobalChallengeUserStageContractData data)
        {
            return new GlobalChallengeUserStageData
            {
                Id = data.Id,
                Meters = data.Meters,
                Completed = data.Completed,
                RewardClaimed = data.RewardClaimed
            };
        }
        
        /// <summary>
        /// Parts with an empty Id are kept here; the controller skips them when it builds reward
        /// popups.
        /// </summary>
        public static GlobalChallengeVirtualRewardsData ConvertToModel(this GlobalChallengeVirtualRewardsContractData data)
        {
            return new GlobalChallengeVirtualRewardsData
            {
                Coins = data.Coins,
                Experience = data.Experience,
                Parts = data.Parts.Select(p => p.ConvertToModel()).ToList()
            };
        }

        public static GlobalChallengeVirtualRewardAvatarPartData ConvertToModel(this GlobalChallengeRewardAvatarPartContractData data)
        {
            return new GlobalChallengeVirtualRewardAvatarPartData
            {
                Id = data.Id,
                ImageUrl = data.ImageUrl
            };
        }

        public static GlobalChallengeRealRewardsData ConvertToModel(this GlobalChallengeRealRewardsContractData data)
        {
            return new GlobalChallengeRealRewardsData
            {
                Title = data.Title,
                Description = data.Description,
                ImageUrl = data.ImageUrl
            };
        }

        /// <summary>
        /// Only the three named contract states map; any other value, such as an integer cast to
        /// the enum, throws ArgumentOutOfRangeException carrying that value.
        /// </summary>
        public static GlobalChallengeStageState ConvertToStageState(this GlobalChallengeStageStateContractType state)
        {
            switch (state)
            {
                case GlobalChallengeStageStateContractType.Locked:
                    return GlobalChallengeStageState.Locked;
                case GlobalChallengeStageStateContractType.Active:
                    return GlobalChallengeStageState.Active;
                case GlobalChallengeStageStateContractType.Completed:
                    return GlobalChallengeStageState.Completed;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, "The contract state does not exist!");
            }
        }

        /// <summary>
        /// UserEntry is optional and stays null when missing; Entries must be non-null.
        /// </summary>
        public static GlobalChallengeLeaderboardData ConvertToModel(this GlobalChallengeLeaderboardContractData data)
        {
            return new GlobalChallengeLeaderboardData
            {
                UserEntry = data.UserEntry == null ? null : data.UserEntry.ConvertToModel(),
                Entries = data.Entries.Select(e => e.ConvertToModel()).ToList()
            };
        }

        /// <summary>
        /// Gender is converted with ToSydenorGender; every other field is copied as is.
        /// </summary>
        public static GlobalChallengeLeaderboardEntryData ConvertToModel(this GlobalChallengeLeaderboardEntryContractData data)
        {
            return new GlobalChallengeLeaderboardEntryData {
                FirebaseUid = data.FirebaseUid,
                Position = data.Position,
                UserName = data.UserName,
                AvatarUrl = data.AvatarUrl,
                Gender = data.Gender.ToSydenorGender(),
                AgeGroup = data.AgeGroup,
                CountryCode = data.CountryCode,
                IsFriend = data.IsFriend,
                Team = data.Team,
                Distance = data.Distance
            };
        }
    }
}
