/*
 * Browses for network services by type and domain, passing results to a listener, and resolves a
 * service info into an INetService. Browser states are declared in the order Stopped, Starting,
 * Browsing, Stopping.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Network.Zeroconf
{
    public enum NetServiceBrowserState
    {
        Stopped,
        Starting,
        Browsing,
        Stopping
    }

    public interface INetServiceBrowser
    {
        NetServiceBrowserState State { get; }

        void StartBrowsing(string serviceType, string domain, INetServiceBrowserEventListener listener);

        void StopBrowsing();

        Task<INetService> ResolveService(INetServiceInfo serviceInfo);
    }
}
