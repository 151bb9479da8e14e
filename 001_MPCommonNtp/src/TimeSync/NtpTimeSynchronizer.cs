using System.Threading;
using System.Threading.Tasks;
using MPCommon.Loggers;
using MPCommon.Ntp;

namespace MPCommon.TimeSync
{
    /// <summary>
    /// Time synchronization over NTP. One run at a time: a call made while a run is going waits for it
    /// and then runs again.
    /// </summary>
    public class NtpTimeSynchronizer : ITimeSynchronizer
    {
        private readonly NtpSynchronizerAsync synchronizer;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public NtpTimeSynchronizer(NtpSynchronizerSetup setup = null, IMpLogger logger = null)
        {
            synchronizer = new NtpSynchronizerAsync(setup, logger);
        }

        public async Task<TimeSyncResult> SynchronizeAsync(CancellationToken ct = default)
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var offset = await synchronizer.SynchronizeAsync(ct).ConfigureAwait(false);
                return new TimeSyncResult(offset, synchronizer.ResponsesCount);
            }
            finally
            {
                gate.Release();
            }
        }
    }

    public static class TimeSynchronizerFactory
    {
        /// <summary>
        /// NTP against the default servers of NtpSynchronizerSetupBuilder.
        /// </summary>
        public static ITimeSynchronizer CreateDefault(IMpLogger logger = null) => new NtpTimeSynchronizer(new NtpSynchronizerSetupBuilder().Build(), logger);
    }
}
