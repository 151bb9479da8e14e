/*
 * Checks that DownloaderToFile with a RequestSize fetches a file in consecutive Range requests of
 * that size and writes the bytes in order to the target path. RangeServer implements
 * IHttpRequestManager by answering each ranged request with a slice of an in-memory array and
 * recording the ranges asked for. The temporary file is deleted in the finally block.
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
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Xunit;

namespace Sydenor.Tests.Backend.Http
{
    public class DownloaderToFileTests
    {
        /// <summary>Answers each ranged GET with that part of the file.</summary>
        private sealed class RangeServer : IHttpRequestManager
        {
            private readonly byte[] file;
            /// <summary>
            /// Records every requested range in order, so the test can compare them with the
            /// expected chunks.
            /// </summary>
            public readonly List<RangeItemHeaderValue> Ranges = new();

            public RangeServer(byte[] file) => this.file = file;

            public Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId)
            {
                // Each request must carry exactly one range; Single throws otherwise.
                var range = operation.RequestMessage.Headers.Range.Ranges.Single();
                Ranges.Add(range);
                var from = range.From ?? 0;
                // The end is capped at the last byte: the request 2000-2999 against 2500 bytes
                // serves 2000-2499, which is 500 bytes.
                var to = Math.Min(range.To ?? file.Length - 1, file.Length - 1);
                var response = new HttpResponseMessage(HttpStatusCode.PartialContent) { Content = new ByteArrayContent(file, (int)from, (int)(to - from + 1)) };
                // Content-Range reports the served span together with the whole length, 2500.
                response.Content.Headers.ContentRange = new ContentRangeHeaderValue(from, to, file.Length);
                return Task.FromResult(response);
            }

            /// <summary>
            /// Other request kinds throw, so the download has to go through the plain operation
            /// overload.
            /// </summary>
            public Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId) => throw new NotSupportedException();
            public Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId) => throw new NotSupportedException();
            public Task<HttpResponseMessage> ExecuteBffOperationAsync(HttpRequestMessage request, CancellationToken ct) => throw new NotSupportedException();
        }

        [Fact]
        public async Task FileWithARequestSizeComesInRangedRequestsOfThatSize()
        {
            // Bytes hold i mod 256, so a chunk written in the wrong place would change the file.
            var file = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            var server = new RangeServer(file);
            try
            {
                var result = await new DownloaderToFile("https://example.invalid/video.mp4", path, server) { RequestSize = 1000 }.DownloadAsync(QueueId.Videos);

                Assert.True(result.IsSuccess);
                Assert.Equal(file, File.ReadAllBytes(path));
                // The last request still asks for a full 1000 bytes, 2000-2999, even though only
                // 500 remain.
                Assert.Equal(new (long?, long?)[] { (0, 999), (1000, 1999), (2000, 2999) }, server.Ranges.Select(r => (r.From, r.To)));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
