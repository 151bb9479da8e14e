/*
 * Saves a snapshot of a running training as an activity every 30 seconds of training time.
 * StartMonitoring picks the training and the first save point. Unity's per-frame Update then calls
 * Backup while that training reports InProgress, and Backup builds an activity through the factory
 * and hands it to the activity manager's asynchronous save. backupCancellationToken marks a save
 * in flight: while it is set no new save starts, the save's continuation clears it, and
 * ForceBackup cancels it so it can save at once. Awake must run before any backup, since it
 * resolves both services from the IoC container.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Common.Training
{
    public sealed class ActivityBackupController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Gap in training seconds between two periodic backups, and also the least training time
        /// before any backup is made.
        /// </summary>
        private const double ActivityBackUpTimeStepInSeconds = 30;

        /// <summary>
        /// Training time at which the next periodic backup is due; it moves forward each time
        /// Backup gets past its checks.
        /// </summary>
        private double nextBackupTimeInSeconds;
        private ITraining training;
        private IActivityManager activityManager;
        private ITrainingActivityFactory trainingActivityFactory;
        /// <summary>
        /// Set while a save is in flight and null otherwise; Backup treats it as the busy flag.
        /// </summary>
        private CancellationTokenSource backupCancellationToken;

        public bool IsMonitoring { get; private set; }

        private void Awake()
        {
            activityManager = IoC.Get<IActivityManager>() ?? throw new ArgumentNullException(nameof(IActivityManager), "Can not get IActivityManager instance from IoC");
            trainingActivityFactory = IoC.Get<ITrainingActivityFactory>() ?? throw new ArgumentNullException(nameof(ITrainingActivityFactory), "Can not get ITrainingActivityFactory instance from IoC");
        }

        public void StartMonitoring(ITraining targetTraining)
        {
            training = targetTraining ?? throw new ArgumentNullException(nameof(targetTraining));
            var completedTime = training.Time;
            // A training that already has more than 30 s is saved as soon as Update sees it: Time
            // 95 makes the first save due at 95, while Time 10 waits until 30.
            nextBackupTimeInSeconds = completedTime > ActivityBackUpTimeStepInSeconds ? 
                completedTime : 
                ActivityBackUpTimeStepInSeconds;
            IsMonitoring = true;
        }

        public void StopMonitoring()
        {
            training = null;
        }

        /// <summary>
        /// Starts a backup independing on monitoring state.
        /// </summary>
        public void ForceBackup(ITraining targetTraining)
        {
            // Trainings whose total time is under one backup step are not force-saved.
            if (targetTraining.TotalTime < ActivityBackUpTimeStepInSeconds)
            {
                return;
            }
            
            // Cancels a running save and clears its token so Backup starts a new save right away.
            backupCancellationToken?.Cancel();
            backupCancellationToken = null;
            // double.MaxValue passes both time checks in Backup, so only the in-flight check could
            // stop it, and that check was just cleared.
            Backup(double.MaxValue, targetTraining);
        }
        
        private void Backup(double trainingTime, ITraining targetTraining)
        {
            // Skips when training time is under 30 s, when the next save isn't due yet, or when a
            // save is still running.
            if (trainingTime < ActivityBackUpTimeStepInSeconds || nextBackupTimeInSeconds > trainingTime || backupCancellationToken != null)
            {
                return;
            }

            try
            {
                // The schedule moves before the activity is built, so a failed creation is not
                // tried again for another 30 s of training time: a failure at Time 60 means the
                // next try at 90.
                nextBackupTimeInSeconds = targetTraining.Time + ActivityBackUpTimeStepInSeconds;

                var activity = trainingActivityFactory.CreateActivity(targetTraining);
                var cts = new CancellationTokenSource();
                backupCancellationToken = cts;
                // The continuation runs on the synchronization context that was current when
                // Backup ran, so it changes the fields from that context.
                activityManager.SaveAsync(activity, cts.Token).ContinueWith((resultedTask) =>
                {
                    cts.Dispose();
                    // ForceBackup may already have put a newer save's token here; only the owning
                    // save clears the field, so the newer save keeps its busy marker.
                    if (backupCancellationToken == cts)
                    {
                        backupCancellationToken = null;
                    }

                    // Only faulted saves are logged; a save that ends cancelled is not.
                    if (resultedTask.IsFaulted)
                    {
                        log.Error(resultedTask.Exception, "Backup activity failed: {Message}", resultedTask.Exception?.Message);
                    }

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (ActivityValidationException activityException)
            {
                // Validation failures are logged at the level carried by the exception; any other
                // severity is logged as Info.
                if (activityException.Severity == Severity.Error)
                {
                    log.Error(activityException, "Failed to create activity backup for training: {Message}", activityException.Message);
                }
                else if (activityException.Severity == Severity.Warn)
                {
                    log.Warn(activityException, "Failed to create activity backup for training: {Message}", activityException.Message);
                }
                else
                {
                    log.Info(activityException, "Failed to create activity backup for training: {Message}", activityException.Message);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to create activity backup for training: {Message}", ex.Message);
            }
        }

        private void Update()
        {
            var t = training;
            // Nothing is saved unless a training is monitored and reports InProgress.
            if (t is not {InProgress: true})
                return;
            Backup(training.Time, training);
        }

        private void OnDestroy()
        {
            // Only a save still in flight holds a token to dispose here.
            if (backupCancellationToken == null)
                return;
            backupCancellationToken.Dispose();
            backupCancellationToken = null;
            training = null;
        }
    }
}
