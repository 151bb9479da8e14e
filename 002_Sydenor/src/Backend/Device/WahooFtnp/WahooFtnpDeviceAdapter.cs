/*
 * Device adapter for trainers found as Zeroconf network services rather than over Bluetooth. A
 * scan creates a service browser for the Wahoo service type with this adapter as its listener.
 * Each added service is recorded in the scan cache and the discovered-devices map, then resolved
 * asynchronously and recorded again with the resolved data. CreateDevice builds a WftnpDevice over
 * a retrying TCP client and adds it to a copied device dictionary. Availability follows the
 * network checking manager's status unless Disable has been called, and Enable turns the adapter
 * On only when the network is reachable.
 */
using ArApp.Bff.Model;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.WahooFtnp.Model;
using Sydenor.Backend.Device.WahooFtnp.Tcp;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Zeroconf;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Scan;

namespace Sydenor.Backend.Device.WahooFtnp
{
    public class WahooFtnpDeviceAdapter : DeviceAdapter, INetServiceBrowserEventListener
    {
        /// <summary>
        /// Holds advertisement data per device. It is cleared at each scan start and also updated
        /// when a device is created.
        /// </summary>
        private readonly ScanDevicesCache scanDevicesCache = new ScanDevicesCache();

        private readonly INetServiceBrowserFactory netServiceBrowserFactory;
        private readonly IPlatformProvider platformProvider;
        private readonly IClock clock;
        private readonly IRetryPolicyFactory retryPolicyFactory;
        private readonly INetworkCheckingManager networkCheckingManager;

        private INetServiceBrowser netServiceBrowser;

        /// <summary>
        /// Set by Disable and Enable. While it is false, network status changes no longer change
        /// State.
        /// </summary>
        private bool isEnabled = true;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public WahooFtnpDeviceAdapter(
            INetServiceBrowserFactory netServiceBrowserFactory,
            IPlatformProvider platformProvider,
            INetworkCheckingManager networkCheckingManager,
            IDeviceEnvironment settings,
            IClock clock,
            IRetryPolicyFactory retryPolicyFactory,
            IEventAggregator messenger = null) : base(settings, messenger)
        {
            this.platformProvider = platformProvider ?? throw new ArgumentNullException(nameof(platformProvider));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.netServiceBrowserFactory = netServiceBrowserFactory ??
                                            throw new ArgumentNullException(nameof(netServiceBrowserFactory));
            this.retryPolicyFactory = retryPolicyFactory ?? throw new ArgumentNullException(nameof(retryPolicyFactory));

            this.networkCheckingManager = networkCheckingManager ??
                                          throw new ArgumentNullException(nameof(networkCheckingManager));
            // Subscribed for the adapter's lifetime and removed again in DoDisposeManaged.
            this.networkCheckingManager.StatusChanged += NetworkCheckingManagerOnStatusChanged;
        }

        protected override ConnectionInterface Interface => ConnectionInterface.WFTNP;

