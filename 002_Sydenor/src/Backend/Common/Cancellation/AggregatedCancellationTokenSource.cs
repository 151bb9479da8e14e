/*
 * Links a parent token source and an inner source into one token that is cancelled when either of
 * them is. Cancel here trips only the inner source, so the parent and its other listeners stay
 * live.
 */
using System;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    public class AggregatedCancellationTokenSource : IDisposable
    {
        private readonly CancellationTokenSource linkedSource;
        private readonly CancellationTokenSource innerSource;

        public AggregatedCancellationTokenSource(CancellationTokenSource parentSource,
            CancellationTokenSource innerSource)
        {
            linkedSource = CancellationTokenSource.CreateLinkedTokenSource(parentSource.Token, innerSource.Token);
            this.innerSource = innerSource;
        }

        public CancellationToken Token => linkedSource.Token;

        public void Cancel()
        {
            innerSource.Cancel();
        }

        public bool IsCanceled => linkedSource.IsCancellationRequested;

        public void Dispose()
        {
            // Disposes the linked and inner sources but not the parent, which stays with the
            // caller.
            linkedSource.Dispose();
            innerSource.Dispose();
        }
    }
}
