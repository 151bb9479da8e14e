/*
 * Front for the workout backend. It fetches, imports, edits, deletes and searches workouts through
 * the BFF workouts client, and manages the user's favourite and other collections. The favourite
 * collection slug is computed once from the signed-in user at construction; it marks fetched
 * details as favourites and is used to add or remove them. A target FTP for FTP tests is kept in
 * memory and published on the event aggregator, and 20-minute FTP test details are rescaled from
 * it. Route changes go to the server, except for the control workout, which is validated through
 * the route manager and announced by message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Request;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Search;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Workout.Search;
using Sydenor.Backend.Workout.Search.Model;
using PeldaRia.Logging;
using PeldaRia.Utils;
using EnumerableExtension = PeldaRia.Utils.EnumerableExtension;
using WorkoutSegment = Sydenor.Backend.Workout.Model.WorkoutSegment;

namespace Sydenor.Backend.Workout
{
    public class WorkoutManager : EventAggregatorSubscriber, IWorkoutManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IUserProfileManager userProfileManager;
        private readonly IChallengeManager challengeManager;
        private readonly IRouteManager routeManager;
        private readonly IBffWorkoutsClient workoutsClient;

        /// <summary>
        /// Starts at -1 until SetFtpTestsTargetFtp is called. GetTargetFtp uses this value only
        /// when UserConstants.MmdFtp.IsValid accepts it, and otherwise falls back to the user's
        /// profile FTP.
        /// </summary>
        private int targetFtp = -1;

        private readonly string favouriteCollectionSlug;

        public WorkoutManager(
            IBffWorkoutsClient workoutsClient,
            IUserProfileManager userProfileManager,
            IChallengeManager challengeManager,
            IRouteManager routeManager) : base(null, true)
        {
            this.userProfileManager = userProfileManager ?? throw new ArgumentNullException(nameof(userProfileManager));
            this.workoutsClient = workoutsClient ?? throw new ArgumentNullException(nameof(workoutsClient));
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));

            // The user is read once, so the favourite slug stays tied to the user from
            // construction time for the manager's whole lifetime.
            var user = userProfileManager.GetUser();
            var userId = user.FirebaseUid;

            favouriteCollectionSlug = WorkoutCollection.WorkoutCollectionUtils.GetFavouriteCollectionSlug(userId);
        }

        public void SetFtpTestsTargetFtp(int ftp)
        {
            targetFtp = ftp;
            // The value is stored and published without a check; GetTargetFtp applies the validity
            // test later.
            messenger.PublishOnBackgroundThread(new TestTargetFtpChangedMessage(ftp));
        }

        public async Task<IReadOnlyList<WorkoutTagGroup>> GetTagsAsync(CancellationToken ct = default) =>
            (await workoutsClient.GetWorkoutTagsAsync(ct).ConfigureAwait(false)).Select(g => new WorkoutTagGroup(g)).ToList();

        public async Task<IReadOnlyList<WorkoutOverview>> GetWorkoutsAsync(IReadOnlyList<int> ids, CancellationToken ct = default)
        {
            // A null or empty id list returns an empty list without making a request.
            if (ids.IsNullOrEmpty())
            {
                return new List<WorkoutOverview>();
            }

            // Ids are sent as one comma-separated string, so [3, 7] is sent as "3,7".
            var data = await workoutsClient.GetWorkoutsAsync(string.Join(",", ids), ct).ConfigureAwait(false);
            return data.ToOverviewsList();
        }

        public async Task<WorkoutDetail> GetWorkoutAsync(int workoutId, CancellationToken ct = default)
        {
            var data = await workoutsClient.GetWorkoutDetailAsync(workoutId, ct).ConfigureAwait(false);
            // The workout is a favourite when its collection slugs include this user's favourite
            // slug; a missing slug list means it is not a favourite.
            var isFavourite = data.Collections?.Contains(favouriteCollectionSlug) ?? false;

            var recommendedRouteDetail = data.RecommendedRouteDetail;
            // Geometry and video points for the recommended route are fetched before the detail is
            // built.
            var geometryVideoPointsData = await routeManager.FetchRouteGeometryVideoPointsAsync(recommendedRouteDetail.Id, recommendedRouteDetail.GeometryJsonUrl, ct);

            var result = new WorkoutDetail(data, isFavourite, geometryVideoPointsData);

            // Only 20-minute FTP tests are rescaled to the target FTP; other workouts are returned
            // unchanged.
            return result.WorkoutType == WorkoutType.FtpTest20Minutes ? UpdateCustomTargetFtpWorkout(result) : result;
        }

        public async Task<ImportWorkoutDialogViewModel> ImportWorkoutAsync(string filename, string importFileContent, CancellationToken ct = default)
        {
            // The content is uploaded as UTF-8 bytes from an in-memory stream that is disposed
            // when the method returns.
            using var ms = new MemoryStream(Encoding.UTF8.GetBytes(importFileContent));
            var data = await workoutsClient.ImportWorkoutAsync(filename, ms, "multipart/form-data", ct).ConfigureAwait(false);

            // A response without segments gives an empty segment list, never null.
            return new ImportWorkoutDialogViewModel { Name = data.Name, Description = data.Description, Segments = data.Segments?.Select(s => new WorkoutSegment(s)).ToList() ?? new List<WorkoutSegment>(), WorkoutId = data.WorkoutId };
        }

        public async Task UpdateWorkoutAsync(int workoutId, string newName, string description, CancellationToken ct = default)
        {
            await workoutsClient.UpdateWorkoutAsync(workoutId, newName, description, ct).ConfigureAwait(false);
        }

        public async Task DeleteWorkoutAsync(int workoutId, CancellationToken ct = default)
        {
            await workoutsClient.DeleteWorkoutAsync(workoutId, ct).ConfigureAwait(false);
        }

        public async Task AddWorkoutToFavouriteCollection(int workoutId, CancellationToken ct = default)
        {
            await AddWorkoutToCollection(favouriteCollectionSlug, new[] {workoutId}, ct);
        }

        public async Task RemoveWorkoutFromFavouriteCollection(int workoutId, CancellationToken ct = default)
        {
            await RemoveWorkoutsFromCollection(favouriteCollectionSlug, new[] {workoutId}, ct);
        }

        public async Task RemoveWorkoutsFromCollection(string collectionSlug, IEnumerable<int> workoutIds, CancellationToken ct = default)
        {
            var idsArray = workoutIds?.Select(id => id.ToString()).ToArray();
            // One collection update endpoint serves both directions: removals go in the third
            // argument with no additions, and AddWorkoutToCollection does the opposite.
            await workoutsClient.UpdateWorkoutCollectionAsync(collectionSlug, null, idsArray, ct).ConfigureAwait(false);
        }

        private async Task AddWorkoutToCollection(string collectionSlug, IEnumerable<int> workoutIds, CancellationToken ct = default)
        {
            var idsArray = workoutIds?.Select(id => id.ToString()).ToArray();
            await workoutsClient.UpdateWorkoutCollectionAsync(collectionSlug, idsArray, null, ct).ConfigureAwait(false);
        }

        private WorkoutDetail UpdateCustomTargetFtpWorkout(WorkoutDetail workout)
        {
            // Only 20-minute FTP tests are accepted; a null workout also throws ArgumentException.
            if (workout == null || workout.WorkoutType != WorkoutType.FtpTest20Minutes)
            {
                throw new ArgumentException("Workout is not a 20 minutes FTP test.", nameof(workout));
            }

            var targetFtpValue = GetTargetFtp();
            // Segments are changed in place on the given object: test segments target 105% of the
            // target FTP and the rest 50%. A target of 250 gives 262.5 and 125.
            foreach (var segment in workout.Intervals)
            {
                if (segment.IsTestSegment)
                {
                    segment.SetPrimaryValue(targetFtpValue * 1.05f);
                    continue;
                }

                segment.SetPrimaryValue(targetFtpValue * 0.5f);
            }

            return workout;
        }

        public async Task UpdateRouteForWorkout(string workoutId, int routeId)
        {
            // The control workout id is not numeric and skips the server call; its route is
            // checked and broadcast instead.
            if (workoutId == "control-workout")
            {
                await UpdateRouteForControlWorkout(routeId);
                return;
            }

            // Any other id must be numeric; int.Parse throws FormatException otherwise.
            var workoutIdNumeric = int.Parse(workoutId);
            await workoutsClient.UpdateRouteForWorkoutAsync(workoutIdNumeric, routeId).ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<WorkoutOverview>> GetUserChallengeWorkouts(CancellationToken ct = default)
        {
            // Only running, uncompleted challenges with IsSigned set are used. Their unfinished
            // workout segments supply the ids, deduplicated so each workout is fetched once.
            var filter = ChallengesQueryFilter.CreateOnlyRunningChallengesFilter();
            filter.IsCompleted = false;
            filter.IsSigned = true;

            var userChallenges = await challengeManager.GetChallengesAsync(filter);

            var ids = userChallenges
                .SelectMany(c => c.ChallengeSegments)
                .Where(cs => cs.SegmentType == ChallengeSegmentType.Workout && !cs.Finished)
                .Select(cs => cs.WorkoutId)
                .Distinct()
                .ToArray();

            return await GetWorkoutsAsync(ids, ct);
        }

        public async Task WorkoutCollectionsExternalSync(string providerId, CancellationToken ct = default)
        {
            await workoutsClient.ExternalSyncWorkoutsAsync(providerId, ct);
        }

        public async Task SyncWorkoutOfTheDayAsync(CancellationToken ct = default)
        {
            await workoutsClient.SyncWorkoutOfTheDayAsync(ct);
        }

        public int GetTargetFtp()
        {
            if (UserConstants.MmdFtp.IsValid(targetFtp))
            {
                return targetFtp;
            }

            return userProfileManager.GetUser().Ftp;
        }

        public async Task<WorkoutSearchResult> SearchAsync(SearchQuery query, CancellationToken ct = default)
        {
            var bffResult = await workoutsClient.SearchWorkoutsAsync(
                query.SearchTerm,
                query.MinDurationSeconds,
                query.MaxDurationSeconds,
                query.SearchRange,
                query.Tags,
                query.Offset,
                query.Limit,
                ct);

            return new WorkoutSearchResult(
                (bffResult?.Items).IsNullOrEmpty()
                    ? new List<IContentData>()
                    : bffResult?.Items.Select(i => i.ToContentData()).ToList(),
                bffResult?.TotalCount,
                bffResult?.ResultsHeaderTitle);
        }

        private async Task UpdateRouteForControlWorkout(int routeId)
        {
            var routeDetail = await routeManager.GetRouteDetailAsync(routeId, false);

            // Only video routes are allowed for the control workout; any other route throws before
            // a message is sent.
            if (!routeDetail.IsVideoRoute)
            {
                throw new InvalidOperationException("Control workout route must be a video route.");
            }

            // The message carries the route id and name for subscribers; nothing is sent when no
            // messenger is set.
            messenger?.PublishOnBackgroundThread(new ControlWorkoutRouteChangedMessage(routeId, routeDetail.RouteOverview.Name));
        }
    }
}