        protected override bool StartScanInternal()
        {
            // A browser left running from an earlier scan is stopped and disposed first, so only
            // one browser reports to this listener.
            if (netServiceBrowser != null &&
                netServiceBrowser.State != NetServiceBrowserState.Stopped)
            {
                Log.Warn("StartScanInternal called but netServiceBrowser is not stopped. Current state: {State}", netServiceBrowser.State);
                StopScanInternal();
            }

            try
            {
                // Any exception from creating or starting the browser is logged and reported as
                // false rather than thrown.
                scanDevicesCache.ClearItems();
                netServiceBrowser = netServiceBrowserFactory.CreateServiceBrowser();
                netServiceBrowser.StartBrowsing(WftnpDevice.WahooServiceType, WftnpDevice.DefaultServiceDomain, this);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error Starting Bonjour Service Browser for {ServiceType}, {ErrorMsg}",
                    WftnpDevice.WahooServiceType, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Does nothing when there is no browser. Otherwise it stops the browser unless already
        /// Stopped, disposes it if it supports IDisposable, and clears the field so the next scan
        /// starts with a new browser.
        /// </summary>
        protected override void StopScanInternal()
        {
            if (netServiceBrowser == null)
            {
                return;
            }

            if (netServiceBrowser.State != NetServiceBrowserState.Stopped)
            {
                netServiceBrowser.StopBrowsing();
            }

            if (netServiceBrowser is IDisposable disposable)
            {
                disposable.Dispose();
            }

            netServiceBrowser = null;
        }
        
        /// <summary>
        /// Returns null while the adapter is Unavailable or for info from another interface. For an
        /// address already created, it returns the existing instance instead of a new one.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo)
        {
            if (State == DeviceAdapterState.Unavailable)
            {
                return null;
            }

            if (deviceInfo == null)
            {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            if (deviceInfo.Interface != ConnectionInterface.WFTNP)
            {
                return null;
            }

            if (IsDeviceCreated(deviceInfo))
            {
                Log.Debug("Device [{Device}] already exists!", deviceInfo.ToLogObject());
                return DevicesInternal[deviceInfo.Address];
            }

            var client = new RetryWftnpClient(new RetryTcpClient(retryPolicyFactory), retryPolicyFactory, clock);
            var device = new WftnpDevice(deviceInfo, EnvironmentSettings, client, platformProvider, netServiceBrowserFactory, messenger);
            scanDevicesCache.Update(deviceInfo);
            // The dictionary is replaced by a copy plus the new entry rather than changed in
            // place, so anyone holding the previous dictionary does not see it change.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal)
            {
                { device.Address, device }
            };

            Log.Debug("Device [{Device}] created!", deviceInfo.ToLogObject());
            return device;
        }

        public override SignalStrength SignalStrength(string deviceAddress)
        {
            // Always reports a raw value of 1, which ConvertSignalStrengthToPercent maps to 100
            // percent; the address is not used.
            return new SignalStrength(value: 1);
        }

        protected override void DoDisposeManaged()
        {
            Reset();
            // Unsubscribing here stops network status changes from reaching the adapter after
            // disposal.
            networkCheckingManager.StatusChanged -= NetworkCheckingManagerOnStatusChanged;
            if (netServiceBrowser is IDisposable disposable)
            {
                disposable.Dispose();
            }

            base.DoDisposeManaged();
        }

        void INetServiceBrowserEventListener.OnServiceAdded(INetServiceInfo serviceInfo)
        {
            if (serviceInfo == null)
            {
                Log.Warn("Service Added called but serviceInfo is null");
                return;
            }

            Log.Info("Serivce Added {ServiceName}", serviceInfo.Name);
            // The unresolved advertisement is recorded at once, and the resolved service is later
            // passed through the same method.
            AddOrUpdateDeviceInfo(new WftnpAdvertisementInfo(serviceInfo));

            // Resolution is started without awaiting, so the browser callback returns immediately.
            ResolveServiceAsync(serviceInfo).AsyncCall();
        }

        private void AddOrUpdateDeviceInfo(WftnpAdvertisementInfo newAdvInfo)
        {
            // Update returns the cache's current entry for this advertisement. Its device info may
            // be null, and that null is stored in the discovered map as well, but a message is
            // published only for non-null, connectible entries.
            var currentAdvInfo = scanDevicesCache.Update(newAdvInfo);
            var deviceInfo = scanDevicesCache.GetInfo(currentAdvInfo.MacAddress);

            DiscoveredDevicesInternal[currentAdvInfo.MacAddress] = deviceInfo;
            if (deviceInfo != null && currentAdvInfo.Connectible)
            {
                PublishDiscoveredDeviceMessage(deviceInfo);
            }
        }

        private async Task ResolveServiceAsync(INetServiceInfo serviceInfo)
        {
            if (serviceInfo == null)
            {
                throw new ArgumentNullException(nameof(serviceInfo));
            }

            // Uses whichever browser is in the field when this runs. A null result is ignored.
            var service = await netServiceBrowser.ResolveService(serviceInfo);
            if (service != null)
            {
                AddOrUpdateDeviceInfo(new WftnpAdvertisementInfo(service));
            }
        }

        void INetServiceBrowserEventListener.OnServiceRemoved(INetServiceInfo serviceInfo)
        {
            // Removed services, like updated ones and state changes below, are only logged; the
            // cache and the discovered map are left as they are.
            Log.Info("Serivce Removed {ServiceName}", serviceInfo.Name);
        }

        void INetServiceBrowserEventListener.OnServiceUpdated(INetServiceInfo serviceInfo,
            INetServiceInfo previousServiceInfo)
        {
            Log.Info("Serivce Update {ServiceName}", serviceInfo.Name);
        }

        void INetServiceBrowserEventListener.OnBrowsingStateChanged(NetServiceBrowserState state)
        {
            Log.Info("Browser State Changed - State {ServiceName}", state);
        }
        
        /// <summary>
        /// Marks the adapter disabled and Unavailable, releases each current device, resets, and
        /// returns the released devices. The devices are copied to an array first, so releasing
        /// them does not disturb the loop and the same list is returned.
        /// </summary>
        public BaseDevice[] Disable()
        {
            isEnabled = false;
            State = DeviceAdapterState.Unavailable;
            var devices = GetDevices().ToArray();
            foreach (var baseDevice in devices)
            {
                ReleaseDevice(baseDevice);
            }

            Reset();
            Log.Info("WftnpDeviceAdapter was disabled [Connected devices: {ConnectedDevicesCount}]", devices.Length);
            return devices;
        }
        
        /// <summary>
        /// The flag is set even when the network is unreachable, so a later reachable status from
        /// the network manager will still turn the adapter On.
        /// </summary>
        public void Enable()
        {
            isEnabled = true;
            if (State == DeviceAdapterState.On)
            {
                return;
            }
            if (networkCheckingManager.CurrentStatus.IsNetworkReachable)
            {
                State = DeviceAdapterState.On;
                Log.Info("WFTNP device adapter enabled [Network status: {NetworkStatus}]", networkCheckingManager.CurrentStatus);
            }
            else
            {
                Log.Warn("WFTNP device adapter cannot be enabled [Network status: {NetworkStatus}]", networkCheckingManager.CurrentStatus);
            }
        }
        
        /// <summary>
        /// Ignored while disabled. State changes are posted to the UI thread, so the State written
        /// to the log right after may still be the old value.
        /// </summary>
        private void NetworkCheckingManagerOnStatusChanged(NetworkCheckingStatus newStatus)
        {
            if (!isEnabled)
            {
                return;
            }

            if (newStatus.IsNetworkReachable && State != DeviceAdapterState.On)
            {
                platformProvider.BeginOnUIThread(() => { State = DeviceAdapterState.On; });
                Log.Info("WFTNP device adapter set state via Network status [State: {State},  Network status: {NetworkStatus}]", State, networkCheckingManager.CurrentStatus);
            }

            if (!newStatus.IsNetworkReachable && State != DeviceAdapterState.Unavailable)
            {
                platformProvider.BeginOnUIThread(() => { State = DeviceAdapterState.Unavailable; });
                Log.Info("WFTNP device adapter set state via Network status [State: {State},  Network status: {NetworkStatus}]", State, networkCheckingManager.CurrentStatus);
            }
        }
    }
}
