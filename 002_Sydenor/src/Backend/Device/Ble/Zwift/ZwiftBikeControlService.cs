/*
 * Zwift service for BikeControl devices; it differs from other ZwiftService variants by writing
 * characteristics without response.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class ZwiftBikeControlService : ZwiftService {
        internal ZwiftBikeControlService(BleServiceInfo service, IEventAggregator messenger, IDeviceEnvironment settings, IBleHwInterface hwInterface,
                                         ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(ZwiftDeviceType.BikeControl, service, messenger, settings,  hwInterface,
                   serviceStateChanged,  serviceCapabilitiesUpdated,
                   BleCharacteristicWriteType.WriteWithoutResponse) {}
    }
}
