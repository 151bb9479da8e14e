/*
 * Drives a route-video download button by polling the video manager every 200 ms for the route's
 * status and progress, then switching icons, label, circular style and tooltip to match. SetRoute
 * stores the route and restarts polling. Each poll redraws through Set and raises
 * DownloadStatusChanged only when the status differs from the last one seen. A click reads the
 * current status and then starts the download through the app command dispatcher, resumes it after
 * a free-space check, or pauses it; the other statuses do nothing.
 */
using System;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Toasts;
using UnityEngine.UIElements;
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.Video.Command;

namespace Sydenor.UI.UIToolkit.Detail {
  public class DownloadRouteButton : UitkTemplateScript {
    /// <summary>
    /// True only when a route is set and the manager reports Done right now; it queries the manager
    /// directly rather than using the polled lastStatus.
    /// </summary>
    public bool IsDownloaded => routeId.HasValue && videoManager.GetVideoDownloadStatus(routeId.Value) == RouteVideoDownloadStatus.Done;
    public Action<RouteVideoDownloadStatus> DownloadStatusChanged { get; set; }

    readonly RouteVideoManager videoManager = IoC.Get<RouteVideoManager>();
    readonly Button button;
    readonly VisualElement iconIdle;
    readonly VisualElement iconPause;
    readonly VisualElement iconProgress;
    readonly CircleProgressElement progressBar;
    readonly Label text;

    int? routeId;
    /// <summary>
    /// Starts at the enum's default value, so a first polled status equal to that default raises no
    /// DownloadStatusChanged.
    /// </summary>
    RouteVideoDownloadStatus lastStatus;
    IVisualElementScheduledItem schedule;

    public DownloadRouteButton(Button downloadButton) : base(downloadButton) {
      button = downloadButton;
      iconIdle = button.AssertQ("IconIdle");
      iconPause = button.AssertQ("IconPause");
      iconProgress = button.AssertQ("IconProgress");
      progressBar = iconProgress.AssertQ<CircleProgressElement>();
      text = button.AssertQ<Label>("Text");

      button.Clicked(DownloadClicked, "downloadbutton");
    }

    public void SetRoute(int? routeId) {
      this.routeId = routeId;
      UpdateStatus();

      // Pausing the previous scheduled item stops polling for the old route, so repeated SetRoute
      // calls do not leave several pollers running.
      schedule?.Pause();
      schedule = Root.schedule.Execute(UpdateStatus);
      schedule.Every(200);
    }

    void UpdateStatus() {
      // With no route set, the scheduled tick still fires but returns here without redrawing or
      // raising the event.
      if (!routeId.HasValue) return;

      var status = videoManager.GetVideoDownloadStatus(routeId.Value);
      var progress = videoManager.GetVideoDownloadProgress(routeId.Value);
      Set(status, progress);

      // Set runs on every tick so the progress value stays current, while the event fires only on
      // a status change.
      if (lastStatus == status) return;
      lastStatus = status;
      DownloadStatusChanged?.Invoke(status);
    }

    void Set(RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress) {
      // These idle statuses share one look: plain icon, circular style and hidden text.
      var iconIdleIsOn = status is RouteVideoDownloadStatus.None or RouteVideoDownloadStatus.Cancelled or RouteVideoDownloadStatus.Cancelling or RouteVideoDownloadStatus.Failed;
      iconIdle.SetDisplay(iconIdleIsOn);
      iconPause.SetDisplay(status is RouteVideoDownloadStatus.Pausing or RouteVideoDownloadStatus.Paused);
      iconProgress.SetDisplay(status is RouteVideoDownloadStatus.Running);
      button.EnableInClassList("circular", iconIdleIsOn);

      // A null progress shows an empty ring (0).
      progressBar.Value = (float)(progress?.Value ?? 0);

      string tooltip;
      // Running shows downloaded and total bytes divided by 1,000,000 as MB; a null progress makes
      // both lifted values null, which interpolate as empty text.
      text.text = status switch {
                    RouteVideoDownloadStatus.Pausing => Backend.Translation.I18n.Get("DownloadRouteButtonPaused"),
                    RouteVideoDownloadStatus.Paused => Backend.Translation.I18n.Get("DownloadRouteButtonPaused"),
                    RouteVideoDownloadStatus.Done => Backend.Translation.I18n.Get("DownloadRouteButtonDownloaded"),
                    RouteVideoDownloadStatus.Running => $"{progress?.DownloadedBytes / 1000000} / {progress?.TotalBytes / 1000000} MB",
                    _ => string.Empty
                  };
      text.SetDisplay(!iconIdleIsOn);
      // Uppercasing runs after the switch, so translated strings are uppercased too.
      text.text = text.text.ToUpper();
      tooltip = status switch {
                  RouteVideoDownloadStatus.None => "DownloadRouteButtonTooltip",
                  RouteVideoDownloadStatus.Cancelled => null,
                  RouteVideoDownloadStatus.Cancelling => null,
                  RouteVideoDownloadStatus.Failed => null,
                  RouteVideoDownloadStatus.Pausing => null,
                  RouteVideoDownloadStatus.Paused => "DownloadRouteButtonResumeTooltip",
                  RouteVideoDownloadStatus.Done => null,
                  RouteVideoDownloadStatus.Running => "DownloadRouteButtonPauseTooltip",
                  _ => null
                };
      // Tooltip keys get the "simple/" prefix; a null key removes the tooltip.
      button.SetTooltip(string.IsNullOrEmpty(tooltip) ? null : "simple/" + tooltip);
    }

    void DownloadClicked() {
      // Requires SetRoute to have been given a route, since Value is read without a check.
      var status = videoManager.GetVideoDownloadStatus(routeId.Value);
      // Pausing, Cancelling and Done have no case, so clicks in those states do nothing.
      switch (status) {
        case RouteVideoDownloadStatus.None:
        case RouteVideoDownloadStatus.Cancelled:
          StartVideoDownload();
          break;
        case RouteVideoDownloadStatus.Paused:
        case RouteVideoDownloadStatus.Failed:
          ResumeVideoDownload();
          break;
        case RouteVideoDownloadStatus.Running:
          videoManager.PauseVideoDownload(routeId.Value);
          break;
      }
    }

    void StartVideoDownload() {
      UIController.Instance.AppCommandDispatcher.Dispatch(new StartVideoDownloadCommand(routeId.Value));
    }

    void ResumeVideoDownload() {
      var videoInfo = videoManager.GetVideoInfo(routeId.Value);
      if (videoInfo == null) {
        Log.Warn("Route video info for route {0} is null.", routeId.Value);
        return;
      }

      // The check uses the full video size from the info, not the bytes still missing.
      var hasEnoughSpaceToDownloadVideo = HasEnoughSpaceToDownloadVideo(videoInfo.Size);
      if (!hasEnoughSpaceToDownloadVideo) {
        new Toast(I18n.Get("DownloadedPausedNotEnoughSpaceErrorMessage"), ToastStyle.Warning).Show();
        return;
      }
      
      videoManager.ResumeVideoDownloadAsync(routeId.Value);
    }

    bool HasEnoughSpaceToDownloadVideo(long videoSize) {
      var freeSpace = videoManager.GetFreeSpaceForVideoDownload();
      // Any free-space result of -1 or below lets the resume go ahead without comparing sizes.
      if (freeSpace <= -1) return true;
      
      var freeSpaceLeft = freeSpace - videoSize;
      // Equal sizes pass: 500 free minus a 500-byte video leaves 0, which returns true.
      return freeSpaceLeft >= 0;
    }
  }
}
