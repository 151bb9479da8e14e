/*
 * Downloads a URL into a local file, with retries, resuming and conditional requests.
 * DownloadAsync runs up to the policy's number of attempts, waits between them and retries only
 * network and HTTP errors. Each attempt in TryDownloadAsync appends to the .part file, range by
 * range, until the file is complete. It then runs the validator and moves the file into place.
 * ETag, LastModified, ContentLength and DownloadedBytes are updated from every response, and the
 * ETag and LastModified are sent again on the next fresh request. Finish deletes the temp file for
 * unsuccessful results when it is not kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    public class DownloaderResult
    {
        public DownloaderResultStatus Status { get; }
        public Exception Exception { get; }
        public bool IsCancelled => Status == DownloaderResultStatus.Cancelled;
        /// <summary>
        /// A 304 answer counts as success, even though no file was written.
        /// </summary>
        public bool IsSuccess => Status == DownloaderResultStatus.Downloaded || Status == DownloaderResultStatus.NotModified;
        /// <summary>
        /// Every other status, such as HttpError, NetworkIOError, IOError or DownloadInvalidError,
        /// counts as an error.
        /// </summary>
        public bool IsError => !IsSuccess && !IsCancelled;

        public DownloaderResult(DownloaderResultStatus status, Exception exception = null)
        {
            Status = status;
            Exception = exception;
        }

        public static DownloaderResult CreateDownloaded() => new DownloaderResult(DownloaderResultStatus.Downloaded);
        public static DownloaderResult CreateCancelled() => new DownloaderResult(DownloaderResultStatus.Cancelled);
    }

    /// <summary>How many times a failed download is tried, and the wait before each new try.</summary>
    public class DownloaderRetryPolicy
    {
        public int MaxAttempts { get; }
        public Func<int, TimeSpan> DelayGenerator { get; }

        public DownloaderRetryPolicy(int maxAttempts, Func<int, TimeSpan> delayGenerator)
        {
            // Counts below one are raised to one, so DownloadAsync always makes at least one
            // attempt.
            MaxAttempts = Math.Max(1, maxAttempts);
            DelayGenerator = delayGenerator;
        }

        /// <summary>1 s before the second try, then 2 s, 4 s, …</summary>
        public static TimeSpan ExpDelayGenerator(int failedAttempts) => TimeSpan.FromSeconds(Math.Pow(2, failedAttempts - 1));
    }

    /// <summary>Checks run on a finished file; the download counts only if all of them pass.</summary>
    public class FileDownloaderValidator
    {
        private readonly List<Func<IFileDownloader, bool>> validationFuncs = new List<Func<IFileDownloader, bool>>();

        public void AddValidationFunc(Func<IFileDownloader, bool> func) => validationFuncs.Add(func);

        /// <summary>
        /// With no checks added, All returns true and every finished file passes.
        /// </summary>
        public bool Validate(IFileDownloader downloader) => validationFuncs.All(f => f(downloader));
    }

    /// <summary>
    /// Downloads a URL into a file through the app's request queues. The data goes to a temporary
    /// file that a later call resumes from (a ranged request); the file is moved into place once it
    /// is complete and valid. HTTP 304 (If-None-Match/If-Modified-Since) counts as not modified.
    /// </summary>
    public class DownloaderToFile : IFileDownloader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Bytes read from the response stream and written to the file per loop step.
        /// </summary>
        private const int BufferSize = 81920;

        private readonly IHttpRequestManager requestManager;

        public Uri RequestUri { get; }
        public string FilePath { get; }
        public string TempFilePath => FilePath + ".part";
        public long DownloadedBytes { get; private set; }
        public long ContentLength { get; private set; }
        /// <summary>
        /// By default there is a single attempt and no wait.
        /// </summary>
        public DownloaderRetryPolicy RetryPolicy { get; set; } = new DownloaderRetryPolicy(1, _ => TimeSpan.Zero);
        public TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Both are overwritten by each response, and null when the server sent none. They become
        /// conditional headers only on a request starting at byte zero.
        /// </summary>
        public string ETag { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        /// <summary>
        /// When true, partial data survives failures for a later resume. When false, Finish deletes
        /// it after any result other than Downloaded.
        /// </summary>
        public bool KeepTempFile { get; set; } = true;
        public FileDownloaderValidator Validator { get; } = new FileDownloaderValidator();
        /// <summary>When above zero, the file is fetched in ranged requests of at most this many bytes each.</summary>
        public long RequestSize { get; set; }

        public DownloaderToFile(string url, string filePath, IHttpRequestManager requestManager = null)
        {
            RequestUri = new Uri(url);
            FilePath = filePath;
            this.requestManager = requestManager;
        }

        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from = -1, CancellationToken ct = default)
        {
            // Falls back to the container's request manager when none was passed in.
            var manager = requestManager ?? IoC.Get<IHttpRequestManager>();
            DownloaderResult result = null;
            for (var attempt = 1; attempt <= RetryPolicy.MaxAttempts; attempt++)
            {
                if (attempt > 1)
                {
                    try
                    {
                        // The wait before attempt n uses n-1 failures. With ExpDelayGenerator,
                        // attempt 2 waits 1 s and attempt 3 waits 2 s. Cancellation during the
                        // wait ends the download as Cancelled.
                        await Task.Delay(RetryPolicy.DelayGenerator(attempt - 1), ct).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return Finish(DownloaderResult.CreateCancelled());
                    }
                }

                result = await TryDownloadAsync(manager, queueId, from, ct).ConfigureAwait(false);
                // Only network and server troubles are worth another try.
                if (result.Status != DownloaderResultStatus.NetworkIOError && result.Status != DownloaderResultStatus.HttpError)
                {
                    break;
                }

                // Retries resume from whatever the temp file already holds, not from the caller's
                // offset.
                from = -1;
            }

            // Never null here, because MaxAttempts is at least one and the loop body always sets
            // result.
            return Finish(result);
        }

        private DownloaderResult Finish(DownloaderResult result)
        {
            // This also deletes partial data after NotModified and Cancelled results when
            // KeepTempFile is off.
            if (!KeepTempFile && result.Status != DownloaderResultStatus.Downloaded && File.Exists(TempFilePath))
            {
                File.Delete(TempFilePath);
            }

            return result;
        }

        private async Task<DownloaderResult> TryDownloadAsync(IHttpRequestManager manager, QueueId queueId, long from, CancellationToken ct)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                var existing = File.Exists(TempFilePath) ? new FileInfo(TempFilePath).Length : 0;
                // A negative from resumes at the temp file's length. Otherwise the caller's offset
                // is used but capped at what is on disk, so from 800 with a 500-byte temp file
                // starts at 500.
                var start = from < 0 ? existing : Math.Min(from, existing);

                bool moreRanges;
                do
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, RequestUri);
                    request.SetTimeout(RequestTimeout);
                    // Ranged only when resuming or chunking. For example, start 0 with RequestSize
                    // 1000 sends bytes=0-999, and start 500 with no RequestSize sends an
                    // open-ended bytes=500-.
                    if (start > 0 || RequestSize > 0)
                    {
                        request.Headers.Range = new RangeHeaderValue(start, RequestSize > 0 ? start + RequestSize - 1 : null);
                    }
                    // Conditional headers only on a fresh request and only when the final file
                    // exists, so a 304 answer means that file is current.
                    if (start == 0)
                    {
                        if (!string.IsNullOrEmpty(ETag) && File.Exists(FilePath)) request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue(ETag));
                        if (LastModified.HasValue && File.Exists(FilePath)) request.Headers.IfModifiedSince = LastModified;
                    }

                    // ResponseHeadersRead lets the body stream straight to disk. The response is
                    // disposed at the end of each loop pass.
                    using var response = await manager.AddOperation(new HttpRequestOperation(request, HttpCompletionOption.ResponseHeadersRead, ct), queueId).ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.NotModified)
                    {
                        return new DownloaderResult(DownloaderResultStatus.NotModified);
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        // Returned as HttpError, which DownloadAsync retries.
                        return new DownloaderResult(DownloaderResultStatus.HttpError, new HttpRequestException($"{RequestUri} answered {(int)response.StatusCode}"));
                    }

                    // A server that ignores the range sends the whole file again.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        // Together with FileMode.Create below, this overwrites the temp file
                        // instead of appending the whole body to it.
                        start = 0;
                    }

                    // The total comes from Content-Range when given, else start plus
                    // Content-Length. A 206 at start 500 with 1500 body bytes and no total gives
                    // 2000.
                    ContentLength = response.Content.Headers.ContentRange?.Length ?? start + (response.Content.Headers.ContentLength ?? 0);
                    ETag = response.Headers.ETag?.Tag;
                    LastModified = response.Content.Headers.LastModified;
                    // Counts from start, so it includes bytes already on disk from earlier
                    // requests.
                    DownloadedBytes = start;

                    await using (var source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    await using (var target = new FileStream(TempFilePath, start > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    {
                        var buffer = new byte[BufferSize];
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                            DownloadedBytes += read;
                        }
                    }

                    // A ranged request that did not reach the end of the file is followed by the next range.
                    moreRanges = RequestSize > 0 && response.StatusCode == HttpStatusCode.PartialContent && DownloadedBytes > start && DownloadedBytes < ContentLength;
                    start = DownloadedBytes;
                } while (moreRanges);

                // Validators see this downloader with the complete temp file. A failure deletes
                // that file even when KeepTempFile is set.
                if (!Validator.Validate(this))
                {
                    File.Delete(TempFilePath);
                    return new DownloaderResult(DownloaderResultStatus.DownloadInvalidError);
                }

                // Overwrites any earlier copy of the target file.
                File.Move(TempFilePath, FilePath, true);
                return DownloaderResult.CreateDownloaded();
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return DownloaderResult.CreateCancelled();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TimeoutException || ex is WebException)
            {
                Log.Warn(ex, "Download of {Uri} failed: {Message}", RequestUri, ex.Message);
                return new DownloaderResult(DownloaderResultStatus.NetworkIOError, ex);
            }
            catch (IOException ex)
            {
                Log.Warn(ex, "Download of {Uri} to {Path} failed: {Message}", RequestUri, FilePath, ex.Message);
                return new DownloaderResult(DownloaderResultStatus.IOError, ex);
            }
        }
    }
}
