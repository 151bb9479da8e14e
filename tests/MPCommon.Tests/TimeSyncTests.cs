/*
 * Checks NtpTimeSynchronizer against a single local server: the result's offset and response
 * count, and that calls made at the same time share a run instead of failing.
 */
using System;
using System.Threading.Tasks;
using MPCommon.Ntp;
using MPCommon.TimeSync;
using Xunit;

namespace MPCommon.Tests
{
    // chronyd answers NTP on 127.0.0.1 (.ci/run starts it).
    public class TimeSyncTests
    {
        private static ITimeSynchronizer Synchronizer() =>
            new NtpTimeSynchronizer(new NtpSynchronizerSetupBuilder().WithNtpServers(new[] { "127.0.0.1" }).WithRequestCount(1)
                .WithMinimalCompleteResponsesCount(1).WithWaitTime(TimeSpan.FromMilliseconds(300)).WithTimeout(TimeSpan.FromMilliseconds(600)).Build());

        [Fact]
        public async Task Result_holds_the_offset_to_the_time_server()
        {
            var result = await Synchronizer().SynchronizeAsync();

            Assert.True(Math.Abs(result.Offset.TotalSeconds) < 1, $"offset {result.Offset} from the machine's own clock");
            Assert.Equal(1, result.ResponsesCount);
        }

        [Fact]
        public async Task A_call_made_during_a_run_waits_for_it_instead_of_failing()
        {
            var synchronizer = Synchronizer();

            // Both calls start before either one finishes. Unlike NtpSynchronizerAsync, this
            // synchronizer completes both, each with one response.
            var results = await Task.WhenAll(synchronizer.SynchronizeAsync(), synchronizer.SynchronizeAsync());

            Assert.All(results, r => Assert.Equal(1, r.ResponsesCount));
        }
    }
}
