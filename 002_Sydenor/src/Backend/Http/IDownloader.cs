/*
 * Contracts for downloads that start from a byte offset on a given request queue. A downloader
 * exposes its address, bytes received, retry and timeout settings, and the ETag and Last-Modified
 * values. The file variant adds a target path, a validator and a flag that keeps the temporary
 * file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Http
{
    public enum DownloaderResultStatus
    {
        Downloaded,
        NotModified,
        Cancelled,
        HttpError,
        NetworkIOError,
        IOError,
        DownloadInvalidError
    }

    public interface IDownloader
    {
        public Uri RequestUri { get; }

        public long DownloadedBytes { get; }

        DownloaderRetryPolicy RetryPolicy { get; set; }

        TimeSpan RequestTimeout { get; set; }

        string ETag { get; }

        DateTimeOffset? LastModified { get; }

        Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct);
    }
    
    public interface IFileDownloader : IDownloader
    {
        bool KeepTempFile { get; set; }
        
        string FilePath { get; }

        FileDownloaderValidator Validator { get; }
    }
}
