/*
 * Identifies one characteristic by its id and the service it belongs to. The peripheral is reached
 * through that service and is null when there is no service.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    public class BleCharacteristicInfo
    {
        public Guid Id { get; }
        public BleServiceInfo Service { get; }
        public BlePeripheralInfo Peripheral => Service?.Peripheral;

        public BleCharacteristicInfo(BleServiceInfo service, Guid id)
        {
            Service = service;
            Id = id;
        }

        public bool MatchGuid(Guid guid) => Id == guid;
    }
}
