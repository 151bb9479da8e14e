/*
 * Provides the shared bookkeeping for an adapter of one connection interface: scan state, the
 * devices it created keyed by address, and the devices a scan found. Subclasses supply
 * StartScanInternal, StopScanInternal and CreateDevice. They announce each find through
 * PublishDiscoveredDeviceMessage, which posts a DeviceDiscoveredMessage on the event aggregator in
 * the background. The adapter subscribes itself to that aggregator on construction and
 * unsubscribes in DoDisposeManaged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.Messages;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Base of the adapter of one interface: it keeps the devices it created (one per address) and
    /// the devices its scan discovered, and announces each discovery.
    /// </summary>
    public abstract class DeviceAdapter : IDeviceAdapter
    {
        protected readonly IEventAggregator messenger;
        private bool disposed;

        protected DeviceAdapter(IDeviceEnvironment settings, IEventAggregator messenger = null)
        {
            EnvironmentSettings = settings ?? throw new ArgumentNullException(nameof(settings));
            // With no aggregator passed, one is taken from the Caliburn.Micro IoC container. Every
            // later use is null-conditional, so a null aggregator only turns off subscribing and
            // publishing.
            this.messenger = messenger ?? IoC.Get<IEventAggregator>();
            this.messenger?.Subscribe(this);
        }

        protected IDeviceEnvironment EnvironmentSettings { get; }

        protected abstract ConnectionInterface Interface { get; }

        /// <summary>
        /// Replaced, not changed, when a device is added, so readers may go on enumerating.
        /// </summary>
        protected Dictionary<string, BaseDevice> DevicesInternal { get; set; } = new();

        protected Dictionary<string, DeviceInfo> DiscoveredDevicesInternal { get; } = new();

        public DeviceAdapterState State { get; protected set; }

        public bool IsScanning { get; private set; }

        public virtual bool IsDisposed => disposed;

        public IEnumerable<ConnectionInterface> Interfaces => new[] { Interface };

        public bool StartScan()
        {
            CheckDisposed();
            if (!IsScanning)
            {
                // Only the subclass's answer sets the flag, so a scan that could not start leaves
                // IsScanning false and a later call tries again.
                IsScanning = StartScanInternal();
            }

            return IsScanning;
        }

        public void StopScan()
        {
            CheckDisposed();
            if (!IsScanning)
            {
                return;
            }

            StopScanInternal();
            IsScanning = false;
        }

        /// <summary>
        /// Stops the scan, forgets what it found and releases every device.
        /// </summary>
        public void Reset()
        {
            if (IsScanning)
            {
                StopScanInternal();
                IsScanning = false;
            }

            DiscoveredDevicesInternal.Clear();
            // Iterates a snapshot of the devices. Each one passes ReleaseDevice's identity check,
            // so it is removed from the map and disposed.
            foreach (var device in DevicesInternal.Values.ToList())
            {
                ReleaseDevice(device);
            }
        }

        public bool IsDeviceCreated(DeviceInfo deviceInfo) => deviceInfo != null && DevicesInternal.ContainsKey(deviceInfo.Address);

        public IEnumerable<BaseDevice> GetDevices() => DevicesInternal.Values;

        public abstract BaseDevice CreateDevice(DeviceInfo deviceInfo);

        public virtual bool ReleaseDevice(BaseDevice device)
        {
            // Refuses a null device, an unknown address, and a different instance stored under the
            // same address. A stale device object therefore cannot remove or dispose the device
            // that replaced it.
            if (device == null || !DevicesInternal.TryGetValue(device.Address, out var created) || created != device)
            {
                return false;
            }

            // The device is disposed only after it has left the map, so GetDevices never returns a
            // disposed device through the new dictionary.
            DevicesInternal = DevicesInternal.Where(p => p.Key != device.Address).ToDictionary(p => p.Key, p => p.Value);
            device.Dispose();
            return true;
        }

        /// <summary>
        /// An unknown address gives null rather than throwing. Only created devices report a
        /// strength, not devices that were merely discovered.
        /// </summary>
        public virtual SignalStrength SignalStrength(string deviceAddress) =>
            DevicesInternal.TryGetValue(deviceAddress, out var device) ? device.SignalStrength : null;

        protected abstract bool StartScanInternal();

        protected abstract void StopScanInternal();

        protected void PublishDiscoveredDeviceMessage(DeviceInfo info)
        {
            messenger?.PublishOnBackgroundThread(new DeviceDiscoveredMessage(info));
        }

        protected virtual void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            // Repeat calls return at once, so managed and unmanaged cleanup each run only once.
            // State becomes Disposed only after both have finished.
            if (disposed)
            {
                return;
            }

            DoDisposeManaged();
            DoDisposeUnmanaged();
            disposed = true;
            State = DeviceAdapterState.Disposed;
            GC.SuppressFinalize(this);
        }

        protected virtual void DoDisposeManaged()
        {
            messenger?.Unsubscribe(this);
        }

        protected virtual void DoDisposeUnmanaged()
        {
        }
    }
}
