/*
 * Wraps a DownloaderToFile that fetches in ranged requests of at most requestSize bytes and
 * forwards its settings and state. Each DownloadAsync call is timed through the metric manager
 * when there is one. The call adds the result status and the downloaded byte count to the metric
 * payload. The inner downloader does all file and retry work; this class only adds the
 * measurement.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging.Metrics;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Downloads a large file through DownloaderToFile in ranged requests of at most requestSize
    /// bytes each, and records each download's duration, result and size as a metric.
    /// </summary>
    public class DownloaderToLargeFile : IFileDownloader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly DownloaderToFile downloader;
        private readonly IMetricManager metricManager;

        public DownloaderToLargeFile(string url, string filePath, IMetricManager metricManager, long requestSize)
        {
            // No request manager is passed in, so the inner downloader takes the one from the
            // container when it downloads.
            downloader = new DownloaderToFile(url, filePath) { RequestSize = requestSize };
            this.metricManager = metricManager;
        }

        public Uri RequestUri => downloader.RequestUri;
        public long DownloadedBytes => downloader.DownloadedBytes;
        public DownloaderRetryPolicy RetryPolicy { get => downloader.RetryPolicy; set => downloader.RetryPolicy = value; }
        public TimeSpan RequestTimeout { get => downloader.RequestTimeout; set => downloader.RequestTimeout = value; }
        public string ETag => downloader.ETag;
        public DateTimeOffset? LastModified => downloader.LastModified;
        public bool KeepTempFile { get => downloader.KeepTempFile; set => downloader.KeepTempFile = value; }
        public string FilePath => downloader.FilePath;
        public FileDownloaderValidator Validator => downloader.Validator;

        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            // With no metric manager the scope is null and nothing is recorded. Disposing the
            // scope at the end of the method closes the duration measurement.
            using var scope = metricManager?.CreateDurationMetricScope(Log.ForInfoEvent().Message($"{nameof(DownloaderToLargeFile)} | {RequestUri}"));
            var result = await downloader.DownloadAsync(queueId, from, ct).ConfigureAwait(false);
            scope?.AddPayloadParam("status", result.Status.ToString());
            // This is the inner downloader's count, so bytes resumed from an earlier temp file are
            // included.
            scope?.AddPayloadParam("bytes", DownloadedBytes);
            return result;
        }
    }
}
