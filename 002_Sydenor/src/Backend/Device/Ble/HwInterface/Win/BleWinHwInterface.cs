// Stand-in for the platform BLE radio (a device, not rebuilt): Bluetooth is reported unavailable, a scan finds nothing and nothing connects.
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Scan;

namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    public class BleWinHwInterface : IBleHwInterface
    {
        private static BleWinHwInterface instance;

        public static IBleHwInterface GetInterface() => instance is { IsDisposed: false } ? instance : instance = new BleWinHwInterface();

        public BleState BleState => BleState.Unavailable;
        public bool IsDisposed { get; private set; }

        public event BluetoothStateChangedCallback BluetoothStateChangedEvent { add { } remove { } }
        public event CharacteristicReadCallback CharacteristicReadEvent { add { } remove { } }
        public event CharacteristicWroteCallback CharacteristicWroteEvent { add { } remove { } }

        public void ScanForPeripheralsWithServices(List<Guid> services, Action<IBleHwInterface, BleAdvertisementInfo> discovered)
        {
            throw new UnauthorizedAccessException("No Bluetooth radio");
        }

        public BlePeripheralInfo GetPeripheral(string address) => null;

        public void StopScan()
        {
        }

        public void ConnectPeripheral(BlePeripheralInfo peripheral, Action<IBleHwInterface, BlePeripheralInfo, BleResponse> connected,
            Action<IBleHwInterface, BlePeripheralInfo, BleResponse> disconnected)
        {
            disconnected?.Invoke(this, peripheral, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void DisconnectPeripheral(BlePeripheralInfo peripheral)
        {
        }

        public void DiscoverServices(BlePeripheralInfo peripheral, Action<IBleHwInterface, BleResponse<List<BleServiceInfo>>> discovered)
        {
            discovered?.Invoke(this, new BleResponse<List<BleServiceInfo>>(new List<BleServiceInfo>(), BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void DiscoverCharacteristics(BleServiceInfo service, Action<IBleHwInterface, BleResponse<List<BleCharacteristicInfo>>> discovered)
        {
            discovered?.Invoke(this, new BleResponse<List<BleCharacteristicInfo>>(new List<BleCharacteristicInfo>(), BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void ReadCharacteristic(BleCharacteristicInfo characteristic, CharacteristicReadCallback read)
        {
            read?.Invoke(this, characteristic, new BleResponse<byte[]>(null, BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void WriteCharacteristic(BleCharacteristicInfo characteristic, byte[] data, BleCharacteristicWriteType type, CharacteristicWroteCallback wrote)
        {
            wrote?.Invoke(this, characteristic, new BleResponse<BleCharacteristicWriteType>(type, BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void SubscribeCharacteristic(BleCharacteristicInfo characteristic, CharacteristicSubscribedCallback subscribed, CharacteristicReadCallback notified, bool forceNotification)
        {
            subscribed?.Invoke(this, characteristic, new BleResponse(BleHwInterfaceErrorCodes.NotAvailable));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
