using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Creates the app's HTTP clients and disposes them all on quit. Timeouts are set per request
    /// by the request manager, so the clients have none of their own.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly List<HttpClient> clients = new List<HttpClient>();

        public HttpClient Create(DelegatingHandler extraHandler = null)
        {
            HttpMessageHandler handler = new HttpClientHandler();
            if (extraHandler != null)
            {
                extraHandler.InnerHandler = handler;
                handler = extraHandler;
            }

            var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            lock (clients)
                clients.Add(client);
            return client;
        }

        public HttpClient CreateWithUA(DelegatingHandler extraHandler = null)
        {
            var client = Create(extraHandler);
            client.DefaultRequestHeaders.UserAgent.TryParseAdd($"Sydenor/{AppConfig.Version}");
            return client;
        }

        public void Dispose()
        {
            lock (clients)
            {
                clients.ForEach(c => c.Dispose());
                clients.Clear();
            }
        }
    }
}
