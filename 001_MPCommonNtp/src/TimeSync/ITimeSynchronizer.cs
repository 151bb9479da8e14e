using System;
using System.Threading;
using System.Threading.Tasks;

namespace MPCommon.TimeSync
{
    /// <summary>
    /// Measures how far the local clock is from the time servers.
    /// </summary>
    public interface ITimeSynchronizer
    {
        Task<TimeSyncResult> SynchronizeAsync(CancellationToken ct = default);
    }

    /// <summary>
    /// Offset: what to add to the local UTC time to get the servers' time.
    /// </summary>
    public class TimeSyncResult
    {
        public TimeSyncResult(TimeSpan offset, int responsesCount)
        {
            Offset = offset;
            ResponsesCount = responsesCount;
        }

        public TimeSpan Offset { get; }

        public int ResponsesCount { get; }
    }
}
