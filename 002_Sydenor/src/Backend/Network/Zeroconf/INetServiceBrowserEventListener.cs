/*
 * Browsing callbacks: a service info added, removed or updated (with its previous info), and
 * browser state changes.
 */
namespace Sydenor.Backend.Network.Zeroconf
{
    public interface INetServiceBrowserEventListener
    {
        void OnServiceAdded(INetServiceInfo serviceInfo);

        void OnServiceRemoved(INetServiceInfo serviceInfo);

        void OnServiceUpdated(INetServiceInfo serviceInfo, INetServiceInfo previousServiceInfo); 
        
        void OnBrowsingStateChanged(NetServiceBrowserState state);
    }
}
