using System;

namespace Sydenor.Backend.Network.Retry
{
    /// <summary>
    /// MaxAttempts tries at most; with Linear, the wait before try n is n times Delay.
    /// </summary>
    public class RetrySetup
    {
        public RetryType Type { get; set; } = RetryType.Linear;
        public int MaxAttempts { get; set; } = 3;
        public TimeSpan Delay { get; set; } = TimeSpan.FromSeconds(1);
    }
}
