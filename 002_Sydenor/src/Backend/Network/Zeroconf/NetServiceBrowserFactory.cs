// Stand-in for the platform's mDNS service browser (a device service, not rebuilt): browsing finds no service.
using System;
using System.Threading.Tasks;

namespace Sydenor.Backend.Network.Zeroconf
{
    public class NetServiceBrowserFactory : INetServiceBrowserFactory
    {
        public INetServiceBrowser CreateServiceBrowser() => new NetServiceBrowser();

        private class NetServiceBrowser : INetServiceBrowser
        {
            private INetServiceBrowserEventListener listener;

            public NetServiceBrowserState State { get; private set; }

            /// <summary>
            /// Service type and domain are not used. The browser only records the listener and
            /// reports Browsing, and it never announces a found service.
            /// </summary>
            public void StartBrowsing(string serviceType, string domain, INetServiceBrowserEventListener listener)
            {
                this.listener = listener;
                SetState(NetServiceBrowserState.Browsing);
            }

            public void StopBrowsing() => SetState(NetServiceBrowserState.Stopped);

            /// <summary>
            /// Fails through a faulted task rather than a synchronous throw, so the
            /// InvalidOperationException surfaces where the caller awaits.
            /// </summary>
            public Task<INetService> ResolveService(INetServiceInfo serviceInfo) =>
                Task.FromException<INetService>(new InvalidOperationException($"Service {serviceInfo} cannot be resolved."));

            private void SetState(NetServiceBrowserState state)
            {
                State = state;
                // The listener is null until StartBrowsing, so an earlier StopBrowsing only
                // updates State. State is set first, so a listener reading it sees the new value.
                listener?.OnBrowsingStateChanged(state);
            }
        }
    }
}
