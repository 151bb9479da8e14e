/*
 * Classifies a BLE advertisement into Sydenor attributes and DeviceSourceType flags.
 * ExtractAttributesAndSources intersects the advertised service list with the ScanPriorities
 * groups, first for cycling and then for running. It then applies device-specific overrides based
 * on name, service or Zwift manufacturer data. Order matters because some overrides assign or
 * clear instead of OR-ing, so later checks can add flags back. CreateFromAdvInfo passes the result
 * into DeviceInfoBuilder together with the peripheral, manufacturer data and advertised name.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Bkool;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Device.Ble {
    public static class BleDeviceInfoHelper {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Read once when the type initializes, so a later change to the AppConfig flag has no
        /// effect here.
        /// </summary>
        private static readonly bool Debug = Log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        public static DeviceInfo CreateFromAdvInfo(BleAdvertisementInfo advInfo) {
            var (attributes, deviceSource) = ExtractAttributesAndSources(advInfo);

            // Attributes and flags must be extracted first because the builder takes them as
            // inputs.
            var deviceInfo = new DeviceInfo.DeviceInfoBuilder(periph: advInfo.Peripheral)
                             .WithAttributes(attributes: attributes)
                             .WithSourceTypes(deviceSource)
                             .WithManufacturerData(advInfo.ManufactureData)
                             .WithName(name: advInfo.AdvName).Build();

            if (Debug) {
                Log.Debug("DeviceInfo CreateFromAdvInfo [{Device}], {BleInfo}, controllable: {Controllable}, {SupportedAttributes}",
                    advInfo.Peripheral.ToLogObject(), advInfo, deviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable), attributes);
            }

            return deviceInfo;
        }

        public static
        (IReadOnlyList<SydenorAttribute> attributes, DeviceSourceType deviceSource)
        ExtractAttributesAndSources(IBleServiceAdvertisementInfo advInfo) {
            var attributes = new List<SydenorAttribute>();
            var deviceSource = DeviceSourceType.None;

            // A null advertisement or service list yields an empty attribute list and
            // DeviceSourceType.None.
            if (advInfo?.Services == null) {
                return (attributes, deviceSource);
            }

            // Each Intersect(...).Any() check is true as soon as the advertisement shares at least
            // one service with the group.
            var heartRateSupport = ScanPriorities.HearRateServices
                                        .Intersect(advInfo.Services)
                                        .Any();

            if (heartRateSupport) {
                attributes.Add(SydenorAttribute.HeartRate);
                deviceSource |= DeviceSourceType.HeartRate;
            }

            var powerSupport = ScanPriorities.BikePowerServices
                                             .Intersect(advInfo.Services)
                                             .Any();

            if (powerSupport) {
                attributes.Add(SydenorAttribute.Power);
                deviceSource |= DeviceSourceType.CyclingPower;
            }

            var cadenceSupport = ScanPriorities.BikeCadenceServices
                                               .Intersect(advInfo.Services)
                                               .Any();

            if (cadenceSupport) {
                attributes.Add(SydenorAttribute.Cadence);
                deviceSource |= DeviceSourceType.CyclingCadence;
            }

            // if there is no real power support yet we need, then we could try to calc power from speed
            var speedSupport = ScanPriorities.BikeSpeedServices
                                             .Intersect(advInfo.Services)
                                             .Any();

            // Speed always adds the Speed attribute, but speed-to-power is flagged only when real
            // power is absent. For example, speed plus power gives CyclingPower alone, while speed
            // alone gives CyclingSpeedToPower.
            if (speedSupport) {
                attributes.Add(SydenorAttribute.Speed);

                if (!deviceSource.HasFlag(DeviceSourceType.CyclingPower)) {
                    deviceSource |= DeviceSourceType.CyclingSpeedToPower;
                }
            }

            var controllableSupport = ScanPriorities.BikeControllableService
                                                    .Intersect(advInfo.Services)
                                                    .Any();

            // A device whose name contains kickr and that advertises cycling power counts as
            // controllable even without the controllable service.
            if (controllableSupport || IsKickr(advInfo)) {
                deviceSource |= DeviceSourceType.CyclingControllable;
            }

            // Some BLE service no listed in the adv_info, but we still need to handle one-off logic
            if (IsZwiftRemoteControl(advInfo)) {
                deviceSource = DeviceSourceType.RemoteControl;
                attributes.Clear();
            }

            // Ignored Zwift devices are reset to None with no attributes. Later checks OR onto
            // None and can still add flags back.
            if (IsZwiftIgnoredDevice(advInfo)) {
                deviceSource = DeviceSourceType.None;
                // clear all attributes
                attributes.Clear();
            }

            if (IsBikeControl(advInfo)) {
                deviceSource |= DeviceSourceType.RemoteControl;
            }

            if (IsEliteSquare(advInfo)) {
                deviceSource |= DeviceSourceType.RemoteControl;
            }

            // There is not ble_api to distinguish between KB Trekand and CycplusBC2,
            // although, we tried to build strong relations between KB Trek Trainer to remote control (KB TREK In IOS)
            // if dont forbid(clear it) the HeartRate attribute, DeviceCenter whill treat it as something about HeartRate Controll
            if (IsCycplusBc2(advInfo)) {
                // Replaces all earlier flags and clears attributes, heart rate included. The
                // running checks below can still add flags afterwards.
                deviceSource = DeviceSourceType.RemoteControl;
                attributes.Clear();
            }

            // Bkool detection needs both the cycling power service and a name accepted by
            // BkoolUtils.
            if (IsBkool(advInfo)) {
                deviceSource |= DeviceSourceType.CyclingControllable;
            }

            // The running checks run after every override, so their flags and attributes survive
            // the earlier clears.
            var runPowerSupport = ScanPriorities.RunPowerServices
                                                .Intersect(advInfo.Services)
                                                .Any();

            if (runPowerSupport) {
                attributes.Add(SydenorAttribute.Power);
                deviceSource |= DeviceSourceType.RunningPower;
            }

            var runCadenceSupport = ScanPriorities.RunCadenceServices
                                                  .Intersect(advInfo.Services)
                                                  .Any();

            if (runCadenceSupport) {
                attributes.Add(SydenorAttribute.Cadence);
                deviceSource |= DeviceSourceType.RunningCadence;
            }

            // there is no real power support yet we need, then we could try to calc power from speed
            var runSpeedSupport = ScanPriorities.RunSpeedServices
                                                .Intersect(advInfo.Services)
                                                .Any();

            if (runSpeedSupport) {
                attributes.Add(SydenorAttribute.Speed);
                deviceSource |= DeviceSourceType.RunningSpeed;
            }

            var runControllableSupport = ScanPriorities.RunControllableService
                                                       .Intersect(advInfo.Services)
                                                       .Any();
            if (runControllableSupport) {
                deviceSource |= DeviceSourceType.RunningControllable;
            }

            return (attributes, deviceSource);
        }

        private static bool IsKickr(IBleServiceAdvertisementInfo advInfo) {
            // Matching uses culture-sensitive ToLower, and both a non-empty name and a service
            // list are required before the Contains calls.
            return advInfo.AdvName is {Length: > 0} &&
                   advInfo.Services is { } &&
                   advInfo.AdvName.ToLower().Contains("kickr") &&
                   advInfo.Services.Contains(BleApi.Services.CyclingPower);
        }

        private static bool IsZwiftRemoteControl(IBleServiceAdvertisementInfo advInfo) {
            // Device type is decided only from manufacturer data via ZwiftUtils, without looking
            // at the service list.
            var deviceType = ZwiftUtils.GetDeviceType(advInfo.ManufactureData);

            return ZwiftUtils.IsRemoteControlDevice(deviceType);
        }

        private static bool IsBkool(IBleServiceAdvertisementInfo advInfo) {
            // Missing services or name mean the device is not Bkool, so BkoolUtils never receives
            // null.
            if (advInfo?.Services == null) {
                return false;
            }

            if (advInfo.AdvName == null) {
                return false;
            }

            return advInfo.Services.Contains(BleApi.Services.CyclingPower)
                    && BkoolUtils.IsBkoolDevice(advInfo.AdvName);
        }

        /// <summary>
        /// Only the right-hand ClickV2 and RidePad units and both Play units are ignored; their
        /// left or other counterparts are classified normally.
        /// </summary>
        private static bool IsZwiftIgnoredDevice(IBleServiceAdvertisementInfo advInfo) {
            return IsZwiftClickV2RightRemoteControl(advInfo) ||
                   IsZwiftRidePadRightRemoteControl(advInfo) ||
                   IsZwiftPlayRemoteControl(advInfo);
        }

        private static bool IsBikeControl(IBleServiceAdvertisementInfo advInfo) {
            return ZwiftUtils.IsBikeControlDevice(advInfo.AdvName, advInfo.Services);
        }

        private static bool IsZwiftRidePadRightRemoteControl(IBleServiceAdvertisementInfo advInfo) {
            var deviceType = ZwiftUtils.GetDeviceType(advInfo.ManufactureData);

            return deviceType == ZwiftDeviceType.RidePadRightRemoteControl;
        }

        private static bool IsZwiftClickV2RightRemoteControl(IBleServiceAdvertisementInfo advInfo) {
            var deviceType = ZwiftUtils.GetDeviceType(advInfo.ManufactureData);

            return deviceType == ZwiftDeviceType.ClickV2RightRemoteControl;
        }

        private static bool IsZwiftPlayRemoteControl(IBleServiceAdvertisementInfo advInfo) {
            var deviceType = ZwiftUtils.GetDeviceType(advInfo.ManufactureData);

            return deviceType is ZwiftDeviceType.PlayRemoteControlLeft or ZwiftDeviceType.PlayRemoteControlRight;
        }

        private static bool IsEliteSquare(IBleServiceAdvertisementInfo advInfo) {
            if (advInfo.AdvName == null || advInfo.Services == null) {
                return false;
            }

            // Case-insensitive ordinal match of square anywhere in the name, combined with the
            // Elite trainers service.
            return advInfo.AdvName.IndexOf("square", System.StringComparison.OrdinalIgnoreCase) >= 0 &&
                   advInfo.Services.Contains(BleApi.Services.EliteTrainers);
        }

        private static bool IsCycplusBc2(IBleServiceAdvertisementInfo advInfo) {
            if (advInfo?.Services == null) {
                return false;
            }

            // Presence of the CycplusBc2 service alone decides the match; the name is not checked.
            return advInfo.Services.Contains(BleApi.Services.CycplusBc2);
        }
    }

    /// <summary>
    /// Carries a message and the underlying exception as its cause; nothing in this helper throws
    /// it.
    /// </summary>
    public class BlePeripheralInfoParseException : System.Exception {
        public BlePeripheralInfoParseException(string message, System.Exception cause) : base(message, cause) {}
    }
}
