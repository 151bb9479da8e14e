/*
 * Captures screenshots during a training session and uploads them, either on demand or on a timed
 * schedule. SetNewSession must be called first: it stores the screenshot maker, AR controller,
 * training and optional video player, and loads the schedule from remote config, falling back to
 * built-in defaults. Until then IsSessionRunning fails and nothing is captured.
 * TryTakeAutoSnapshot takes at most one snapshot per call, when every gate passes and the first
 * pending timestamp is behind the training time. The manual path ignores the schedule and shows a
 * toast after a successful upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Snapshots.Model;
using Sydenor.Backend.User;
using PeldaRia.Video.SXPlayer;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Snapshots;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.Backend.Training;
using Sydenor.Backend.UnityCloudServices.ABTesting;
using Sydenor.Backend.Activity.Model;
using UnityEngine;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Snapshots
{
    public class TakeSnapshotsManager : ITakeSnapshotsManager
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();
		/// <summary>
		/// Below this cached packet count, the video is treated as still loading and automatic
		/// snapshots wait.
		/// </summary>
		private const int MinimumPacketsInCache = 30;
		/// <summary>
		/// Copied with ToList per session, because scheduled entries are removed as they are used.
		/// </summary>
		private static readonly List<int> DefaultSnapshotTimestampSeconds = new List<int>()
        {
            30,  // 0.5 min
            600, // 10 min
            1800, // 30 min
            3000 // 50 min
        };
		private readonly ISnapshotManager snapshotManager;
		private readonly IUserSettingsManager userSettingsManager;
		private readonly IFeatureFlagManager featureFlagManager;
		private readonly IRuntimeConfigStoreProvider remoteConfigProvider;

		private ScreenshotMaker currentScreenshotMaker;
		private TrainingARController currentArController;
		private AvrPlayerApp currentSxPlayer;
		private Guid currentSessionId;
		/// <summary>
		/// Consumed from the front; each automatic snapshot removes one entry.
		/// </summary>
		private List<int> actualSnapshotTimestampsSeconds = new List<int>();
		private bool canTakeAutomaticSnapshot;
        private ITraining currentTraining;

		public TakeSnapshotsManager(
            ISnapshotManager snapshotManager,
            IUserSettingsManager userSettingsManager,
            IFeatureFlagManager featureFlagManager,
            IRuntimeConfigStoreProvider remoteConfigProvider)
		{
			this.snapshotManager = snapshotManager ?? throw new ArgumentNullException(nameof(snapshotManager));
			this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
			this.featureFlagManager = featureFlagManager ?? throw new ArgumentNullException(nameof(featureFlagManager));
			this.remoteConfigProvider = remoteConfigProvider ?? throw new ArgumentNullException(nameof(remoteConfigProvider));
		}

		public void SetNewSession(Guid sessionId, ITraining training, ScreenshotMaker screenshotMaker, TrainingARController arController, ActivityTrainingType activityTrainingType)
		{

            bool isUnspecifiedTraining =
                activityTrainingType == ActivityTrainingType.Unspecified;

            // Automatic snapshots are off for unspecified training types or when the user setting
            // is off; manual snapshots are unaffected.
            canTakeAutomaticSnapshot =
                    !isUnspecifiedTraining
                    && userSettingsManager.GetLocalSettings().AutomaticSnapshotsEnabled;

            currentSessionId = sessionId;
            currentTraining = training;
			currentScreenshotMaker = screenshotMaker;
			currentArController = arController;
			// The player is kept only when the route video is an AvrPlayerApp. Otherwise it is
			// null and IsVideoLoading never blocks.
			if (arController != null && arController.RouteVideo != null)
			{
				currentSxPlayer = arController.RouteVideo.VideoPlayer as AvrPlayerApp;
			}
			else
			{
				currentSxPlayer = null;
			}

			// If reading or parsing the remote value throws, a fresh copy of the defaults replaces
			// the schedule.
			try
			{
				var timestampsJson =
					remoteConfigProvider.Store.GetString("SNAPSHOT_TIMESTAMPS_SECONDS", "");
				actualSnapshotTimestampsSeconds =
					JsonUtils.ToObject<List<int>>(timestampsJson);
			}
			catch
			{
				Log.Warn("Failed to get remote settings for {Key}, using defaults", "SNAPSHOT_TIMESTAMPS_SECONDS");
				actualSnapshotTimestampsSeconds = DefaultSnapshotTimestampSeconds.ToList();
			}
		}

		/// <summary>
		/// Returns false without uploading when no session is running or the screenshot comes back
		/// null; otherwise returns the upload result.
		/// </summary>
		private async Task<bool> TakeSnapshotAsync(bool autoSnapshot)
		{
			if(!IsSessionRunning())
			{
                return false;
			}

            var screenshot = currentScreenshotMaker.TakeScreenshot(currentArController);
            if (screenshot == null)
			{
				return false;
			}

            var imageInfoModel = autoSnapshot ?
                SnapshotImageInfo.CreateAutoSnapshot(screenshot, currentSessionId) :
                SnapshotImageInfo.CreateManualSnapshot(screenshot, currentSessionId);

            var result = await snapshotManager.UploadSnapshot(imageInfoModel);

            return result;
        }
		public async Task TakeManualSnapshotAsync()
		{
			var result = await TakeSnapshotAsync(autoSnapshot: false);

			// Failed or skipped snapshots show no message.
			if (result)
			{
				var snapshotCapturedToast = new Toast($"{I18n.Other.Get("snapshotCaptured")}");
				snapshotCapturedToast.Show();
			}
        }

        private bool ShouldTakeAutomaticSnapshot()
        {
			if (!canTakeAutomaticSnapshot)
			{
				return false;
			}
			if(!IsSessionRunning())
			{
                return false;
			}
			if (IsVideoLoading())
			{
                return false;
			}
			if (currentArController.VisibleModels == 0)
			{
                return false;
			}
			if (!snapshotManager.SnapshotTakeAvailable)
			{
                return false;
			}

            // Once every scheduled time has been used, no further automatic snapshots occur for
            // this session.
            if (!actualSnapshotTimestampsSeconds.Any())
            {
                return false;
            }

			// Strict comparison against the training time. With schedule [30, 600] and Time 31, a
			// snapshot is due and 30 is removed, so the next one waits for Time past 600. The
			// entry is removed before the upload runs, so a failed upload is not retried.
			var shouldTakeSnapshot =
				actualSnapshotTimestampsSeconds.First() < currentTraining.Time;

            if (shouldTakeSnapshot)
			{
				actualSnapshotTimestampsSeconds.RemoveAt(0);
			}

			return shouldTakeSnapshot;
        }
		private bool IsVideoLoading()
		{
			if (currentSxPlayer == null)
			{
                return false;
			}
            // For example, 29 cached packets counts as loading.
            return currentSxPlayer.CachedPacketCount < MinimumPacketsInCache;
        }
        private bool IsSessionRunning()
        {
            if (currentArController == null)
			{
				return false;
			}
			if (currentScreenshotMaker == null)
			{
                return false;
			}
            // A null training also fails this check, since its state is not Running.
            if (currentTraining?.State != TrainingState.Running)
			{
                return false;
			}

            return true;
        }

		public void TryTakeAutoSnapshot()
		{
			if(!ShouldTakeAutomaticSnapshot())
			{
                return;
			}

            // Started without awaiting; the upload result is discarded.
            TakeSnapshotAsync(true)
            .AsyncCall();
		}
	}
}
