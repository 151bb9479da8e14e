/*
 * Checks that RetryTcpClient repeats a refused connect as often as its RetrySetup allows, then
 * throws and ends in the Disconnected status. Connect attempts are counted through the Connecting
 * status events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sydenor.Backend.Device.WahooFtnp.Tcp;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Retry.Basic;
using Sydenor.Backend.Network.Tcp;
using Sydenor.Backend.Network.Tcp.Model;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    public class RetryTcpClientTests
    {
        [Fact]
        public async Task ConnectIsTriedAgainAsThePolicyAllowsThenFails()
        {
            // Port 0 lets the system pick a free port, and stopping the listener leaves nothing
            // listening there, so every connect attempt is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // A zero Delay makes the retries follow one another at once.
            ITcpClient client = new RetryTcpClient(new BasicRetryPolicyFactory(), new RetrySetup { MaxAttempts = 2, Delay = TimeSpan.Zero });
            var attempts = 0;
            client.StatusChanged += (_, e) =>
            {
                if (e.StatusChange.Status == TcpClientConnectionStatusType.Connecting)
                {
                    attempts++;
                }
            };

            await Assert.ThrowsAnyAsync<Exception>(() => client.ConnectAsync(IPAddress.Loopback.ToString(), port));

            // MaxAttempts of 2 gives three Connecting events: the first try plus two retries.
            Assert.Equal(3, attempts);
            Assert.Equal(TcpClientConnectionStatusType.Disconnected, client.Status);
        }
    }
}
