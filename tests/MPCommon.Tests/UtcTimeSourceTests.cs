/*
 * Checks that UtcTimeSource synchronizes once and that its Now is the local UTC time corrected by
 * the offset.
 */
using System;
using System.Threading.Tasks;
using MPCommon.Ntp;
using Xunit;

namespace MPCommon.Tests
{
    // The default server names point at 127.0.0.1 through /etc/hosts entries that .ci/run adds.
    public class UtcTimeSourceTests
    {
        [Fact]
        public async Task Synchronizes_once_against_the_default_servers_and_corrects_Now()
        {
            await UtcTimeSource.StartSynchronize();

            Assert.True(Math.Abs(UtcTimeSource.Offset.TotalSeconds) < 1, $"offset {UtcTimeSource.Offset}");
            // Now must equal DateTime.UtcNow plus Offset to within 100 ms.
            var drift = UtcTimeSource.Now - (DateTime.UtcNow + UtcTimeSource.Offset);
            Assert.True(Math.Abs(drift.TotalMilliseconds) < 100, $"drift {drift}");
            // A second start throws because UtcTimeSource keeps static state, so it can only be
            // synchronized once per process.
            await Assert.ThrowsAsync<InvalidOperationException>(() => UtcTimeSource.StartSynchronize());
        }
    }
}
