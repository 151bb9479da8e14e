/*
 * Fluent builder that collects NTP server names, a request count, a minimum reply count and two
 * waiting periods, starting from fixed defaults, and validates how they combine in Build. Each
 * With method replaces one value and returns the same builder; Build copies the server array so
 * later changes to it do not reach the setup.
 */
using System;
using System.Linq;

namespace MPCommon.Ntp
{
	public class NtpSynchronizerSetupBuilder
	{
		private static readonly string[] NtpServers =
		{
            "time-a-g.nist.gov",
            "pool.ntp.org",
            "amazon.pool.ntp.org",
            "time.esa.int"
		};
		
        /// <summary>
        /// Defaults to the shared static list; WithNtpServers stores the caller's array by
        /// reference until Build copies it.
        /// </summary>
        private string[] servers = NtpServers;
		private TimeSpan requestTimeout = TimeSpan.FromMilliseconds(DefaultNtpTimeoutMs);
		private uint requestCount = DefaultSendRequests;
		private uint minimalResponsesCount = DefaultMinimalCompletedResponses;
		private TimeSpan responseWaitTime = TimeSpan.FromMilliseconds(DefaultWaitTimeMs);

		/// <summary>
		/// Defaults: 4 requests to the 4 listed servers, at least 1 reply, and a 400 ms wait within
		/// a 1000 ms overall deadline.
		/// </summary>
		private const int DefaultSendRequests = 4;
		private const int DefaultMinimalCompletedResponses = 1;
		private const int DefaultNtpTimeoutMs = 1000;
		private const int DefaultWaitTimeMs = 400;
		
		public NtpSynchronizerSetupBuilder WithNtpServers(string[] ntpServers)
		{
			if (ntpServers == null || ntpServers.Length == 0)
			{
				throw new ArgumentException("Ntps server should contains one or more server addresses");
			}

			this.servers = ntpServers;
			return this;
		}

		public NtpSynchronizerSetupBuilder WithRequestCount(uint count)
		{
			if (count == 0)
			{
				throw new ArgumentException("Request count should be > 0");
			}

			this.requestCount = count;
			return this;
		}

		/// <summary>
		/// Not validated here; 0 makes the synchronizer skip its second wait, while Build rejects
		/// values above the request count.
		/// </summary>
		public NtpSynchronizerSetupBuilder WithMinimalCompleteResponsesCount(uint minimalCompletedResponsesCount)
		{
			this.minimalResponsesCount = minimalCompletedResponsesCount;
			return this;
		}

		public NtpSynchronizerSetupBuilder WithWaitTime(TimeSpan waitTime)
		{
			this.responseWaitTime = waitTime;
			return this;
		}

		public NtpSynchronizerSetupBuilder WithTimeout(TimeSpan timeout)
		{
			if (timeout < TimeSpan.Zero)
			{
				throw new ArgumentException("Timeout should be > 0");
			}

			this.requestTimeout = timeout;
			return this;
		}
		
		public NtpSynchronizerSetup Build()
		{
			// Guarantees NtpServers[i] exists for every i below RequestCount; for example,
			// WithRequestCount(5) with the four default servers throws here.
			if (servers.Length < requestCount)
			{
				throw new ArgumentException("List of ntp server should contains more address than request count");
			}

			if (requestTimeout < TimeSpan.Zero)
			{
				throw new ArgumentException("Timeout should >= 0");
			}

			if (requestCount <= 0)
			{
				throw new ArgumentException("RequestCount should be > 0");
			}

			if (minimalResponsesCount > requestCount)
			{
				throw new ArgumentException("MinimalResponsesCount should be >= 0 and < RequestCount and < WaitToResponseCount");
			}

			// Checked against the final timeout, since WithWaitTime and WithTimeout may be called
			// in either order.
			if (responseWaitTime > requestTimeout)
			{
				throw new ArgumentException("WaitToTime should be <= requestTimeout");
			}
			
			return new NtpSynchronizerSetup
			{
				NtpServers = servers.ToArray(),
				RequestCount = requestCount,
				MinimalResponsesCount = minimalResponsesCount,
				ResponseWaitTime = responseWaitTime,
				Timeout = requestTimeout
			};
		}
	}
}
