/*
 * Partial part of BleDevice that maps a discovered service id to a vendor-specific service object.
 * Each branch passes the device's environment settings, its hardware interface and the two
 * callbacks for state and capability changes; the two remote-control-related branches also get the
 * messenger. When no id matches, the ref service is left as the caller passed it.
 */
using Sydenor.Backend.Device.Ble.Bkool;
using Sydenor.Backend.Device.Ble.Elite;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.StagesCycling;
using Sydenor.Backend.Device.Ble.Tacx;
using Sydenor.Backend.Device.Ble.Wattbike;
using Sydenor.Backend.Device.Ble.Zwift;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// The service objects of the trainers and remotes the app knows.
    /// </summary>
    public partial class BleDevice
    {
        /// <summary>
        /// Ids are checked in order and the first match wins; several ids share one class, and the
        /// class behind the two protocol ids also gets the device type from GetDeviceType().
        /// </summary>
        partial void CreateVendorService(BleServiceInfo info, ref BleService service)
        {
            var id = info.Id;
            // This one service id yields the remote-control class when the device info lists
            // RemoteControl among its source types, and the trainer class otherwise.
            if (id == BleApi.Services.EliteTrainers)
                service = DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.RemoteControl)
                    ? new EliteSquareService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated)
                    : new EliteService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.TaxcTrainingService)
                service = new TacxTrainingService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.StagesConfiguration)
                service = new StagesService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.WattbikeAtom || id == BleApi.Services.WattbikeAtomX || id == BleApi.Services.WattbikeProton)
                service = new WattbikeService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.Bkool)
                service = new BkoolService(info, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.BikeControl)
                service = new ZwiftBikeControlService(info, messenger, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
            else if (id == BleApi.Services.ZwiftV1 || id == BleApi.Services.ZwiftV2)
                service = new ZwiftService(GetDeviceType(), info, messenger, EnvironmentSettings, hwInterface, OnServiceStateChanged, OnServiceCapabilitiesUpdated);
        }
    }
}
