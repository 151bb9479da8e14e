/*
 * Turns one rider's split result into a leaderboard row by measuring the rider against the
 * winner's result and resolving a badge URL from the career level list. Everything is fixed at
 * construction except the friend flag, which SetAsFriend can switch on later.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.User;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryEventLeaderboardEntryViewModel
    {
        public string FirebaseUid { get; }
        public string Username { get; }
        public string AvatarUrl { get; }
        public string CareerLevelBadgeUrl { get; }
        public string CountryCode { get; }
        public UserGender Gender { get; }
        public TimeSpan EventResultTime { get; }
        public TimeSpan Gap { get; }
        public int Position { get; }
        public bool IsCurrentUser { get; }
        /// <summary>
        /// Starts false and can only be turned on, through SetAsFriend. Nothing here turns it off
        /// again.
        /// </summary>
        public bool IsFriend { get; private set; }
        public bool IsWinner => Position == 1;

        public ActivitySummaryEventLeaderboardEntryViewModel(UserSplitResultContractData rider, UserSplitResultContractData winner, string currentUserId, IReadOnlyList<CareerLevelData> levels)
        {
            FirebaseUid = rider.FirebaseUid;
            Username = rider.UserName;
            AvatarUrl = rider.UserAvatarUrl;
            CountryCode = rider.CountryCode;
            Gender = (UserGender)rider.Gender;
            EventResultTime = rider.Time;
            // Gap is relative to the winner passed in. A rider at 1:02:30 behind a winner at
            // 1:00:00 gets 2:30, and the winner's own row gets zero.
            Gap = rider.Time.Subtract(winner.Time);
            IsCurrentUser = rider.FirebaseUid == currentUserId;
            Position = rider.Position;
            CareerLevelBadgeUrl = GetCareerLevelBadgeUrl(rider.CareerLevelIndex, levels);
        }

        public void SetAsFriend()
        {
            IsFriend = true;
        }

        /// <summary>
        /// Returns null for an index outside the list, and also when that level or its badge data
        /// is null.
        /// </summary>
        private static string GetCareerLevelBadgeUrl(int levelIndex, IReadOnlyList<CareerLevelData> levels)
        {
            if (levelIndex < 0 || levelIndex >= levels.Count)
            {
                return null;
            }

            return levels[levelIndex]?.BadgeData?.Url;
        }
    }
}
