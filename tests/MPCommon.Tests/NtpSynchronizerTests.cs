/*
 * Runs NtpSynchronizerAsync against local NTP servers and checks the offset it returns, the reply
 * details it keeps and the status it ends in. Every test builds its setup through Setup, starts
 * SynchronizeAsync and then reads GetResponseDetails and Status. The cases cover a full quorum of
 * replies, no reply, too few replies, a second run refused while one is still under way, and a run
 * started from inside the completion of the previous one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MPCommon.Ntp;
using Xunit;

namespace MPCommon.Tests
{
    // chronyd answers NTP on 127.0.0.1, 127.0.0.2 and 127.0.0.3 (.ci/run starts it); nothing answers on 127.0.0.4.
    public class NtpSynchronizerTests
    {
        /// <summary>
        /// Putting this address in the server list leaves that request unanswered, so the wait and
        /// timeout paths run.
        /// </summary>
        private const string Silent = "127.0.0.4";

        /// <summary>
        /// One request goes to each listed server, and minimal is how many complete replies a run
        /// needs. The short wait and timeout keep the failing runs brief.
        /// </summary>
        private static NtpSynchronizerSetup Setup(uint minimal, params string[] servers) =>
            new NtpSynchronizerSetupBuilder().WithNtpServers(servers).WithRequestCount((uint)servers.Length)
                .WithMinimalCompleteResponsesCount(minimal)
                .WithWaitTime(TimeSpan.FromMilliseconds(300)).WithTimeout(TimeSpan.FromMilliseconds(600)).Build();

        [Fact]
        public async Task Combines_the_offsets_of_several_servers()
        {
            // All three replies are required here.
            var sync = new NtpSynchronizerAsync(Setup(3, "127.0.0.1", "127.0.0.2", "127.0.0.3"));

            var offset = await sync.SynchronizeAsync();

            var details = sync.GetResponseDetails();
            Assert.Equal(3, details.Count);
            // Recomputing from the same details checks that SynchronizeAsync hands back the
            // processor's result. A tick is 0.0001 ms, so storing the offset in ticks stays inside
            // 0.001.
            Assert.Equal(new BasicNtpDataProcessor().Process(details), offset.TotalMilliseconds, tolerance: 0.001); // the offset is held in whole ticks
            // Every server runs on this machine, so the offset should stay well under a second.
            Assert.True(Math.Abs(offset.TotalSeconds) < 1, $"offset {offset} from the machine's own clock");
            Assert.All(details, d => Assert.NotNull(d.ReceiveTimestamp));
            Assert.Equal(NtpSyncStatus.FinishedSuccess, sync.Status);
        }

        [Fact]
        public async Task Fails_when_no_server_answers_within_the_timeout()
        {
            var sync = new NtpSynchronizerAsync(Setup(1, Silent));

            // xUnit's ThrowsAsync matches the exact type, so the failure must be a plain
            // Exception.
            var e = await Assert.ThrowsAsync<Exception>(() => sync.SynchronizeAsync());

            Assert.Equal("No reply was delivered", e.Message);
            Assert.Equal(NtpSyncStatus.FinishedByError, sync.Status);
        }

        [Fact]
        public async Task Fails_with_fewer_replies_than_the_minimum()
        {
            // One server answers and one stays silent. With a minimum of two, the run fails.
            var sync = new NtpSynchronizerAsync(Setup(2, "127.0.0.1", Silent));

            var e = await Assert.ThrowsAsync<Exception>(() => sync.SynchronizeAsync());

            Assert.Equal("Small number of responses were returned", e.Message);
            // The one reply that did arrive is still kept after the failure.
            Assert.Single(sync.GetResponseDetails());
        }

        [Fact]
        public async Task Refuses_a_second_run_while_one_runs_and_runs_again_after_it()
        {
            var sync = new NtpSynchronizerAsync(Setup(1, "127.0.0.1"));

            // This run is not awaited, so it is still under way on the next line.
            var first = sync.SynchronizeAsync();
            Assert.Throws<Exception>(() => { _ = sync.SynchronizeAsync(); }); // thrown before any task is handed out
            await first;

            // Once the first run has ended, a new run is allowed.
            await sync.SynchronizeAsync();
            Assert.Single(sync.GetResponseDetails());
        }

        [Fact]
        public async Task A_run_started_as_the_last_one_hands_out_its_result_gets_its_replies()
        {
            var sync = new NtpSynchronizerAsync(Setup(1, "127.0.0.1"));

            // The continuation runs inline, inside the first run's handing out of its result.
            var second = await sync.SynchronizeAsync().ContinueWith(_ => sync.SynchronizeAsync(), TaskContinuationOptions.ExecuteSynchronously);

            // The inner run is expected to complete, not be refused, even though it started while
            // the first run was still handing out its result.
            await second;
            // The details hold only this run's reply, not both runs', so each run starts with
            // fresh details.
            Assert.Single(sync.GetResponseDetails());
        }
    }
}
