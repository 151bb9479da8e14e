/*
 * Builds the event leaderboard for an activity summary from per-rider split results. Riders are
 * sorted by time, the five fastest are kept, and the current user's row is added at the end when
 * it is not among them. Each row is built from the rider's result, the fastest rider, the current
 * user's id and the career levels, so all rows share the same winner.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Career.Levels;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryEventLeaderboardViewModel
    {
        private const int ShowOnlyTopRiders = 5;

        public IReadOnlyList<ActivitySummaryEventLeaderboardEntryViewModel> RidersResults { get; }

        public ActivitySummaryEventLeaderboardViewModel(string currentUserFirebaseUid, IReadOnlyList<UserSplitResultContractData> riders, IReadOnlyList<CareerLevelData> levels)
        {
            if (riders.IsNullOrEmpty())
            {
                return;
            }

            // When the list is empty or holds no result for the current user, no leaderboard is
            // built, RidersResults stays null and HasResults reports false.
            var currentUserResult = riders.FirstOrDefault(r => r.FirebaseUid == currentUserFirebaseUid);
            if (currentUserResult == null)
            {
                return;
            }

            // An ascending sort puts the lowest time first, so the first entry is the race winner.
            var orderedRiders = riders.OrderBy(r => r.Time).ToList();
            var raceWinner = orderedRiders.FirstOrDefault();
            var results = orderedRiders.Take(ShowOnlyTopRiders).Select(r => new ActivitySummaryEventLeaderboardEntryViewModel(r, raceWinner, currentUserResult.FirebaseUid, levels)).ToList();

            // Example: with eight riders and the user seventh, the list holds the five fastest
            // followed by the user's row, six entries in all.
            var showCurrentUserResult = results.All(r => r.FirebaseUid != currentUserFirebaseUid);
            if (showCurrentUserResult)
            {
                var currentUser = new ActivitySummaryEventLeaderboardEntryViewModel(currentUserResult, raceWinner, currentUserResult.FirebaseUid, levels);
                results.Add(currentUser);
            }

            RidersResults = results;
        }

        public bool HasResults => RidersResults?.Count > 0;
    }
}
