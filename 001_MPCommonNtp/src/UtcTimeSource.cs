/*
 * Process-wide UTC clock corrected by an NTP offset, which stays zero until StartSynchronize
 * completes successfully.
 */
using System;
using System.Threading.Tasks;
using MPCommon.Loggers;

namespace MPCommon.Ntp
{
    public static class UtcTimeSource
    {
        private static NtpSynchronizerAsync ntpSynchronizer;
        public static TimeSpan Offset { get; private set; } = TimeSpan.Zero;

        public static DateTime Now => DateTime.UtcNow + Offset;

        public static async Task StartSynchronize(IMpLogger logger = null)
        {
            // The synchronizer field is never cleared, so any call after the first throws, even
            // once that run has finished or failed.
            if (ntpSynchronizer != null)
            {
                throw new InvalidOperationException("NTP Synchronization running.");
            }

            ntpSynchronizer = new NtpSynchronizerAsync(null, logger);
            Offset = await ntpSynchronizer.SynchronizeAsync().ConfigureAwait(false);
        }
    }
}
