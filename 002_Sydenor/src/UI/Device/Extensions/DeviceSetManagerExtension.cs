/*
 * Reads the live value of one display attribute from the device set manager. Zones, a percentage
 * of the user's Ftp and power per weight are all derived from the raw heart-rate and power
 * samples. NaN stands for no value, and support passes on what GetSampleValueWithValidation
 * reported for the underlying sample.
 */
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User.Model;
using System;
using UnityEngine;

namespace Sydenor.UI.Device.Extensions
{
    public static class DeviceSetManagerExtension
    {
        public static double GetCurrentValue(this DeviceSetManager manager, UiSydenorAttribute attribute,
            IUserProfile userData, IUserZonesContainer zones, out bool support)
        {
            // Default for any path that returns or throws before a sample is read.
            support = false;

            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);

                case UiSydenorAttribute.HeartRateZone:
                    // The zone and user-dependent cases throw when the object they need is null,
                    // before any sample is read; the other cases accept nulls.
                    if (zones == null) throw new ArgumentNullException("zones should not be null for attribute");
                    double heartRate = manager.GetSampleValueWithValidation(SydenorAttribute.HeartRate, out support);
                    // NaN when the sample is missing or the user has no zone of that type;
                    // otherwise the zone that contains the reading.
                    return double.IsNaN(heartRate) || !zones.HasZone(ZoneType.HeartRate)
                        ? double.NaN
                        : zones.GetZone(ZoneType.HeartRate).GetZone(heartRate);

                case UiSydenorAttribute.Cadence:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Cadence, out support);

                case UiSydenorAttribute.Speed:
                    // Speed is not read from any sample here; it is always NaN and unsupported.
                    support = false;
                    return double.NaN;

                case UiSydenorAttribute.Power:
                    return manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);

                case UiSydenorAttribute.PowerZone:
                    if (zones == null) throw new ArgumentNullException("zones should not be null for attribute");
                    double power = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    return double.IsNaN(power) || !zones.HasZone(ZoneType.Power)
                        ? double.NaN
                        : zones.GetZone(ZoneType.Power).GetZone(power);

                case UiSydenorAttribute.Ftp:
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    double ftpPower = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // Percentage of userData.Ftp: a power of 250 against an Ftp of 200 gives
                    // 100*250/200 = 125. An Ftp of zero or less yields NaN instead of dividing.
                    return double.IsNaN(ftpPower) || userData.Ftp <= 0
                        ? double.NaN
                        : 100 * ftpPower / userData.Ftp;

                case UiSydenorAttribute.WKG:
                    if (userData == null) throw new ArgumentNullException("userData should not be null for attribute");
                    double wPower = manager.GetSampleValueWithValidation(SydenorAttribute.Power, out support);
                    // Power divided by userData.Weight, for example 300 / 75 = 4; a weight of zero
                    // or less gives NaN.
                    return double.IsNaN(wPower) || userData.Weight <= 0
                        ? double.NaN
                        : wPower / userData.Weight;

                default:
                    // Any attribute not listed above throws.
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
