using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.Streams
{
    /// <summary>
    /// This interface is provided for developers, which make us able to test intravenous logic for different
    /// implementation of streams copier.
    /// </summary>
    public interface IStreamCopier
    {
        /// <summary>
        /// updateAction gets the number of bytes copied since the last update.
        /// </summary>
        Task CopyAsync(Stream sourceStream,
                       Stream targetStream,
                       Action<int> updateAction,
                       CancellationToken ct);

        /// <summary>
        /// A size from StreamCopyConstants is expected here.
        /// </summary>
        int BufferSize { get; }
    }
}
