/*
 * Maps each of the three MUOV characteristic kinds to its BLE characteristic Guid from BleApi. Any
 * other value, such as an undefined integer cast to the enum, throws ArgumentOutOfRangeException.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Muov
{
    public static class MuovCharacteristicTypeExtensions
    {
        public static Guid GetGuid(this MuovCharacteristicType type)
        {
            switch (type)
            {
                case MuovCharacteristicType.Async: return BleApi.Characteristics.MuovAsync;
                case MuovCharacteristicType.SyncRx: return BleApi.Characteristics.MuovSyncRx;
                case MuovCharacteristicType.SyncTx: return BleApi.Characteristics.MuovSyncTx;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
