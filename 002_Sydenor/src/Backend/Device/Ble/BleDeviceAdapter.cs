/*
 * Connects the platform's BLE hardware interface to the shared device adapter logic. The
 * constructor gets the hardware interface from BleDeviceAdapterFactory, sets the adapter state
 * from the native Bluetooth state, and subscribes to later state changes. During a scan, each
 * advertisement goes through PeripheralDiscoveredAction into ScanDevicesCache. The cached
 * DeviceInfo is recorded as discovered, and a discovery message is published for named,
 * connectible peripherals. CreateDevice builds one BleDevice per address and stores it in
 * DevicesInternal. SignalStrength reads from created devices or, failing that, the cache. Disposal
 * resets the adapter, detaches the state handler, and finally disposes the hardware interface.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device.Ble {
    /// <summary>
    /// Handle is called with each DeviceInfoChangedMessage once this instance is subscribed to a
    /// Caliburn.Micro event aggregator.
    /// </summary>
    public class BleDeviceAdapter : DeviceAdapter,
                                    IHandle<DeviceInfoChangedMessage> {
        #region Fields and Properties

        private readonly IBleHwInterface hwInterface;
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated on every access, so debug logging needs both the NLog debug level and the
        /// AppConfig flag at the moment of the call.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        /// <summary>
        /// Counts as disposed only when the base is disposed and the hardware interface is either
        /// absent or disposed too.
        /// </summary>
        public override bool IsDisposed => base.IsDisposed && (hwInterface == null || hwInterface.IsDisposed);

        #endregion

        #region Construction and Initialization

        /// <summary>
        /// Holds advertisement data per address; scans, CreateDevice and DeviceInfoChangedMessage
        /// all update it, and SignalStrength and PeripheralDiscoveredAction read it.
        /// </summary>
        private readonly ScanDevicesCache scanDevicesCache = new();

        public BleDeviceAdapter(IDeviceEnvironment settings) : base(settings) {
            hwInterface = BleDeviceAdapterFactory.CreatePlatformHwInterface();

            // Without a hardware interface the adapter stays Unavailable and skips event
            // registration, because RegisterEvent dereferences hwInterface.
            if (hwInterface == null) {
                State = DeviceAdapterState.Unavailable;

                return;
            }

            // register event handlers
            RegisterEvent(OnHwInterfaceBluetoothStateChanged);

            // update state based on native platform state
            State = StateFromNativeState(hwInterface.BleState);
        }

        #endregion

        #region Overrides

        protected override ConnectionInterface Interface => ConnectionInterface.BLE;

        /// <summary>
        /// Returns true only when the adapter is On, hardware exists, and the scan call does not
        /// throw UnauthorizedAccessException.
        /// </summary>
        protected override bool StartScanInternal() {
            // cannot scan if adapter is in a state which does not support scanning
            if (State != DeviceAdapterState.On) {
                return false;
            }

            // no hw support on current platform
            if (hwInterface == null) {
                return false;
            }

            try {
                // Each discovered advertisement is delivered to PeripheralDiscoveredAction.
                hwInterface.ScanForPeripheralsWithServices(null, PeripheralDiscoveredAction);
            } catch (UnauthorizedAccessException) {
                // Lack of authorization is reported as a failed start instead of propagating the
                // exception.
                return false;
            }

            return true;
        }

        protected override void StopScanInternal() {
            hwInterface?.StopScan();
        }

        /// <summary>
        /// Returns null when there is no hardware or the DeviceInfo belongs to another interface.
        /// If a device already exists for the address, that instance is returned instead of a
        /// second one.
        /// </summary>
        public override BaseDevice CreateDevice(DeviceInfo deviceInfo) {
            CheckDisposed();

            if (deviceInfo == null) {
                throw new ArgumentNullException(nameof(deviceInfo));
            }

            // there is no hw support on current platform
            if (hwInterface == null) {
                return null;
            }

            if (deviceInfo.Interface != Interface) {
                return null;
            }

            if (IsDeviceCreated(deviceInfo)) {
                if (Debug) {
                    Log.Debug("Device [{Device}] already exists!", deviceInfo.ToLogObject());
                }

                return DevicesInternal[deviceInfo.Address];
            }

            var device = new BleDevice(deviceInfo: deviceInfo, settings: EnvironmentSettings,
                hwInterface: hwInterface, messenger: messenger);
            scanDevicesCache.Update(deviceInfo);
            // Builds a new dictionary instead of mutating the existing one, so any code still
            // holding the previous dictionary sees an unchanged snapshot.
            DevicesInternal = new Dictionary<string, BaseDevice>(DevicesInternal) {{device.Address, device}};

            if (Debug) {
                Log.Debug("Device [{Device}] created!", deviceInfo.ToLogObject());
            }

            return device;
        }

        public override bool ReleaseDevice(BaseDevice device) {
            CheckDisposed();

            // Devices of other types are not released here, and the method reports false for them.
            if (device is not BleDevice bleDevice) {
                return false;
            }

            return base.ReleaseDevice(bleDevice);
        }

        #endregion Overrides

        #region Event Handerls

        /// <summary>
        /// Runs on every native Bluetooth state change, so State always follows the hardware.
        /// </summary>
        private void OnHwInterfaceBluetoothStateChanged(IBleHwInterface sender, BleState state) {
            State = StateFromNativeState(state);
        }

        #endregion Event Handlers

        #region Disposing Resources

        protected override void DoDisposeManaged() {
            // Reset runs first, while the state-change handler is still attached.
            Reset();

            // unregister to events
            if (hwInterface != null) {
                UnRegisterEvent(OnHwInterfaceBluetoothStateChanged);
            }

            base.DoDisposeManaged();
        }

        protected override void DoDisposeUnmanaged() {
            base.DoDisposeUnmanaged();
            // The hardware interface is disposed after the base unmanaged cleanup has run.
            hwInterface?.Dispose();
        }

        protected override void CheckDisposed() {
            base.CheckDisposed();

            // Also fails when only the hardware interface has been disposed, even if the adapter
            // itself has not.
            if (hwInterface is {IsDisposed: true}) {
                throw new ObjectDisposedException(nameof(hwInterface));
            }
        }

        #endregion Disposing Resources

        #region Device Signal Determine

        /// <summary>
        /// A created device's live signal strength wins. Otherwise the value comes from the last
        /// cached advertisement, and the result is null when the address is in neither place.
        /// </summary>
        public override SignalStrength SignalStrength(string deviceAddress) {
            CheckDisposed();

            var device = DevicesInternal.GetValueOrDefault(deviceAddress);

            if (device != null) {
                return device.SignalStrength;
            }

            var advInfo = scanDevicesCache.Get(deviceAddress);

            return advInfo?.SignalStrength;
        }

        #endregion Device Signal Determine

        #region Messages

        public void Handle(DeviceInfoChangedMessage message) {
            var info = message.DeviceInfo;

            // Messages for non-BLE devices are ignored so they never enter the BLE cache.
            if (info.Interface != Interface) {
                return;
            }

            scanDevicesCache.Update(info);
        }
        #endregion

        #region Event register and un-register

        /// <summary>
        /// These overloads attach caller delegates directly to the hardware interface events.
        /// Unsubscribing requires passing the same delegate to the matching UnRegisterEvent.
        /// </summary>
        public void RegisterEvent(BluetoothStateChangedCallback bluetoothStateChangedCallback) {
            hwInterface.BluetoothStateChangedEvent += bluetoothStateChangedCallback;
        }

        public void UnRegisterEvent(BluetoothStateChangedCallback bluetoothStateChangedCallback) {
            hwInterface.BluetoothStateChangedEvent -= bluetoothStateChangedCallback;
        }

        [UsedImplicitly]
        public void RegisterEvent(CharacteristicReadCallback characteristicReadCallback) {
            hwInterface.CharacteristicReadEvent += characteristicReadCallback;
        }

        [UsedImplicitly]
        public void UnRegisterEvent(CharacteristicReadCallback characteristicReadCallback) {
            hwInterface.CharacteristicReadEvent -= characteristicReadCallback;
        }

        [UsedImplicitly]
        public void RegisterEvent(CharacteristicWroteCallback characteristicWroteCallback) {
            hwInterface.CharacteristicWroteEvent += characteristicWroteCallback;
        }

        [UsedImplicitly]
        public void UnRegisterEvent(CharacteristicWroteCallback characteristicWroteCallback) {
            hwInterface.CharacteristicWroteEvent -= characteristicWroteCallback;
        }

        #endregion

        #region Private Methods

        private void PeripheralDiscoveredAction(IBleHwInterface source, BleAdvertisementInfo advInfo) {
            var peripheral = advInfo.Peripheral;

            // Advertisements without an address are dropped, since every collection here is keyed
            // by address.
            if (peripheral.Address == null) {
                return;
            }

            // The cache merges the new advertisement with earlier data, and the merged result
            // replaces advInfo for the publish check.
            advInfo = scanDevicesCache.Update(advInfo);

            var info = scanDevicesCache.GetInfo(peripheral.Address);

            // A repeated advertisement overwrites the earlier discovered entry for the same
            // address.
            DiscoveredDevicesInternal[peripheral.Address] = info;

            TryPublishDiscoveredDeviceMessage(info, advInfo);
        }

        /// <summary>
        /// A nameless or non-connectible advertisement is still recorded as discovered, but no
        /// discovery message is published for it.
        /// </summary>
        private void TryPublishDiscoveredDeviceMessage(DeviceInfo info, BleAdvertisementInfo advInfo) {
            if (string.IsNullOrEmpty(info.Name)) {
                return;
            }

            if (!advInfo.Connectible) {
                return;
            }

            PublishDiscoveredDeviceMessage(info);
        }

        private static DeviceAdapterState StateFromNativeState(BleState nativeState) {
            // Unauthorize, Reseting and Off all map to NotReady; any unlisted native value becomes
            // Unknown.
            return nativeState switch {
                BleState.On => DeviceAdapterState.On,
                BleState.Unavailable => DeviceAdapterState.Unavailable,
                BleState.Unauthorize or BleState.Reseting or BleState.Off => DeviceAdapterState.NotReady,
                _ => DeviceAdapterState.Unknown
            };
        }

        #endregion Private Methods
    }

    public static class BleDeviceAdapterFactory {
        public static IBleHwInterface CreatePlatformHwInterface() {
            // Always returns the Windows implementation.
            return HwInterface.Win.BleWinHwInterface.GetInterface();
        }
    }
}
