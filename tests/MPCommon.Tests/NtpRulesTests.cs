/*
 * Checks the NTP setup builder and the offset processor without any network. The builder tests
 * show that Build copies the server list and checks settings against each other, while each With
 * call checks only its own value. The processor tests trace how one to four replies are reduced to
 * a single offset in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Ntp;
using Xunit;

namespace MPCommon.Tests
{
    public class NtpRulesTests
    {
        /// <summary>
        /// Names the servers ntp1 to ntpN and leaves every other setting at its default, so each
        /// assertion below changes only the value it tests.
        /// </summary>
        private static NtpSynchronizerSetupBuilder Builder(int servers) =>
            new NtpSynchronizerSetupBuilder().WithNtpServers(Enumerable.Range(1, servers).Select(i => $"ntp{i}").ToArray());

        [Fact]
        public void Builder_configures_a_run_from_its_own_copy_of_the_servers()
        {
            var servers = new[] { "a", "b", "c" };
            var setup = new NtpSynchronizerSetupBuilder().WithNtpServers(servers).WithRequestCount(2)
                .WithMinimalCompleteResponsesCount(2).WithWaitTime(TimeSpan.FromSeconds(2)).WithTimeout(TimeSpan.FromSeconds(3)).Build();
            // Changing the caller's array after Build leaves the setup unchanged, which shows the
            // builder keeps its own copy of the servers.
            servers[0] = "changed";

            Assert.Equal(new[] { "a", "b", "c" }, setup.NtpServers);
            Assert.Equal((2u, 2u), (setup.RequestCount, setup.MinimalResponsesCount));
            Assert.Equal((TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3)), (setup.ResponseWaitTime, setup.Timeout));
        }

        [Fact]
        public void Builder_rejects_inconsistent_settings()
        {
            Assert.Throws<ArgumentException>(() => new NtpSynchronizerSetupBuilder().WithNtpServers(null));
            Assert.Throws<ArgumentException>(() => new NtpSynchronizerSetupBuilder().WithNtpServers(new string[0]));
            Assert.Throws<ArgumentException>(() => Builder(1).WithRequestCount(0));
            Assert.Throws<ArgumentException>(() => Builder(1).WithTimeout(TimeSpan.FromMilliseconds(-1)));
            // Three servers cannot serve the default four requests, so the request count may not
            // exceed the number of servers.
            Assert.Throws<ArgumentException>(() => Builder(3).Build()); // 4 requests by default
            // The minimum number of complete responses may not exceed the number of requests: 3
            // against 2 fails.
            Assert.Throws<ArgumentException>(() => Builder(2).WithRequestCount(2).WithMinimalCompleteResponsesCount(3).Build());
            // A wait equal to the timeout is accepted, as the next line shows; only a wait longer
            // than the timeout is refused.
            Assert.Throws<ArgumentException>(() => Builder(4).WithWaitTime(TimeSpan.FromSeconds(2)).Build()); // 1 s timeout by default
            // The wait is checked against the timeout only in Build, whatever the order of the calls.
            Assert.NotNull(Builder(4).WithWaitTime(TimeSpan.FromSeconds(2)).WithTimeout(TimeSpan.FromSeconds(2)).Build());
        }

        /// <summary>
        /// Only Offset is set, since the processor reads nothing else in these cases.
        /// </summary>
        private static List<NtpResponseDetail> Replies(params double[] ms) =>
            ms.Select(m => new NtpResponseDetail { Offset = TimeSpan.FromMilliseconds(m) }).ToList();

        [Fact]
        public void Processor_takes_one_reply_averages_two_and_trims_the_extremes_of_more()
        {
            var processor = new BasicNtpDataProcessor();

            // No reply gives 0 and a single reply is returned as it is.
            Assert.Equal(0, processor.Process(Replies()));
            Assert.Equal(7, processor.Process(Replies(7)));
            // Two replies are averaged: (2 + 10) / 2 = 6. With four, the sorted 5, 8, 9, 40 lose
            // their lowest and highest, and (8 + 9) / 2 = 8.5.
            Assert.Equal(6, processor.Process(Replies(2, 10)));
            Assert.Equal(8.5, processor.Process(Replies(40, 5, 9, 8)));
        }
    }
}
