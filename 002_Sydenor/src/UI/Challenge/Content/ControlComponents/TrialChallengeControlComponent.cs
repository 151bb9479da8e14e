/*
 * Drives the trial challenge's buttons. SetTrialChallenge stores the view model and refreshes each
 * task's completion from the manager's stored completions. RideNext then starts the first
 * uncompleted task, registering it with the manager under the new session id before dispatching
 * the training command. Awake must run before SetTrialChallenge, since that needs the manager.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training.Command;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Utils.Training;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Challenge.Content.ControlComponents
{
    public class TrialChallengeControlComponent : MonoBehaviourWithLog
    {
        TrialChallengeButtonsViewModel trialChallenge;
        ITrialChallengeManager trialChallengeManager;
        /// <summary>
        /// With an empty task list, All returns true, so there is nothing to ride.
        /// </summary>
        public bool CanRideNext => !trialChallenge.Data.Tasks.All(t => t.IsCompleted);

        public void Awake()
        {
            trialChallengeManager = Caliburn.Micro.IoC.Get<ITrialChallengeManager>();
        }
        public void SetTrialChallenge(TrialChallengeButtonsViewModel data)
        {
            trialChallenge = data;
            trialChallenge.Data.UpdateTaskCompletionStatus(trialChallengeManager.LoadCompletedTasks());
        }
        public void RideNext()
        {
            if (trialChallenge == null)
            {
                throw new NullReferenceException("No trial challenge data!");
            }
            
            var nextTask = trialChallenge.Data.Tasks.FirstOrDefault(t => !t.IsCompleted);

            if (nextTask == null)
            {
                // No more tasks left
                return;
            }
            
            var settingsData = TrainingPrepareSettingsData.CreateTrialChallengeTask(nextTask);
            // The manager receives the session id from the same settings object that the training
            // command carries, so both refer to one session.
            trialChallengeManager.StartTrialChallengeTask(nextTask, settingsData.SessionId);
            
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTrainingCommand(settingsData));
        }
        public void MoreInfo()
        {
            // Tolerates missing data at every level: with no data, or with every task done,
            // nothing is opened.
            var nextTask = trialChallenge?.Data?.Tasks?.FirstOrDefault(t => !t.IsCompleted);
            if (nextTask == null)
            {
                return;
            }
            UIUtils.OpenUrl(nextTask.DetailUrl);
        }
    }
}
