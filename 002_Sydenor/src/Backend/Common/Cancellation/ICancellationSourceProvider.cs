/*
 * Hands out cancellation token sources at root, operation and user-operation levels, each with
 * custom children looked up by string id, plus a user child bound to a timeout; a
 * TokenSourceDefinition selects which source to cancel, dispose, or both.
 */
using System;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Represents a generic provider of the cancellation token sources.
    /// </summary>
    public interface ICancellationSourceProvider : IDisposable
    {
        CancellationTokenSource GetRootTokenSource();

        CancellationTokenSource GetCustomChildRootTokenSource(string id);

        CancellationTokenSource GetOperationTokenSource();

        CancellationTokenSource GetUserOperationTokenSource();

        CancellationTokenSource GetCustomChildUserOperationSource(string id);

        AggregatedCancellationTokenSource CreateTimeoutChildUserOperationSource(TimeSpan timeout);

        CancellationTokenSource GetCustomChildOperationSource(string id);

        void Cancel(TokenSourceDefinition tsId);
        void CancelAndDispose(TokenSourceDefinition tsId);
        void Dispose(TokenSourceDefinition tsId);
    }
}
