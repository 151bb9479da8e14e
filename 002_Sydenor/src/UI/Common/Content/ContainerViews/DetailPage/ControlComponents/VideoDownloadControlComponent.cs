/*
 * Tracks the download state of one route's video and relays the user's download clicks for it.
 * Update reads the live status and progress from the route video manager, caches them and raises a
 * changed flag. A caller collects the cached values through UpdateButtonStateIfChanged, which
 * clears the flag. When the status moves into Done, a downloaded message is published on a
 * background thread. DownloadClicked acts on the live status: it starts, pauses or resumes the
 * download. Resuming first checks the video's size against the free space and shows a warning
 * toast if it does not fit.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Sys.Video.Command;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using System;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage.ControlComponents
{
    public class VideoDownloadControlComponent : MonoBehaviourWithLog
    {
        private RouteVideoDownloadProgress downloadProgress;
        private RouteVideoDownloadStatus downloadStatus;
        
        /// <summary>
        /// Set by Update and SetRoute. Only UpdateButtonStateIfChanged clears it, so several
        /// changes between two reads are reported once.
        /// </summary>
        private bool changed;
        
        private int routeId;
        
        private RouteVideoManager videoManager;
        private IEventAggregator messenger;

        private void Awake()
        {
            // Both lookups throw at once if IoC returns null, so the other members use these
            // fields without null checks.
            videoManager = IoC.Get<RouteVideoManager>() ?? throw new Exception($"{nameof(RouteVideoManager)} not provided by IoC!");
            messenger = IoC.Get<IEventAggregator>() ?? throw new Exception($"{nameof(IEventAggregator)} not provided by IoC!");
        }
        
        private void Update()
        {
            var videoDownloadStatus = videoManager.GetVideoDownloadStatus(routeId);
            var videoDownloadProgress = videoManager.GetVideoDownloadProgress(routeId);
            // Publishing happens only on the transition into Done, not on every poll while the
            // status stays Done.
            if (videoDownloadStatus != downloadStatus)
            {
                changed = true;
                downloadStatus = videoDownloadStatus;
                if (videoDownloadStatus == RouteVideoDownloadStatus.Done)
                {
                    messenger?.PublishOnBackgroundThread(new RouteVideoDownloadedMessage(routeId, removed: false));
                }
            }

            if (downloadProgress != videoDownloadProgress)
            {
                changed = true;
                // The stored progress is its own instance, with the two byte counts copied from
                // the manager's value.
                downloadProgress = new RouteVideoDownloadProgress
                {
                    TotalBytes = videoDownloadProgress.TotalBytes,
                    DownloadedBytes = videoDownloadProgress.DownloadedBytes
                };
            }
        }

        public void SetRoute(int id)
        {
            routeId = id;
            // Forces the next UpdateButtonStateIfChanged to return true, even when the new route's
            // status equals the cached one.
            changed = true;
        }

        /// <summary>
        /// The out values are always filled from the cache, even when it returns false. True means
        /// something changed since the last call that returned true.
        /// </summary>
        public bool UpdateButtonStateIfChanged(out RouteVideoDownloadStatus status, out RouteVideoDownloadProgress progress)
        {
            status = downloadStatus;
            progress = downloadProgress;

            if (!changed) return false;
                
            changed = false;
            return true;
        }

        public void DownloadClicked()
        {
            // Switches on the manager's live status, not the cache. Pausing, Cancelling, Failed
            // and Done do nothing.
            switch (videoManager.GetVideoDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.None:
                case RouteVideoDownloadStatus.Cancelled:
                    StartVideoDownload();
                    break;

                case RouteVideoDownloadStatus.Running:
                    {
                        videoManager.PauseVideoDownload(routeId);
        
                        break;
                    }

                case RouteVideoDownloadStatus.Paused:
                    ResumeVideoDownload();
                    break;
            }
        }

        void StartVideoDownload()
        {
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartVideoDownloadCommand(routeId));
        }

        void ResumeVideoDownload()
        {
            var videoInfo = videoManager.GetVideoInfo(routeId);

            if(videoInfo == null)
            {
                log.Warn("Route video info for route {0} is null.", routeId);
                return;
            }
            if (!HasEnoughSpaceToDownloadVideo(videoInfo.Size))
            {
                new Toast(I18n.Get("DownloadedPausedNotEnoughSpaceErrorMessage"), ToastStyle.Warning)
                    .Show();
                return;
            }
            
            videoManager.ResumeVideoDownloadAsync(routeId);
        }

        /// <summary>
        /// A negative free-space value lets the download go ahead. Otherwise a size of 500 with 400
        /// free returns false, and 400 with 400 free returns true.
        /// </summary>
        bool HasEnoughSpaceToDownloadVideo(long videoSize)
        {
            var freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            
            if (freeSpace < 0)
                return true;

            return videoSize <= freeSpace;
        }
    }
}
