/*
 * Declares the callbacks a discovery listener receives: services added or removed by type and
 * name, browsing state changes, and each resolve outcome as either an error code or resolved
 * NsdServiceData.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.Zeroconf.Providers.Android
{
    public interface INsdCallbackProxyEventListener
    {
        void OnServiceAdded(string serviceType, string serviceName);
        void OnServiceRemoved(string serviceType, string serviceName);
        void OnBrowsingStateChanged(NetServiceBrowserState state);
        void OnServiceResolvedFailed(string serviceType, string serviceName, int errorCode);
        void OnServiceResolved(NsdServiceData serviceInfo);
    }
}
