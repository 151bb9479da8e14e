/*
 * Base for remote controls that deliver button input as BLE characteristic changes. The
 * constructor rejects devices without the remote-control source flag, then ties a subscription to
 * the device's connection state. While the device is connected, the class picks the device's best
 * service for remote-control input, keeps it in ShiftingService and routes its
 * CharacteristicChanged events to the abstract OnCharacteristicChanged, where subclasses turn them
 * into commands. Disconnecting or disposing detaches that handler and clears the service through
 * the virtual UnSubscribeRemoteControlEvents, which subclasses extend to reset their own state.
 */
using System;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.RemoteControl
{
    public abstract class BaseBleRemoteControl : RemoteControlController
    {
        protected BaseBleRemoteControl(BleDevice device, RemoteControlType remoteControlType) : base(device, remoteControlType)
        {
            if (!Device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.RemoteControl))
            {
                throw new InvalidOperationException("Device does not support virtual shifting");
            }

            // Subscribes at once only if the device is already connected; otherwise the first
            // connected status event does it.
            if (Device.IsConnected)
            {
                SubscribeForRemoteControlEvents();
            }

            Device.ConnectionStatusChanged += OnConnectionStatusChanged;
            Type = SourceDeviceType.RemoteControlController;
        }

        public override SourceDeviceType Type { get; }
        public override bool IsConnected => Device.IsConnected;

        /// <summary>
        /// Null while disconnected or when the device offers no matching service; subclasses may
        /// compare incoming services against it.
        /// </summary>
        protected BleService ShiftingService { get; private set; }

        private void SubscribeForRemoteControlEvents()
        {
            ShiftingService = ((BleDevice)Device).GetBestServiceForSourceType(DeviceSourceType.RemoteControl);

            // Without a matching service nothing is attached, and no commands arrive until a later
            // reconnect finds one.
            if (ShiftingService == null)
            {
                return;
            }

            ShiftingService.CharacteristicChanged += OnCharacteristicChanged;
        }

        private void OnConnectionStatusChanged(object sender, DeviceConnectionStatus status)
        {
            // Device?.Disposed != false is true both when Device is null and when it is disposed,
            // so status events that arrive after teardown are dropped.
            if (sender != Device || Device?.Disposed != false)
            {
                return;
            }

            if (!Device.IsConnected)
            {
                UnSubscribeRemoteControlEvents();
            }
            else
            {
                SubscribeForRemoteControlEvents();
            }
        }

        protected override void DoDisposeManaged()
        {
            if (ShiftingService != null)
            {
                ShiftingService.CharacteristicChanged -= OnCharacteristicChanged;
            }

            Device.ConnectionStatusChanged -= OnConnectionStatusChanged;
            // Goes through the virtual method so that subclasses also reset their state on
            // dispose.
            UnSubscribeRemoteControlEvents();

            base.DoDisposeManaged();
        }

        protected abstract void OnCharacteristicChanged(BleService bleService, BaseCharacteristicValue value);

        protected virtual void UnSubscribeRemoteControlEvents()
        {
            if (ShiftingService != null)
            {
                ShiftingService.CharacteristicChanged -= OnCharacteristicChanged;
                ShiftingService = null;
            }
        }
    }
}
