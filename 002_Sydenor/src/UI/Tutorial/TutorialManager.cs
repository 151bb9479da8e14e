/*
 * Hands out new-user tutorial steps one at a time from a queue built when the manager is created.
 * A step starts only when the current screen matches the screen it requires. Starting a step
 * removes it from the queue and dispatches a show command. That command carries a callback that
 * saves dashboard-tutorial completion and then raises TutorialFinished.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.User;
using Sydenor.UI.Tutorial.NewUserTutorial;
using Sydenor.UI.Tutorial.NewUserTutorial.Command;
using PeldaRia.Logging;

namespace Sydenor.UI.Tutorial
{
    public class TutorialManager
    {
        public event Action TutorialFinished;

        /// <summary>
        /// This reads the remote settings on every access. It does not depend on how many steps
        /// remain in the queue.
        /// </summary>
        public bool HasUnfinishedNewUserTutorial => !userSettingsManager.GetRemoteSettings().NewUserDashboardTutorialCompleted;

        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IOnboardingManager onboardingManger;
        private readonly Queue<NewUserTutorialModel> availableNewUserTutorials;

        public TutorialManager(IAppCommandDispatcher commandDispatcher, 
            IUserSettingsManager userSettingsManager,
            IOnboardingManager onboardingManger)
        {
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
            this.onboardingManger = onboardingManger ?? throw new ArgumentNullException(nameof(onboardingManger));
            availableNewUserTutorials = NewUserTutorialQueueFactory.CreateAvailableTutorialsQueue();
        }

        public bool TryStartNextStepNewUserDashboardTutorial()
        {
            // A false result means no steps remain.
            if (availableNewUserTutorials.Count == 0)
            {
                return false;
            }

            var currentScreenType = TutorialScreenUtils.GetCurrentScreenType();
            var requiredScreenType = availableNewUserTutorials.Peek().RequiredScreenType;
            // On a screen mismatch the step stays at the head of the queue and the result is still
            // true, so a later call on the right screen can start it.
            if (requiredScreenType != currentScreenType)
            {
                Log.Info("Tutorial for {TutorialScreenType} is available in the queue but the screen does not match!", requiredScreenType);
                return true;
            }
            
            // The step is removed before the command is dispatched, so a later call moves on to
            // the next step.
            var extendedTutorialModel = availableNewUserTutorials.Dequeue();
            var command = new ShowNewUserTutorialCommand(extendedTutorialModel.TutorialType,
                extendedTutorialModel.NavigateToScreenType, 
                () =>
                {
                    // Runs only when the command calls it. Completion is saved before listeners of
                    // TutorialFinished are notified.
                    onboardingManger.SaveDashboardTutorialCompleted();
                    TutorialFinished?.Invoke();
                });
            commandDispatcher.Dispatch(command);
            
            return true;
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
