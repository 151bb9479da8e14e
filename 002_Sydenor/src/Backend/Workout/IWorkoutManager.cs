/*
 * Contract for workout operations: search, tags, and fetching overviews and details by id. It also
 * covers import, update and delete, favourite and other collections, FTP test targets, route
 * assignment, challenge workouts, and sync jobs. Most calls are async and take an optional
 * CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.Search;
using Sydenor.Backend.Workout.Search.Model;

namespace Sydenor.Backend.Workout
{
    public interface IWorkoutManager
    {
        Task<WorkoutSearchResult> SearchAsync(SearchQuery query, CancellationToken ct = default);
        Task<IReadOnlyList<WorkoutTagGroup>> GetTagsAsync(CancellationToken ct = default);
        Task<IReadOnlyList<WorkoutOverview>> GetWorkoutsAsync(IReadOnlyList<int> ids, CancellationToken ct = default);
        Task<WorkoutDetail> GetWorkoutAsync(int workoutId, CancellationToken ct = default);
        Task<ImportWorkoutDialogViewModel> ImportWorkoutAsync(string filename, string importFile, CancellationToken ct = default);
        Task UpdateWorkoutAsync(int workoutId, string newName, string description, CancellationToken ct = default);
        Task DeleteWorkoutAsync(int workoutId, CancellationToken ct = default);
        Task AddWorkoutToFavouriteCollection(int workoutId, CancellationToken ct = default);
        Task RemoveWorkoutFromFavouriteCollection(int workoutId, CancellationToken ct = default);
        /// <summary>
        /// Addresses the collection by its slug and removes several workouts in one call.
        /// </summary>
        Task RemoveWorkoutsFromCollection(string collectionSlug, IEnumerable<int> workoutIds, CancellationToken ct = default);
        /// <summary>
        /// Synchronous setter that pairs with GetTargetFtp.
        /// </summary>
        void SetFtpTestsTargetFtp(int ftp);
        int GetTargetFtp();
        /// <summary>
        /// Takes the workout id as a string, where the other calls use int ids, and it accepts no
        /// cancellation token.
        /// </summary>
        Task UpdateRouteForWorkout(string workoutId, int routeId);
        Task<IReadOnlyList<WorkoutOverview>> GetUserChallengeWorkouts(CancellationToken ct = default);
        Task WorkoutCollectionsExternalSync(string providerId, CancellationToken ct = default);
        Task SyncWorkoutOfTheDayAsync(CancellationToken ct = default);
    }
}
