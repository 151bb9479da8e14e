using System;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    /// <summary>
    /// Default SignalR retry policy
    /// </summary>
    public class SignalRDefaultRetryPolicy : IRetryPolicy
    {
        /// <summary>
        /// After ten attempts null is returned, which stops reconnecting; the count is reset
        /// when a new reconnection sequence starts.
        /// </summary>
        private const int MaxCount = 10;

        private readonly TimeSpan delay = TimeSpan.FromMilliseconds(500);

        private int count;

        public TimeSpan? GetNextRetryDelay(RetryContext context)
        {
            if (context.PreviousRetryCount == 0)
            {
                count = 0;
            }

            if (count >= MaxCount)
            {
                return null;
            }

            // Delays grow linearly: 0 ms, 500 ms, 1000 ms, up to 4500 ms for the tenth attempt.
            count++;

            //We cound the last tick as next retry delay
            //plus we skip first delay
            return new TimeSpan(delay.Ticks * (count - 1));
        }
    }
}
