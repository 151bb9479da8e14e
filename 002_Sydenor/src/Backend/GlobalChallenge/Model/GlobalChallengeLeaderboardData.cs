/*
 * Holds a leaderboard as mutable data: the current user's own entry plus a list of entries, each
 * with identity, position, profile details, friend flag, team and distance.
 */
using System.Collections.Generic;
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeLeaderboardData
    {
        /// <summary>
        /// Defaults to an empty entry, but GlobalChallengeLeaderboardViewModel sets it to null when
        /// the contract has no user entry, so readers must handle null.
        /// </summary>
        public GlobalChallengeLeaderboardEntryData UserEntry { get; set; } = new();
        public List<GlobalChallengeLeaderboardEntryData> Entries { get; set; } = new();
    }
    
    public class GlobalChallengeLeaderboardEntryData
    {
        public string FirebaseUid { get; set; }
        public int Position { get; set; }
        public string UserName { get; set; }
        public string AvatarUrl { get; set; }
        public UserGender Gender { get; set; }
        public string AgeGroup { get; set; }
        public string CountryCode { get; set; }
        public bool IsFriend { get; set; }
        public string Team { get; set; }
        public double Distance { get; set; }
    }
}
