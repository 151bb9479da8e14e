/*
 * Turns the flag-valued DeviceSourceType into analytics strings and into the attribute each single
 * source type requires. ToSingleValueList splits a combined value into its set named values, and
 * the analytics methods map each one through ToSingleAnalyticsValue. ToAnalyticsValue joins the
 * mapped strings with commas and keeps empty entries. ToAnalyticsValueList drops empty entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using PeldaRia.Utils;

namespace Sydenor.UI.Device
{
    public static class DeviceSourceTypeExtension
    {
        internal const string DeviceSourceTypeCyclingCadenceGaName = "cycling-cadence";
        internal const string DeviceSourceTypeHeartRateGaName = "heart-rate";
        internal const string DeviceSourceTypeCyclingPowerGaName = "cycling-power";
        internal const string DeviceSourceTypeCyclingSpeedToPowerGaName = "cycling-speed-to-power";
        internal const string DeviceSourceTypeCyclingControllableGaName = "cycling-controllable";
        internal const string DeviceSourceTypeRemoteControlName = "remote-control";

        /// <summary>
        /// Example: CyclingCadence | HeartRate gives "cycling-cadence,heart-rate", in the order
        /// returned by GetValues. A flag without a mapping adds an empty entry between commas.
        /// </summary>
        internal static string ToAnalyticsValue(this DeviceSourceType thiz) =>
            string.Join(",", thiz.ToSingleValueList().Select(st => st.ToSingleAnalyticsValue()));

        /// <summary>
        /// Zero is excluded because HasFlag(0) is true for every value. Any named value whose bits
        /// are all set matches, so composite members would be listed too.
        /// </summary>
        internal static IEnumerable<DeviceSourceType> ToSingleValueList(this DeviceSourceType thiz) =>
            EnumUtils<DeviceSourceType>.GetValues()
                .Where(eValue => thiz.HasFlag(eValue) && eValue != 0).ToList();

        internal static IEnumerable<string> ToAnalyticsValueList(this DeviceSourceType value) =>
            value.ToSingleValueList().Select(st => st.ToSingleAnalyticsValue()).Where(s => !string.IsNullOrEmpty(s))
                 .ToList();

        /// <summary>
        /// Only single named types map to a string; everything else, including combinations, gives
        /// string.Empty.
        /// </summary>
        internal static string ToSingleAnalyticsValue(this DeviceSourceType type) =>
            type switch {
                DeviceSourceType.CyclingCadence => DeviceSourceTypeCyclingCadenceGaName,
                DeviceSourceType.HeartRate => DeviceSourceTypeHeartRateGaName,
                DeviceSourceType.CyclingPower => DeviceSourceTypeCyclingPowerGaName,
                DeviceSourceType.CyclingSpeedToPower => DeviceSourceTypeCyclingSpeedToPowerGaName,
                DeviceSourceType.CyclingControllable => DeviceSourceTypeCyclingControllableGaName,
                DeviceSourceType.RemoteControl => DeviceSourceTypeRemoteControlName,
                _ => string.Empty
            };

        /// <summary>
        /// Only single source types are accepted. Any other value, including combinations and zero,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static SydenorAttribute RequiredAttribute(this DeviceSourceType type)
        {
            return type switch {
                DeviceSourceType.CyclingPower => SydenorAttribute.Power,
                DeviceSourceType.CyclingSpeedToPower => SydenorAttribute.Speed,
                DeviceSourceType.HeartRate => SydenorAttribute.HeartRate,
                DeviceSourceType.CyclingCadence => SydenorAttribute.Cadence,
                DeviceSourceType.CyclingControllable => SydenorAttribute.None,
                DeviceSourceType.RemoteControl => SydenorAttribute.None,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, default)
            };
        }
    }
}
