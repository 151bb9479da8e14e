/*
 * Maps each device source type used on the pairing screens to its localised label. The power label
 * differs between mobile and other platforms.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Translation;
using PeldaRia.UI.Util;

namespace Sydenor.UI.Device.Extensions
{
    public static class DeviceSourceTypeExtension
    {
        public static string DisplayName(this DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingCadence:
                    return I18n.Settings.Get("devicesCadenceSourceLabel");
                case DeviceSourceType.HeartRate:
                    return I18n.Settings.Get("devicesHeartRateSourceLabel");
                case DeviceSourceType.CyclingPower:
                    return Platform.IsMobile ? I18n.Settings.Get("smartTrainerPowerMeterOneLine") : I18n.Settings.Get("smartTrainerBikePowerMeterOneLine");
                case DeviceSourceType.CyclingSpeedToPower:
                    return I18n.Settings.Get("classicTrainer");
                case DeviceSourceType.CyclingControllable:
                    return I18n.Settings.Get("devicesControllableSourceLabel");
                case DeviceSourceType.RemoteControl:
                    // This label is read through I18n.Get rather than the Settings table used by
                    // the other cases.
                    return I18n.Get("VirtualShiftingLabel");
            }

            // Any other source type gets null, so callers must handle a missing label.
            return null;
        }
    }
}
