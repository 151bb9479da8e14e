using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Zwift;
using static Sydenor.Backend.Device.Ble.BleApi;
using Sydenor.Backend.Device.Simulator;
using System;
using System.Linq;
using JetBrains.Annotations;

namespace Sydenor.Backend.Device.RemoteControl
{
    /// <summary>
    /// Constructed by the DI container through reflection, so it has no direct references in code.
    /// </summary>
    [UsedImplicitly]
    public class RemoteControlControllerFactory : IRemoteControlControllerFactory
    {
        /// <summary>
        /// The checks run in order and the first match wins, so a device that matches several rules
        /// gets the earliest controller. Any device that matches no rule falls through to the
        /// exception.
        /// </summary>
        public RemoteControlController CreateRemoteControlController(BaseDevice device)
        {
            switch (device)
            {
                case BleDevice bleDevice:

                    // Click V1 is recognised by device type alone, before the service and
                    // characteristic checks below.
                    if (bleDevice.GetDeviceType() == ZwiftDeviceType.ClickV1RemoteControl)
                    {
                        return new ZwiftClickRemoteControl(bleDevice);
                    }

                    // Ride pads and Click V2 match by device type. Other devices match if
                    // ZwiftUtils recognises the name and advertised service GUIDs; a null service
                    // list passes null through to it.
                    if (bleDevice.GetDeviceType() is ZwiftDeviceType.RidePadRemoteControl or ZwiftDeviceType.ClickV2RemoteControl ||
                        ZwiftUtils.IsBikeControlDevice(bleDevice.DeviceInfo.Name, bleDevice.DeviceInfo.BleServices?.Select(Guid.Parse)))
                    {
                        return new ZwiftRideRemoteControl(bleDevice);
                    }

                    // This needs both the Wahoo steering service and the shifter button
                    // characteristic on some service. The characteristic comparison ignores case,
                    // but the service check uses exact Contains.
                    if (bleDevice.DeviceInfo.BleServices?.Contains(Services.WahooStearingAndBreaking.ToString()) == true &&
                        bleDevice.DeviceInfo.BleCharacteristics.Any(kvp => kvp.Value.Any(c => string.Equals(c, Characteristics.WahooBikeShifterButtonCharacteristic.ToString(),
                                StringComparison.OrdinalIgnoreCase))))
                    {
                        return new WahooShiftButtonControl(bleDevice);
                    }

                    // Service ids are compared without regard to case.
                    if (bleDevice.DeviceInfo.BleServices?.Any(service => string.Equals(service, Services.CycplusBc2.ToString(),
                            StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        return new CycplusBc2RemoteControl(bleDevice);
                    }

                    // Any service exposing the Elite status-buttons characteristic qualifies; the
                    // comparison ignores case.
                    if (bleDevice.DeviceInfo.BleCharacteristics.Any(
                            kvp => kvp.Value.Any(c => string.Equals(c, Characteristics.EliteStatusButtonsBike.ToString(),
                                StringComparison.OrdinalIgnoreCase))))
                    {
                        return new EliteSquareRemoteControl(bleDevice);
                    }

                    break;
                // A simulator device never gets a controller here, whether or not it has the
                // RemoteControl flag; it always reaches the exception.
                case SimulatorDevice simulatorDevice:
                    if (simulatorDevice.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.RemoteControl))
                    {
                        break;
                    }
                    break;
            }

            throw new ArgumentException("Can note create Remote Control Controller for this device");
        }
    }
}
