/*
 * Identifies one discovered service by its id and peripheral; BleDevice compares Id to choose
 * which service object to build.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleServiceInfo
    {
        public Guid Id { get; }
        public BlePeripheralInfo Peripheral { get; }

        public BleServiceInfo(BlePeripheralInfo peripheral, Guid id)
        {
            Peripheral = peripheral;
            Id = id;
        }

        public bool MatchGuid(Guid guid) => Id == guid;
    }
}
