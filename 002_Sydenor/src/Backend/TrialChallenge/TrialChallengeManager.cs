/*
 * Tracks a user's progress through the trial challenge. It fetches tasks from the backend client,
 * merges them with completed IDs stored by TrialChallengeDao, and records completions when a
 * started task's training finishes. DataInit must run first, since it loads the task data that
 * GetTrialChallenge and TrialChallengeCount read and resends completions whose report failed
 * earlier. A task run is bracketed by StartTrialChallengeTask and FinishChallengeTaskActivity with
 * the same session ID, and the started task is held in fields between these calls. Completed IDs
 * are cached in memory after the first load and shared by every method that reads or adds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response.TrialChallenge;
using Caliburn.Micro;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge.Model;
using PeldaRia.Analytics;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeManager : EventAggregatorSubscriber, ITrialChallengeManager, IUserDataLoader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// With zero tolerance only an exact 100 percent passes; 99.9 gives a difference of 0.1,
        /// and the task is not saved.
        /// </summary>
        private const double CompleteTolerance = 0.0;
        
        private readonly IBffTrialChallengeClient trialChallengeClient;
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly TrialChallengeDao dao;

        /// <summary>
        /// Built by the latest successful fetch or GetTrialChallenge call; SaveCompletedTaskAsync
        /// marks completion on this instance only.
        /// </summary>
        private TrialChallengeItem trialChallenge;
        private TrialChallengeContractData trialChallengeApiData;
        private HashSet<string> completedTrialTasks;

        /// <summary>
        /// Set by StartTrialChallengeTask and cleared when FinishChallengeTaskActivity ends; a
        /// finish call with any other session ID is ignored.
        /// </summary>
        private Guid? startedTaskSessionId;
        private TrialChallengeTaskItem startedData;
        
        public bool WaitForDataInit => true;
        /// <summary>
        /// False before any task data exists; with an empty task list All returns true, so having
        /// no tasks counts as all completed.
        /// </summary>
        public bool AllCompleted => trialChallenge?.Tasks?.All(t => t.IsCompleted) ?? false;
        public bool AllCompletedOnStart { get; private set; }

        /// <summary>
        /// Null dependencies are resolved from the IoC container, and the default DAO is scoped to
        /// the given user ID.
        /// </summary>
        public TrialChallengeManager(string firebaseUid, IBffTrialChallengeClient trialChallengeClient, IAnalyticEventManager analyticEventManager, TrialChallengeDao dao = null) : base(null, true)
        {
            this.trialChallengeClient = trialChallengeClient ?? IoC.Get<IBffTrialChallengeClient>();
            this.analyticEventManager = analyticEventManager ?? IoC.Get<IAnalyticEventManager>();
            this.dao = dao ?? new TrialChallengeDao(firebaseUid);
            
            startedTaskSessionId = null;
            startedData = null;
        }
        
        public async Task DataInit(CancellationToken ct)
        {
            try
            {
                // Fetching comes first so AllCompletedOnStart reflects the fetched tasks merged
                // with stored completion; if no fetch has succeeded it is false.
                await FetchFreshTrialChallengeAsync();
                AllCompletedOnStart = AllCompleted;
                await CheckUnSentCompletedTasksAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "TPCH init error: {Message}", e.Message);
            }
        }

        public TrialChallengeItem GetTrialChallenge()
        {
            // Rebuilds the item on every call from the cached contract data and completed set and
            // replaces the field. Items returned earlier therefore no longer receive the flag set
            // by SaveCompletedTaskAsync.
            if (trialChallengeApiData?.Tasks == null)
                return null;
         
            trialChallenge = new TrialChallengeItem(trialChallengeApiData.Tasks, LoadCompletedTasks());
            return trialChallenge;
        }
        
        public async Task SaveCompletedTaskAsync(TrialChallengeTaskItem task)
        {
            // The completion message is sending without awaiting it within the method,
            // while original code saving logic is following it.
            // This ensures that if server is unavailable for any reason
            // then game data still will be saved to prevent game data loss.
            Task sendCompleteTaskMessage = SendCompletedTaskAsync(task.Id);
            
            // This is the cached set itself, so adding to it updates memory before it is
            // persisted; a repeated ID leaves it unchanged.
            var completedTasks = LoadCompletedTasks();
            completedTasks.Add(task.Id);
            
            dao.Save(completedTasks);
            completedTrialTasks = completedTasks;

            // trialChallenge field may still be null here,
            // so handle null just in case!
            if (trialChallenge == null)
                return;

            var completedTask = trialChallenge.Tasks.FirstOrDefault(t => t.Id.Equals(task.Id));
            if (completedTask != null)
            {
                completedTask.IsCompleted = true;
            }
            // Listeners get the updated item on a background thread even though the network report
            // may still be pending.
            messenger?.PublishOnBackgroundThread(new TrialChallengeContractDataRefreshedMessage(trialChallenge));

            // Order of this line is important.
            await sendCompleteTaskMessage;
        }
        
        public IReadOnlyCollection<string> GetCompletedTasks()
        {
            return LoadCompletedTasks();
        }

        public void StartTrialChallengeTask(TrialChallengeTaskItem taskData, Guid sessionId)
        {
            startedTaskSessionId = sessionId;
            startedData = taskData;
            
            SendWelcomeChallengeStartedAnalyticEvent(taskData, sessionId).AsyncCall();
        }

        public async Task FinishChallengeTaskActivity(IAnalyticTraining training, Guid sessionId)
        {
            try
            {
                // A null started session never equals the given ID, so a finish without a matching
                // start only resets the started fields.
                if (startedTaskSessionId == sessionId)
                {
                    var completionDifference = Math.Abs(training.GetAnalyticsData().GetCompletePercent() - 100.0);
                    // Dev mode forces the difference to the tolerance, so any finished run counts
                    // as complete.
                    if (AppConfig.TrialChallengeDevMode) 
                        completionDifference = CompleteTolerance;

                    if (completionDifference <= CompleteTolerance) 
                    {
                        Log.Info("Saving completed trial task (ID: {TaskId}) with completion difference of {CompletionDifference}", startedData.Id, completionDifference);

                        await SendWelcomeChallengeCompletedAnalyticEvent();
                        await SaveCompletedTaskAsync(startedData);

                        // Checked after saving, so the just-finished task already counts toward
                        // AllCompleted.
                        if (AllCompleted)
                            PublishTrialChallengeCompletedMessage();
                    }
                    else 
                    {
                        Log.Warn("Trial task task (ID: {TaskId}) not completed because of completion difference of {CompletionDifference}", startedData.Id, completionDifference);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot finish challenge task activity, cause: {Message}", e.Message);
            }
            
            // Runs after success, shortfall or failure alike, so each start allows at most one
            // completion.
            startedData = null;
            startedTaskSessionId = null;
        }

        private void PublishTrialChallengeCompletedMessage()
        {
            messenger.PublishOnUIThread(new TrialChallengeCompletedMessage());
        }

        public string GetChallengeDetailUrl(TrialChallengeTaskItem trialChallengeTask)
        {
            if (trialChallengeTask == null || string.IsNullOrEmpty(trialChallengeTask.DetailUrl))
                return null;
            
            // Prefixes the current language to the URL path: with language "de", a path "/tasks/1"
            // becomes "de/tasks/1". With no language, the URL is returned unchanged.
            var currentLang = I18n.Instance.Lang;
            if (string.IsNullOrEmpty(currentLang))
                return trialChallengeTask.DetailUrl;

            var builder = new UriBuilder(trialChallengeTask.DetailUrl);
            builder.Path = currentLang + builder.Path;
            return builder.Uri.ToString();
        }

        /// <summary>
        /// Counts tasks in the raw contract data, or returns 0 before a successful fetch.
        /// </summary>
        public int TrialChallengeCount => trialChallengeApiData?.Tasks?.Count ?? 0;

        private async Task FetchFreshTrialChallengeAsync()
        {
            try
            {
                var response = await trialChallengeClient.GetTasksAsync();
                                      
                // A null response or a failed call keeps whatever data a previous fetch left.
                if (response != null) 
                {
                    trialChallenge = new TrialChallengeItem(response.Tasks, LoadCompletedTasks());
                    trialChallengeApiData = response;
                } 
            } catch (Exception e) {
                Log.Warn(e, "The trial challenge obtaining process has failed! E: {Message}", e.Message);
            }
        }

        internal async Task CheckUnSentCompletedTasksAsync()
        {
            var sentTasks = dao.LoadTaskSendingInfo();
            // Nothing needs resending when no completion was ever recorded or every recorded one
            // was confirmed.
            if (sentTasks.Count == 0 || sentTasks.All(i => i.Value))
                return;

            var completedTasks = LoadCompletedTasks();
            
            // Only IDs that are both marked unsent and present in the completed set are resent,
            // one after another.
            var unSentTasksIds = sentTasks
                .Where(i => completedTasks.Contains(i.Key) && !i.Value)
                .Select(i => i.Key).ToList();

            foreach (var id in unSentTasksIds)
            {
                await SendCompletedTaskAsync(id);
            }
        }

        public HashSet<string> LoadCompletedTasks()
        {
            if (completedTrialTasks == null)
            {
                // Loaded from storage once; a missing entry becomes an empty set, so callers can
                // add to it directly.
                completedTrialTasks = dao.LoadCompletedTasks() ?? new HashSet<string>();
            }

            return completedTrialTasks;
        }

        private async Task SendCompletedTaskAsync(string id)
        {
            // Runs before the first await, so the unsent marker is written synchronously when
            // SaveCompletedTaskAsync starts this call. Only a successful call flips the marker to
            // sent; a failure is logged and left for CheckUnSentCompletedTasksAsync on a later
            // DataInit.
            dao.SaveUnsentTask(id);

            try
            {
                await trialChallengeClient.SetTaskCompletedAsync(id);
                dao.SaveSentTask(id);
            
                if(Log.IsInfoEnabled)
                    Log.Info("Trial personal challenge (TPCH) notification with id: {TaskId} was sent", id);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Trial personal challenge (TPCH) notification with id: {TaskId} was not sent, cause: {Message}", id, e.Message);
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so errors from registering or sending never reach the
        /// caller.
        /// </summary>
        private async Task SendWelcomeChallengeStartedAnalyticEvent(TrialChallengeTaskItem taskData, Guid sessionId)
        {
            try
            {
                RegisterWelcomeChallengeContext(taskData, sessionId);
                await analyticEventManager.CreateEventDataCollector("welcome_challenge_task_started").SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic event: {EventName} cannot be sent", "welcome_challenge_task_started");
            }
        }

        private async Task SendWelcomeChallengeCompletedAnalyticEvent()
        {
            try
            {
                await analyticEventManager.CreateEventDataCollector("welcome_challenge_task_completed").SendAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic event: {EventName} cannot be sent", "welcome_challenge_task_completed");
            }
        }

        /// <summary>
        /// Reports the task's Order, not its string ID, as the task ID, and TrialChallengeCount as
        /// the total number of tasks.
        /// </summary>
        private void RegisterWelcomeChallengeContext(TrialChallengeTaskItem task, Guid sessionId)
        {
            analyticEventManager
                .CreateContextDataCollector<WelcomeChallengeAnalyticContextCollector>()
                .WithActivityId(sessionId)
                .WithTaskId(task.Order)
                .WithTaskType(task.TaskType)
                .WithTotalTask(TrialChallengeCount)
                .Register();
        }
    }
}
