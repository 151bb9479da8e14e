/*
 * Steps through retry attempts; NextAttempt returns a bool and hands back the delay as an out
 * TimeSpan.
 */
using System;

namespace Sydenor.Backend.Network.Retry
{
    public interface IRetryController : IDisposable
    {
        bool NextAttempt(out TimeSpan delay);
        int CurrentAttempt { get; }
    }
}
