using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Tcp;
using Sydenor.Backend.Network.Tcp.Basic;

namespace Sydenor.Backend.Device.WahooFtnp.Tcp
{
	/// <summary>
	/// A TCP client whose connect is tried again, as the retry policy allows, before the failure
	/// reaches the caller.
	/// </summary>
	public class RetryTcpClient : BasicTcpClient, ITcpClient
	{
		private readonly IRetryPolicy retryPolicy;

		public RetryTcpClient(IRetryPolicyFactory retryPolicyFactory, RetrySetup setup = null)
		{
			retryPolicy = (retryPolicyFactory ?? throw new ArgumentNullException(nameof(retryPolicyFactory)))
				.GetRetryPolicy(setup ?? new RetrySetup());
		}

		async Task ITcpClient.ConnectAsync(string ip, int port, CancellationToken ct)
		{
			using var retry = retryPolicy.GetRetryController();
			while (true)
			{
				try
				{
					await ConnectAsync(ip, port, ct).ConfigureAwait(false);
					return;
				}
				catch (Exception) when (!ct.IsCancellationRequested && retry.NextAttempt(out var delay))
				{
					await Task.Delay(delay, ct).ConfigureAwait(false);
				}
			}
		}
	}
}
