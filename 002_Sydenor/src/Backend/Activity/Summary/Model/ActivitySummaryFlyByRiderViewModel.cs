/*
 * Turns one fly-by rider record into a display row, copying its profile fields and fly-by time and
 * resolving the career badge image from the level list by index. The friend flag starts false and
 * is raised only by calling SetAsFriend after construction.
 */
using System.Collections.Generic;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryFlyByRiderViewModel
    {
        public string FirebaseUid { get; }
        public string Username { get; }
        public string AvatarUrl { get; }
        public string CareerLevelBadgeUrl { get; }
        public string CountryCode { get; }
        public string Team { get; }
        public UserGender Gender { get; }
        public double FlyByTimeInSeconds { get; }
        /// <summary>
        /// The setter is private, so SetAsFriend is the only way to change this flag, and nothing
        /// resets it.
        /// </summary>
        public bool IsFriend { get; private set; }

        public ActivitySummaryFlyByRiderViewModel(FlyByRiderInfo rider, IReadOnlyList<CareerLevelData> levels)
        {
            FirebaseUid = rider.FirebaseUid;
            Username = rider.Username;
            AvatarUrl = rider.AvatarUrl;
            CountryCode = rider.CountryCode;
            Team = rider.Team;
            Gender = rider.Gender;
            FlyByTimeInSeconds = rider.FlyByTimeInSeconds;
            CareerLevelBadgeUrl = GetCareerLevelBadgeUrl(rider.CareerLevelIndex, levels);
        }

        public void SetAsFriend()
        {
            IsFriend = true;
        }

        private static string GetCareerLevelBadgeUrl(int levelIndex, IReadOnlyList<CareerLevelData> levels)
        {
            // An index outside the list, such as -1 or one equal to the list's count, yields no
            // badge instead of an exception. A null level entry or missing badge data also yields
            // null.
            if (levelIndex < 0 || levelIndex >= levels.Count)
            {
                return null;
            }

            return levels[levelIndex]?.BadgeData?.Url;
        }
    }
}
