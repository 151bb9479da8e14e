/*
 * Defines the radio operations that BLE devices and services call, along with the enums and
 * callback signatures they use. Each operation answers through a delegate passed with the call and
 * carries a BleResponse. Callers therefore chain their steps from inside callbacks: connect,
 * discover services, discover characteristics, then read, write or subscribe. Losing a connection
 * is reported through the disconnected callback given at connect time.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// The state of the radio itself, as reported through BluetoothStateChangedEvent.
    /// </summary>
    public enum BleState
    {
        Unknown,
        Unavailable,
        Unauthorize,
        Reseting,
        Off,
        On
    }

    public enum BleCharacteristicWriteType
    {
        /// <summary>
        /// With WriteWithResponse, the wrote callback tells whether the write succeeded; the
        /// trainer service fails a waiting command on that answer.
        /// </summary>
        WriteWithResponse,
        WriteWithoutResponse
    }

    public delegate void BluetoothStateChangedCallback(IBleHwInterface sender, BleState state);

    public delegate void CharacteristicReadCallback(IBleHwInterface sender, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

    public delegate void CharacteristicWroteCallback(IBleHwInterface sender, BleCharacteristicInfo characteristic, BleResponse<BleCharacteristicWriteType> response);

    public delegate void CharacteristicSubscribedCallback(IBleHwInterface sender, BleCharacteristicInfo characteristic, BleResponse response);

    /// <summary>
    /// The platform's BLE radio. Calls answer through their callbacks; notifications of a
    /// subscribed characteristic arrive through the read callback.
    /// </summary>
    public interface IBleHwInterface : IDisposable
    {
        BleState BleState { get; }
        /// <summary>
        /// BleDevice checks this before calling DisconnectPeripheral during its own dispose.
        /// </summary>
        bool IsDisposed { get; }

        event BluetoothStateChangedCallback BluetoothStateChangedEvent;
        event CharacteristicReadCallback CharacteristicReadEvent;
        event CharacteristicWroteCallback CharacteristicWroteEvent;

        BlePeripheralInfo GetPeripheral(string address);

        void ScanForPeripheralsWithServices(List<Guid> services, Action<IBleHwInterface, BleAdvertisementInfo> discovered);
        void StopScan();

        /// <summary>
        /// connected receives the answer to the attempt, whether success or a failure such as the
        /// connection limit; disconnected is called when the link drops.
        /// </summary>
        void ConnectPeripheral(BlePeripheralInfo peripheral, Action<IBleHwInterface, BlePeripheralInfo, BleResponse> connected,
            Action<IBleHwInterface, BlePeripheralInfo, BleResponse> disconnected);
        void DisconnectPeripheral(BlePeripheralInfo peripheral);
        void DiscoverServices(BlePeripheralInfo peripheral, Action<IBleHwInterface, BleResponse<List<BleServiceInfo>>> discovered);
        void DiscoverCharacteristics(BleServiceInfo service, Action<IBleHwInterface, BleResponse<List<BleCharacteristicInfo>>> discovered);

        void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback read);
        void WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType type, CharacteristicWroteCallback wrote);
        /// <summary>
        /// Notified values come to notified; forceNotification asks for notifications where the
        /// characteristic also offers indications.
        /// </summary>
        void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicSubscribedCallback subscribed, CharacteristicReadCallback notified, bool forceNotification);
    }
}
