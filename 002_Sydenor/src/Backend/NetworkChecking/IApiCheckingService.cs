/*
 * Runs one reachability check against a service URI within the given timeout and reports it as a
 * CheckAttemptResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking
{
    public interface IApiCheckingService
    {
        Task<CheckAttemptResult> CheckAsync(Uri serviceUri,
            TimeSpan timeout,
            CancellationToken token = default);
    }
}
