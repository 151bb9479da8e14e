/*
 * Network-attached trainer presented as a BLE device, whose BLE hardware interface wraps a Wahoo
 * TNP client. When the client reports Unavailable, the device starts its own Zeroconf browser and
 * marks itself Connecting. When a service with the device's name resolves to an address, browsing
 * stops, the status goes to Disconnected and the client is given the new endpoint. The browser is
 * disposed when it reports Stopped, directly when a running one is replaced, and on disposal.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.WahooFtnp.Model;
using Sydenor.Backend.Device.WahooFtnp.Tcp;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Tcp.Model;
using Sydenor.Backend.Network.Zeroconf;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Device.WahooFtnp
{
    public class WftnpDevice : BleDevice, INetServiceBrowserEventListener
    {
        public const string WahooServiceType = "_wahoo-fitness-tnp._tcp";
        public const string DefaultServiceDomain = "local.";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IWftnpClient wftnpClient;
        private readonly INetServiceBrowserFactory netServiceBrowserFactory;

        private INetServiceBrowser netServiceBrowser;

        internal WftnpDevice(DeviceInfo info,
            IDeviceEnvironment settings,
            IWftnpClient wftnpClient, 
            IPlatformProvider platformProvider, 
            INetServiceBrowserFactory netServiceBrowserFactory,
            IEventAggregator messenger = null) : base(info,
                settings,
                new WftnpBleHwInterfaceWrapper(wftnpClient, platformProvider),
                messenger)
        {
            this.wftnpClient = wftnpClient ?? throw new ArgumentNullException(nameof(wftnpClient));
            this.netServiceBrowserFactory = netServiceBrowserFactory ?? throw new ArgumentNullException(nameof(netServiceBrowserFactory));
            this.wftnpClient.StatusChanged += WftnpClientOnStatusChanged;
        }

        /// <summary>
        /// Only the Unavailable status starts rediscovery; other status changes are ignored.
        /// </summary>
        private void WftnpClientOnStatusChanged(object sender, TcpClientStatusEventArgs e)
        {
            if (e.StatusChange.Status == TcpClientConnectionStatusType.Unavailable)
            {
                Log.Info("WftnpClient status changed to unavailable, trying to scan network");

                if (netServiceBrowser != null)
                {
                    // An idle or stopping browser is stopped here; a running one is logged, stopped
                    // and disposed before a new browser replaces it in the field.
                    if (netServiceBrowser.State == NetServiceBrowserState.Stopped || netServiceBrowser.State == NetServiceBrowserState.Stopping)
                    {
                        StopBrowsingInternal();
                    }
                    else
                    {
                        Log.Warn("Net service browser is still running [state: {State}]", netServiceBrowser.State);
                        StopBrowsingInternal();
                        DisposeServiceBrowser();
                    }
                }
               
                // Each Unavailable report starts a fresh browser with this device as its listener.
                netServiceBrowser = netServiceBrowserFactory.CreateServiceBrowser();
                netServiceBrowser.StartBrowsing(WahooServiceType, DefaultServiceDomain, listener: this);
                // The status stays Connecting until a matching service resolves or another status
                // is set.
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                Log.Info("WftnpDevice start service discovery.");
            }
        }

        protected override BlePeripheralInfo LoadPeripheral(DeviceInfo info)
        {
            // Peripheral info comes from the TNP wrapper, looked up by the device's physical
            // address.
            return hwInterface.GetPeripheral(info.PhysicalAddress);
        }

        public void OnServiceAdded(INetServiceInfo serviceInfo)
        {
            // Services are matched by name alone; all others found by the same browser are
            // ignored.
            if (serviceInfo == null || serviceInfo.Name != Name)
            {
                return;
            }

            Log.Info("Net service discovery found wftnp device: {ServiceName}", serviceInfo.Name);
            
            TryToResolveServiceAsync(serviceInfo)
                .AsyncCall();
        }

        private async Task<bool> TryToResolveServiceAsync(INetServiceInfo netServiceInfo)
        {
            Log.Debug("Try to resolve service {ServiceName}", netServiceInfo?.Name);
            try
            {
                // ConfigureAwait(false) lets the code after the await run off the captured
                // context, so the status and endpoint updates below may happen on a thread pool
                // thread.
                var netService = await netServiceBrowser.ResolveService(netServiceInfo).ConfigureAwait(continueOnCapturedContext: false);
                if (netService != null && netService.IpAddress != null)
                {
                    Log.Debug("Service {ServiceName} was resolved [Ip: {IpAddress}, Port: {Port}]",  netService.Info.Name, netService.IpAddress, netService.Port);
                    // Browsing stops once an endpoint is found; the browser is disposed when it
                    // reports Stopped.
                    StopBrowsingInternal();
                    // The status moves from Connecting back to Disconnected before the client
                    // receives the endpoint.
                    ConnectionStatus = DeviceConnectionStatus.Disconnected;
                    wftnpClient.SetNewEndpoint(netService.IpAddress.ToString(), netService.Port);
                    return true;
                }
                
                Log.Warn("Resolved service is null or ip address is null [ServiceName: {ServiceName}]",  netServiceInfo?.Name);
                return false;
            }
            catch (Exception e)
            {
                // Any failure, including one from a null browser field, is logged and gives false.
                Log.Warn(e, "Failed to resolve service");
                return false;
            }
        }

        /// <summary>
        /// Only asks the browser to stop. The field keeps the browser until DisposeServiceBrowser
        /// clears it.
        /// </summary>
        private void StopBrowsingInternal()
        {
            if (netServiceBrowser != null)
            {
                netServiceBrowser.StopBrowsing();
                Log.Debug("WftnpDevice - stop service discovery");
            }
        }
        
        /// <summary>
        /// Clearing the field makes later calls do nothing.
        /// </summary>
        private void DisposeServiceBrowser()
        {
            if (netServiceBrowser != null)
            {
                if (netServiceBrowser is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                netServiceBrowser = null;
                Log.Debug("WftnpDevice - service discovery disposed");
            }
        }

        public void OnServiceRemoved(INetServiceInfo serviceInfo)
        {
            // noop
        }

        public void OnServiceUpdated(INetServiceInfo serviceInfo, INetServiceInfo previousServiceInfo)
        {
            // noop
        }

        /// <summary>
        /// The browser is disposed only after it reports Stopped, so it is not torn down while
        /// still stopping.
        /// </summary>
        public void OnBrowsingStateChanged(NetServiceBrowserState state)
        {
            if (state == NetServiceBrowserState.Stopped)
            {
                DisposeServiceBrowser();
            }
        }

        protected override void DoDisposeManaged()
        {
            // The handler is removed before the client is disposed, so a last status event cannot
            // start a new browser during teardown.
            wftnpClient.StatusChanged -= WftnpClientOnStatusChanged;
            wftnpClient.Dispose();
            DisposeServiceBrowser();
            base.DoDisposeManaged();
        }
    }
}
