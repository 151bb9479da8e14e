/*
 * Builds a read-only leaderboard view model from its contract, converting each entry and the
 * user's own entry through GlobalChallengeConverter and keeping the friends-only flag and unit
 * system alongside.
 */
using ArApp.Bff.Model.Content.Response.GlobalChallenge;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.User.Util;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.GlobalChallenge.Model
{
    public class GlobalChallengeLeaderboardViewModel : IContentData
    {
        public GlobalChallengeLeaderboardData Data { get; }
        public bool ShowFriendsOnly { get; }
        public UnitSystem UnitSystem { get; }
        
        public GlobalChallengeLeaderboardViewModel(GlobalChallengeLeaderboardViewModelContractData data)
        {
            UnitSystem = data.UnitSystem.ToSydenorUnitSystem();
            ShowFriendsOnly = data.ShowFriendsOnly;
            // Entries is converted without a null check, so a null list throws. UserEntry is
            // guarded and stays null rather than taking the default empty entry.
            Data = new GlobalChallengeLeaderboardData()
            {
                Entries = data.Entries.ConvertAll(e => GlobalChallengeConverter.ConvertToModel(e)),
                UserEntry = data.UserEntry == null ? null : GlobalChallengeConverter.ConvertToModel(data.UserEntry)
            };
        }
    }
}
