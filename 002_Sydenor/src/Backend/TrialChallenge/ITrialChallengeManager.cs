/*
 * Declares the contract for a trial-challenge manager that also loads user data through
 * IUserDataLoader. It exposes completion flags, the current challenge, the ids of completed tasks,
 * and calls to start and finish a task activity, each tied to a session Guid.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Training.Analytics;

namespace Sydenor.Backend.TrialChallenge
{
    public interface ITrialChallengeManager : IUserDataLoader
    {
        bool AllCompleted { get; }
        bool AllCompletedOnStart { get; }
        /// <summary>
        /// Marked CanBeNull, so callers must handle a null challenge.
        /// </summary>
        [CanBeNull] TrialChallengeItem GetTrialChallenge();
        Task SaveCompletedTaskAsync(TrialChallengeTaskItem task);
        IReadOnlyCollection<string> GetCompletedTasks();
        /// <summary>
        /// Synchronous, unlike FinishChallengeTaskActivity, which returns a Task that callers
        /// await.
        /// </summary>
        void StartTrialChallengeTask(TrialChallengeTaskItem taskData, System.Guid sessionId);
        Task FinishChallengeTaskActivity(IAnalyticTraining training, System.Guid sessionId);
        string GetChallengeDetailUrl(TrialChallengeTaskItem trialChallengeTask);
        /// <summary>
        /// Returns a mutable HashSet, unlike the read-only collection from GetCompletedTasks.
        /// </summary>
        HashSet<string> LoadCompletedTasks();
    }
}
