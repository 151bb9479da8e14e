/*
 * Forwards screen, activity, user and diagnostics details to the metadata manager, which owns the
 * session's log tags. Close flushes NLog's pending writes. HandlePreviousAppCrash writes each
 * crash report Unity kept from the last run as an error, then deletes them all.
 */
using System.Collections.Generic;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Utils.Training;
using UnityEngine;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// The app's side of logging: keeps the session's tags current and reports a crash of the last session.
    /// </summary>
    public class LoggingManager : ILoggingManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly ILoggingMetadataManager metadataManager;

        public LoggingManager(ILoggingMetadataManager metadataManager)
        {
            this.metadataManager = metadataManager;
        }

        public void SetScreenName(string screen)
        {
            Log.Debug("Screen: {Screen}", screen);
            metadataManager.SetScreen(screen);
        }

        public void SetActivityMetadata(TrainingPrepareSettingsData settings) => metadataManager.SetActivity(settings);

        /// <summary>
        /// Changes only this one key; a null or empty value removes the tag instead of setting it.
        /// </summary>
        public void SetUserMetadata(string key, string value) =>
            metadataManager.SetCustomTags(new Dictionary<string, string> { [key] = value });

        public void EnableMonitoring(DiagnosticsLevelType level) => metadataManager.SetLoggingLevelTag(level);

        public void Close() => LogManager.Flush();

        public void FinishActivity() => metadataManager.FinishActivity();

        public void HandlePreviousAppCrash()
        {
            foreach (var report in CrashReport.reports)
            {
                Log.Error("The previous session crashed at {Time}: {Report}", report.time, report.text);
            }

            // Removing the reports after logging them keeps the next start from reporting the same
            // crash again.
            CrashReport.RemoveAll();
        }
    }
}
