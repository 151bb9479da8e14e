/*
 * Tracks per-route video downloads by joining three sources: infos saved through the dao, files on
 * disk, and an in-memory dictionary of download state keyed by route id. Init rebuilds that
 * dictionary from saved infos and whatever final or partial files exist. The public start method
 * then saves a new info and launches a background download, and pause or cancel only flag the
 * entry and cancel its token. The status each caller sees is derived from the entry's Running and
 * Paused flags, its token and its stored result. File paths resolve through the entry's info, so
 * deletions must run before the entry is removed. VideoDownloaderToFile wraps a large-file
 * downloader and adds a check that the downloaded byte count matches the expected size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoManager : EventAggregatorSubscriber, IHandle<UserSettingsLocalChangedMessage>
    {
        /// <summary>
        /// Raised on the UI thread once each download task ends, whether it succeeded, failed or
        /// was cancelled. The empty default delegate lets Invoke run without a null check.
        /// </summary>
        public event Action<int> DownloadCompleted = delegate { };

        /// <summary>
        /// Used only for desktop custom paths, which take the form {routeId}.mp4; the default route
        /// folder uses a fixed video.mp4 name and a literal *.part* pattern instead.
        /// </summary>
        private const string VideoExtension = ".mp4";
        private const string TempExtension = ".part";

        private readonly RouteVideoDao dao;

        /// <summary>
        /// One entry per route the manager currently knows about. A new download removes and
        /// re-adds the entry, because Add throws on a duplicate key.
        /// </summary>
        private readonly Dictionary<int, VideoDownloadData> videoData = new Dictionary<int, VideoDownloadData>();

        /// <summary>
        ///     Will be initialized in Init and cleared afterwards.
        /// </summary>
        private List<RouteVideoInfo> initVideoInfos;

        private readonly IMetricManager metricManager;

        /// <summary>
        /// Per-request timeout handed to every downloader that the private start method creates.
        /// </summary>
        private static readonly TimeSpan VideoDownloadRequestTimeout = TimeSpan.FromSeconds(15);

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug logging needs both NLog's debug level and the app config flag.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugLog.DebugRouteVideoManager;

        /// <summary>
        /// Every downloader receives the metric manager, and the dao reads and writes video infos
        /// through the large-files storage manager.
        /// </summary>
        public RouteVideoManager(LargeFilesStorageManager storageManager, IMetricManager metricManager) : base(null, true)
        {
            dao = new RouteVideoDao(storageManager);
            this.metricManager = metricManager;
        }

        /// <summary>
        /// On desktop, a non-empty folder makes newly created infos point to
        /// {folder}/{routeId}.mp4. Infos that already exist keep their stored Path.
        /// </summary>
        public string DownloadFolder { get; set; }

        /// <summary>
        /// Meant to run once before other queries; a second call, or duplicate route ids from
        /// LoadAll, would make videoData.Add throw. Each saved info lands in one of three branches:
        /// a final file exists, only temp files exist, or neither exists.
        /// </summary>
        public void Init()
        {
            if (Debug)
            {
                Log.Debug("Default route videos path: {VideoDir}", dao.GetVideosDir());
            }
            
            // Kept in a field for the whole loop, because path lookups call GetVideoInfo, which
            // falls back to this list. That fallback lets custom desktop paths resolve for routes
            // that have not been added to videoData yet.
            initVideoInfos = dao.LoadAll();
            try
            {
                foreach (RouteVideoInfo videoInfo in initVideoInfos)
                {
                    if (ContainsVideoFile(videoInfo.RouteId))
                    {
                        var data = new VideoDownloadData
                        {
                            Info = videoInfo,
                            Result = DownloaderResult.CreateDownloaded()
                        };
                        // The entry is added before the size check, because IsValidVideoFile reads
                        // the info via GetVideoInfo. Its status is Done, not Running, so
                        // DeleteVideo will not refuse it.
                        videoData.Add(videoInfo.RouteId, data);

                        if (!IsValidVideoFile(videoInfo.RouteId, true))
                        {
                            // On a size mismatch the whole route is cleared: final file, temp
                            // files, saved info and dictionary entry.
                            DeleteVideo(videoInfo.RouteId);
                        }
                    }
                    else if (ContainsTempVideoFile(videoInfo.RouteId))
                    {
                        // Sums the lengths of every matching temp file for the route.
                        var currentSize = GetVideoTempFileSize(videoInfo.RouteId);

                        // remove temp video files if not valid
                        if (currentSize < 1_048_576 || currentSize > videoInfo.Size)
                        {
                            DeleteVideoTempFiles(videoInfo.RouteId);
                            dao.Delete(videoInfo.RouteId);
                            Log.Info("Temp files for route {RouteId} were deleted, because file oversize or less then 1MB [File size: {FilesSize}]",
                                    videoInfo.RouteId, currentSize);
                            // No dictionary entry is created, so the route's status reads None.
                            continue;
                        }

                        // A cancelled result with Paused set makes GetVideoDownloadStatus return
                        // Paused, which CanResumeVideoDownload accepts as long as the temp file
                        // exists.
                        var data = new VideoDownloadData
                        {
                            Info = videoInfo,
                            Result = DownloaderResult.CreateCancelled(),
                            Paused = true
                        };

                        videoData.Add(videoInfo.RouteId, data);
                    }
                    else //remove videos that cannot be played
                    {
                        // No files exist for the route, so only the saved info is dropped.
                        dao.Delete(videoInfo.RouteId);
                    }
                }
            }
            finally
            {
                // Cleared even when the loop throws, so later lookups consult videoData only.
                initVideoInfos = null;
            }
        }
        
        /// <summary>
        /// Reads saved infos straight from the dao and leaves videoData unchanged. Temp-file lookup
        /// resolves a custom desktop path only through videoData or the init list, so for routes in
        /// neither it searches the default route folder.
        /// </summary>
        public void RemoveAllTempFiles()
        {
            foreach (RouteVideoInfo videoInfo in dao.LoadAll())
            {
                if (ContainsTempVideoFile(videoInfo.RouteId))
                {
                    DeleteVideoTempFiles(videoInfo.RouteId);
                    dao.Delete(videoInfo.RouteId);

                    Log.Info("Video temp files for route {RouteId} were deleted, cause: app update", videoInfo.RouteId);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot of the infos held in videoData; infos that exist only in the dao are
        /// not included.
        /// </summary>
        public IReadOnlyList<RouteVideoInfo> GetVideoInfos()
        {
            List<RouteVideoInfo> result = new List<RouteVideoInfo>();
            foreach (KeyValuePair<int, VideoDownloadData> pair in videoData)
            {
                result.Add(pair.Value.Info);
            }

            return result;
        }

        /// <summary>
        /// Checks the dictionary first, then the list loaded during Init while it is still set.
        /// Otherwise it returns null.
        /// </summary>
        public RouteVideoInfo GetVideoInfo(int routeId)
        {
            if (videoData.TryGetValue(routeId, out VideoDownloadData data))
            {
                return data.Info;
            }

            // we can be during init
            if (initVideoInfos == null)
            {
                return null;
            }

            return initVideoInfos.FirstOrDefault(v => v.RouteId == routeId);
        }

        /// <summary>
        /// A null result makes callers fall back to the default route folder.
        /// </summary>
        public string GetVideoInfoPath(int routeId)
        {
            RouteVideoInfo info = GetVideoInfo(routeId);

            return info == null || info.Path.IsNullOrEmpty() ? null : info.Path;
        }

        /// <summary>
        /// Only the Running status blocks deletion; Pausing and Cancelling let it proceed. Files
        /// are deleted before the dao info and the dictionary entry, because path resolution reads
        /// the info from videoData. Removing the entry first would send the lookups to the default
        /// folder.
        /// </summary>
        public bool DeleteVideo(int routeId)
        {
            if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
            {
                Log.Warn($"Trying to delete video for route {routeId} while video download is in progress.");
                return false;
            }

            Log.Info($"Deleting video for route {routeId}...");

            DeleteVideoFile(routeId);
            DeleteVideoTempFiles(routeId);
            dao.Delete(routeId);
            videoData.Remove(routeId);
            // Publishes the same message a start sends, but with true as its second argument where
            // a start passes false.
            messenger?.PublishOnBackgroundThread(new RouteVideoDownloadedMessage(routeId, true));

            return true;
        }

        /// <summary>
        /// Returns false without side effects if an info already exists for the route, unless its
        /// download was cancelled. Otherwise it clears leftover files and the saved info before
        /// creating a new info. unauthorizedAccess is true only when a folder check explicitly
        /// returned false; a null result counts as allowed.
        /// </summary>
        public bool StartVideoDownloadAsync(int routeId, RouteVideoSetData routeVideoData, string name, out bool unauthorizedAccess)
        {
            // A null access result counts as allowed.
            bool HasDeniedAccess(bool? access)
            {
                return access is { } && access.Value == false;
            }

            // Any existing route that is not Cancelled (Running, Paused, Done, Failed and so on)
            // is left untouched.
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo != null && GetVideoDownloadStatus(routeId) != RouteVideoDownloadStatus.Cancelled)
            {
                unauthorizedAccess = false;
                return false;
            }

            // Leftovers are removed using the old entry's path, which can differ from the new
            // info's path if DownloadFolder has changed since.
            DeleteVideoFile(routeId);
            DeleteVideoTempFiles(routeId);
            dao.Delete(routeId);

            videoInfo = CreateVideoInfo(routeId, routeVideoData, name);
            var filePath = string.IsNullOrEmpty(videoInfo.Path) ? GetVideoFilePath(videoInfo.RouteId) : videoInfo.Path;
            var path = Path.GetDirectoryName(filePath);
            // Both checks target the folder of the resolved file path. The write result is
            // computed first, but the read check is evaluated first in the condition.
            var accessToDir = path.CheckFolderWriteAccess();

            // On denial, the old files and saved info are already gone, yet the new info is never
            // saved, and any old cancelled entry stays in videoData.
            if(HasDeniedAccess(path.CheckFolderReadAccess()) || HasDeniedAccess(accessToDir))
            {
                unauthorizedAccess = true;
                return false;
            }

            // The info is saved before the download starts, so a later Init can find it and resume
            // from temp files.
            dao.Save(videoInfo);

            // The private overload runs synchronously up to its first await, so the new Running
            // entry is already in videoData when this returns true.
            StartVideoDownloadAsync(videoInfo).AsyncCall();
            messenger?.PublishOnBackgroundThread(new RouteVideoDownloadedMessage(routeId, false));
            unauthorizedAccess = false;
            return true;
        }

        /// <summary>
        /// Resumes only a Paused or Failed route that still has temp files. The resume offset is
        /// the sum of the temp files, because a stopped entry without a success result reports
        /// downloaded bytes from them.
        /// </summary>
        public bool ResumeVideoDownloadAsync(int routeId)
        {
            if (!CanResumeVideoDownload(routeId))
            {
                return false;
            }

            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            long currentSize = GetVideoDownloadedBytes(routeId);

            StartVideoDownloadAsync(videoInfo, currentSize).AsyncCall();
            return true;
        }

        /// <summary>
        /// Pausing is a cancellation that keeps the temp file so the download can be resumed later.
        /// </summary>
        public void PauseVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, true);
        }

        /// <summary>
        /// Only Running downloads are paused and reported; routes already Pausing or Cancelling are
        /// skipped. Pausing only sets flags and cancels a token, so the Keys enumeration is not
        /// disturbed.
        /// </summary>
        public List<int> PauseAllVideoDownloads()
        {
            var pausedIds = new List<int>();
            foreach (int videoDataId in videoData.Keys)
            {
                if (GetVideoDownloadStatus(videoDataId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(videoDataId);
                    pausedIds.Add(videoDataId);
                }
            }

            Log.Info("{Name}: {PausedIds}", nameof(PauseAllVideoDownloads), pausedIds);
            return pausedIds;
        }

        /// <summary>
        /// Cancelling clears KeepTempFile on the downloader, and the route's status becomes
        /// Cancelled instead of Paused.
        /// </summary>
        public void CancelVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, false);
        }

        /// <summary>
        /// Running downloads are paused rather than cancelled, so their temp files stay. A later
        /// Init then sees them and restores the routes as Paused.
        /// </summary>
        protected override void DoDisposeManaged()
        {
            foreach (int videoDataId in videoData.Keys)
            {
                if (GetVideoDownloadStatus(videoDataId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(videoDataId);
                }
            }

            base.DoDisposeManaged();
        }

        /// <summary>
        /// Replaces the route's entry with a Running one and awaits the download on a long-running
        /// task. It then clears Running, logs the outcome and raises DownloadCompleted. While the
        /// task runs, CancelVideoDownload may flip Paused and KeepTempFile on the same entry.
        /// </summary>
        private async Task StartVideoDownloadAsync(RouteVideoInfo videoInfo, long from = 0)
        {
            string filePath = string.IsNullOrEmpty(videoInfo.Path) ? GetVideoFilePath(videoInfo.RouteId) : videoInfo.Path;
            FilesystemUtils.EnsureDirsForFile(filePath);

            // Removed first so Add does not throw when an older entry exists.
            videoData.Remove(videoInfo.RouteId);

            // KeepTempFile starts true so partial data survives a pause. Failed requests are
            // retried up to 5 times with an exponential delay.
            var data = new VideoDownloadData
            {
                Info = videoInfo,
                Paused = false,
                Running = true,
                Downloader = new VideoDownloaderToFile(videoInfo, filePath, metricManager)
                {
                    KeepTempFile = true,
                    RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                    RequestTimeout = VideoDownloadRequestTimeout
                },
                CancellationTokenSource = new CancellationTokenSource()
            };

            // Added before the await, so status queries read Running immediately.
            videoData.Add(videoInfo.RouteId, data);
            // Unwrap is needed because the async lambda makes StartNew return a task of a task.
            // ConfigureAwait(false) lets the rest of this method run off the UI thread, which is
            // why the event is marshalled back at the end.
            data.Result = await Task.Factory.StartNew( // StartNew to be really async
                    async () => await data.Downloader.DownloadAsync(QueueId.Videos, from, data.CancellationTokenSource.Token)
                        .ConfigureAwait(false),
                    TaskCreationOptions.LongRunning)
                .Unwrap()
                .ConfigureAwait(false);
            // Cleared only after Result is assigned, because status queries read Result only once
            // Running is false.
            data.Running = false;

            // These branches only log; callers learn the outcome from GetVideoDownloadStatus,
            // which reads the stored Result.
            if (data.Result.IsError)
            {
                if (Debug)
                {
                    Log.Debug("Video download {RouteId} failed with error: {Result}", data.Info?.RouteId, data.Result);
                }
            }
            else if (data.Result.IsCancelled)
            {
                if (Debug)
                {
                    Log.Debug("Video download {RouteId} canceled/paused: {Result}", data.Info?.RouteId, data.Result);
                }
            }
            else if (!new FileInfo(data.Downloader.FilePath).Exists && !data.Paused)
            {
                Log.Error("Video download finished - downloaded video file does not exist [route - {RouteId}, quality {Quality}]", videoInfo.RouteId,
                    videoInfo.Quality);
            }

            // Fires for every outcome, including errors and cancellations.
            Execute.BeginOnUIThread(() => { DownloadCompleted.Invoke(videoInfo.RouteId); });
        }

        /// <summary>
        /// For example, Paused with a 300 MB part gives true, while Cancelled, Done, Running or
        /// None give false.
        /// </summary>
        private bool CanResumeVideoDownload(int routeId)
        {
            switch (GetVideoDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                    return ContainsTempVideoFile(routeId);
            }

            return false;
        }

        /// <summary>
        /// Does nothing when there is no entry, when the token is missing (as for entries built by
        /// Init), or when cancellation was already requested. The flags are set before Cancel so
        /// the running task and status queries see them once cancellation is observed.
        /// </summary>
        private void CancelVideoDownload(int routeId, bool pause)
        {
            var data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return;
            }

            if (data.CancellationTokenSource != null && !data.CancellationTokenSource.IsCancellationRequested)
            {
                data.Paused = pause;
                data.Downloader.KeepTempFile = pause;
                data.CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Rules in order: no entry gives None. A running entry gives Running, or Pausing or
        /// Cancelling once its token is cancelled. A stopped entry maps Downloaded to Done,
        /// NotModified to Failed, and a cancelled result to Paused or Cancelled by the Paused flag.
        /// Anything else is Failed. An entry restored by Init from temp files reads Paused.
        /// </summary>
        public RouteVideoDownloadStatus GetVideoDownloadStatus(int routeId)
        {
            var data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return RouteVideoDownloadStatus.None;
            }

            if (data.Running)
            {
                // Running is set only by the private start method, which always creates a token,
                // so the token is not null here.
                if (data.CancellationTokenSource.IsCancellationRequested)
                {
                    return data.Paused ? RouteVideoDownloadStatus.Pausing : RouteVideoDownloadStatus.Cancelling;
                }

                return RouteVideoDownloadStatus.Running;
            }

            // Result is set for stopped entries, either by Init or before Running is cleared.
            switch (data.Result.Status)
            {
                case DownloaderResultStatus.Downloaded:
                    // Downloaded is the status a completed download leaves here, shown as Done.
                    return RouteVideoDownloadStatus.Done;
                // observed after updating to 1.21 Status changed from Unknown to NotModified,  can lead from RequestManager
                case DownloaderResultStatus.NotModified:
                    Log.Error("GetVideoDownloadStatus should never be {DownloaderStatus}", DownloaderResultStatus.NotModified);
                    return RouteVideoDownloadStatus.Failed;
            }

            if (data.Result.IsCancelled)
            {
                return data.Paused ? RouteVideoDownloadStatus.Paused : RouteVideoDownloadStatus.Cancelled;
            }

            return RouteVideoDownloadStatus.Failed;
        }

        /// <summary>
        /// Returns an empty progress when the route has no info.
        /// </summary>
        public RouteVideoDownloadProgress GetVideoDownloadProgress(int routeId)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                return new RouteVideoDownloadProgress();
            }

            return new RouteVideoDownloadProgress
            {
                DownloadedBytes = GetVideoDownloadedBytes(routeId),
                TotalBytes = videoInfo.Size
            };
        }

        /// <summary>
        /// Measures the dao's videos folder, then subtracts the bytes still missing for every known
        /// route; -1 is passed through unchanged. For example, 10 GB free with one 2 GB route of
        /// which 0.5 GB is downloaded gives 8.5 GB. Completed routes subtract nothing, because
        /// their downloaded bytes equal their size.
        /// </summary>
        public long GetFreeSpaceForVideoDownload()
        {
            long freeSpace = FilesystemUtils.GetFreeSpace(dao.GetVideosDir(), 0L);

            if (Debug)
            {
                Log.Debug("Route videos path: {VideosDir}; available space: {FreeSpace}", dao.GetVideosDir(), Units.FormatMemory(freeSpace));
            }

            if (freeSpace == -1)
            {
                return -1;
            }

            foreach (int routeId in videoData.Keys)
            {
                // The route is a key of videoData, so GetVideoInfo finds its info here.
                long fileToDownloadSize = GetVideoInfo(routeId).Size - GetVideoDownloadedBytes(routeId);
                freeSpace -= fileToDownloadSize;
            }

            return freeSpace;
        }

        /// <summary>
        /// Checks the resolved path, which is the custom desktop path when one is set.
        /// </summary>
        public bool ContainsVideoFile(int routeId)
        {
            return File.Exists(GetVideoFilePath(routeId));
        }

        /// <summary>
        /// Writes through the dao only when the value actually changes.
        /// </summary>
        public void SetVideoChecked(int routeId, bool value)
        {
            var videoInfo = GetVideoInfo(routeId);

            if (videoInfo == null || videoInfo.Checked == value)
            {
                return;
            }

            videoInfo.Checked = value;

            dao.Save(videoInfo);
        }

        /**
         * Checks if file exists and has the expected size
         */
        private bool IsValidVideoFile(int routeId, bool doLog = false)
        {
            if (!ContainsVideoFile(routeId))
            {
                return false;
            }

            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                Log.Error("Video consistency check: null {Name}", nameof(videoInfo));
                return false;
            }

            FileInfo file = new FileInfo(GetVideoFilePath(routeId));
            // The mismatch is logged only on request, as Init does; either way a differing length
            // makes the file invalid.
            if (doLog && videoInfo.Size != file.Length)
            {
                Log.Error("Video consistency check: Mismatch between expected file info size and real file info size " +
                          "[route - {RouteId}, quality {Quality}, expected size - {VideoSize}, real size {FileSize}]",
                    videoInfo.RouteId, videoInfo.Quality, videoInfo.Size, file.Length);
            }

            return videoInfo.Size == file.Length;
        }

        /// <summary>
        /// On desktop a stored Path wins; otherwise, and always off desktop, the file is video.mp4
        /// in the dao's route folder.
        /// </summary>
        public string GetVideoFilePath(int routeId)
        {
            if (Platform.IsDesktop)
            {
                string url = GetVideoInfoPath(routeId);
                if (url != null)
                {
                    return url;
                }
            }

            return Path.Combine(dao.GetVideoDir(routeId), "video.mp4");
        }

        /// <summary>
        /// True when at least one temp file matches for the route.
        /// </summary>
        private bool ContainsTempVideoFile(int routeId)
        {
            return GetVideoTmpFilePath(routeId).Length != 0;
        }

        /// <summary>
        /// For a custom desktop path, temp files sit beside the video and match {routeId}.*.part*,
        /// so route 42 matches 42.mp4.part. Otherwise any *.part* file in the route folder matches.
        /// </summary>
        private string[] GetVideoTmpFilePath(int routeId)
        {
            if (Platform.IsDesktop)
            {
                string url = GetVideoInfoPath(routeId);
                if (url != null)
                {
                    return Path.GetDirectoryName(url).GetFiles($"{routeId}.*{TempExtension}*");
                }
            }

            return dao.GetVideoDir(routeId).GetFiles("*.part*");
        }

        private void DeleteVideoFile(int routeId)
        {
            var file = GetVideoFilePath(routeId);

            if (file != null)
            {
                // Deletes only the final video at the resolved path; temp files are handled
                // separately.
                file.DeleteFile(); // deletes VIDEO file
            }
        }

        private void DeleteVideoTempFiles(int routeId)
        {
            string[] tempFiles = GetVideoTmpFilePath(routeId);

            // With no matching files there is nothing to delete.
            if (tempFiles.IsNullOrEmpty())
            {
                return;
            }

            foreach (string file in tempFiles)
            {
                file.DeleteFile();
            }
        }

        private VideoDownloadData GetVideoDownloadData(int routeId)
        {
            if (videoData.TryGetValue(routeId, out VideoDownloadData data))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// No info or no entry gives 0, and a successful result gives the full expected size. A
        /// running download gives the downloader's live counter. Anything else, such as Paused,
        /// Failed or Cancelled, gives the summed temp file size.
        /// </summary>
        private long GetVideoDownloadedBytes(int routeId)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                return 0;
            }

            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return 0;
            }

            var res = data.Result;
            if (res is { IsSuccess: true })
            {
                return videoInfo.Size;
            }

            if (data is { Running: true, Downloader: { } })
            {
                return data.Downloader.DownloadedBytes;
            }

            return GetVideoTempFileSize(routeId);
        }

        /// <summary>
        /// Any exception while listing or measuring the files is logged and counted as 0 bytes.
        /// </summary>
        private long GetVideoTempFileSize(int routeId)
        {
            try
            {
                return GetVideoTmpFilePath(routeId)
                    .Sum(file => new FileInfo(file).Length);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Cannot count sum of temp file for route id: {RouteId}", routeId);
                return 0;
            }
        }

        /// <summary>
        /// For example, route 42 with a downloads folder set on desktop gets {folder}/42.mp4.
        /// Without a folder, or off desktop, Path stays null and the default route folder is used.
        /// </summary>
        private RouteVideoInfo CreateVideoInfo(int routeId, RouteVideoSetData routeVideoData, string name)
        {
            var path = Platform.IsDesktop && !string.IsNullOrEmpty(DownloadFolder)
                ? Path.Combine(DownloadFolder, $"{routeId}{VideoExtension}")
                : null;
            return new RouteVideoInfo
            {
                RouteId = routeId,
                Url = routeVideoData.Url,
                Name = name,
                Size = routeVideoData.SizeBytes,
                Quality = routeVideoData.Quality,
                OpticalFlow = routeVideoData.IsOpticalFlow,
                Path = path
            };
        }

        /// <summary>
        /// Ignored off desktop and for null message data. The change affects only infos created
        /// afterwards.
        /// </summary>
        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            if (!Platform.IsDesktop || message?.Data == null)
            {
                return;
            }

            if (DownloadFolder != message.Data.DownloadsFolder)
            {
                DownloadFolder = message.Data.DownloadsFolder;
            }
        }

        /// <summary>
        ///     Nested class in order to have only 1 dictionary for data
        /// </summary>
        private class VideoDownloadData
        {
            /// <summary>
            /// Persisted info for the route; GetVideoInfo returns this same instance.
            /// </summary>
            public RouteVideoInfo Info;
            /// <summary>
            /// Outcome of the last finished download, or the value Init assigns. It stays unset
            /// while a download started by the manager is still running.
            /// </summary>
            public DownloaderResult Result;
            /// <summary>
            /// Tells a pause from a cancel, both while stopping (Pausing or Cancelling) and after
            /// stopping (Paused or Cancelled).
            /// </summary>
            public bool Paused;
            /// <summary>
            /// True from entry creation until the awaited result has been stored.
            /// </summary>
            public bool Running;
            /// <summary>
            /// Null for entries built by Init; set only when a download is started.
            /// </summary>
            public IFileDownloader Downloader;
            /// <summary>
            /// Null for entries built by Init, which is why cancelling such an entry does nothing.
            /// </summary>
            public CancellationTokenSource CancellationTokenSource;
        }
    }

    /// <summary>
    /// Forwards every member to an inner large-file downloader. It adds a validation comparing
    /// downloaded bytes with the info's expected size, and logs any NotModified result.
    /// </summary>
    public class VideoDownloaderToFile : IFileDownloader
    {
        private readonly IFileDownloader downloader;

        public VideoDownloaderToFile(RouteVideoInfo info, string filePath, IMetricManager metricManager)
        {
            downloader = new DownloaderToLargeFile(info.Url, filePath, metricManager, 150000000L);
            // The registered check returns false, after logging, when the downloaded byte count
            // differs from info.Size.
            downloader.Validator.AddValidationFunc(fileDownloader =>
            {
                if (fileDownloader.DownloadedBytes != info.Size)
                {
                    Log.Error("Video download finished - Mismatch between expected file info size and real file info size " +
                              "[route {RouteId}, quality {Quality}, result {DownloadedBytes}, expected size {ExpectedSize}, real size {DownloadedSize}]",
                        info.RouteId, info.Quality, DownloadedBytes, info.Size, fileDownloader.DownloadedBytes);
                    return false;
                }

                return true;
            });
        }

        public Uri RequestUri => downloader.RequestUri;
        public long DownloadedBytes => downloader.DownloadedBytes;
        public DownloaderRetryPolicy RetryPolicy { get => downloader.RetryPolicy; set => downloader.RetryPolicy = value; }
        public TimeSpan RequestTimeout { get => downloader.RequestTimeout; set => downloader.RequestTimeout = value; }
        public string ETag => downloader.ETag;
        public DateTimeOffset? LastModified => downloader.LastModified;
        
        /// <summary>
        /// The result is returned unchanged; a NotModified status is only logged here, and the
        /// manager maps it to Failed.
        /// </summary>
        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            var result = await downloader.DownloadAsync(queueId, from, ct).ConfigureAwait(false);

            //observed after updating to 1.21 Status changed from Unknown to NotModified,  can lead from RequestManager
            if (result.Status == DownloaderResultStatus.NotModified)
            {
                Log.Error("VideoDownloaderToFile should never be {DownloaderStatus}", result.Status);
            }

            return result;
        }

        /// <summary>
        /// Forwarded to the inner downloader, so the KeepTempFile change made by
        /// CancelVideoDownload reaches the object that does the download.
        /// </summary>
        public bool KeepTempFile { get => downloader.KeepTempFile; set => downloader.KeepTempFile = value; }
        public string FilePath => downloader.FilePath;
        public FileDownloaderValidator Validator => downloader.Validator;

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
    }
}
