/*
 * Device set for running that accepts only running speed, running cadence and heart rate sources
 * and rejects any other type. It counts as ready once a speed source is set and as complete when
 * all three are set. It maps the speed and cadence attributes to the running source types and
 * leaves the rest to the base set. RunDeviceSetData holds the stored data of each of the three
 * sources.
 */
using System;
using Sydenor.Backend.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Running set of the former running mode: speed, cadence and heart rate.
    /// </summary>
    [ObsoleteRunningMode]
    public class RunDeviceSet : BaseDeviceSet
    {
        /// <summary>
        /// Flag combination used both as SupportedSourceTypes and as the check in SetSource.
        /// </summary>
        private const DeviceSourceType RunningDeviceSet =
            DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence | DeviceSourceType.HeartRate;

        public override SourceDeviceType Type => SourceDeviceType.RunDeviceSet;

        public override bool ReadyForTraining => GetSource(DeviceSourceType.RunningSpeed) != null;

        public override DeviceSourceType SupportedSourceTypes => RunningDeviceSet;

        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            // HasFlag passes any type whose flags all lie within the three supported ones, so a
            // combined type such as RunningSpeed|HeartRate is accepted. None is rejected
            // explicitly.
            if (!RunningDeviceSet.HasFlag(type) || type == DeviceSourceType.None)
            {
                throw new ArgumentException($"Type {type} not supported by {GetType().FullName}", nameof(type));
            }

            DoSetSource(type, source);
        }

        public override bool IsDeviceSetComplete() =>
            GetSource(DeviceSourceType.RunningSpeed) != null && GetSource(DeviceSourceType.RunningCadence) != null &&
            GetSource(DeviceSourceType.HeartRate) != null;

        /// <summary>
        /// Heart rate and all other attributes fall through to the base mapping.
        /// </summary>
        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type) => type switch
        {
            SydenorAttribute.Speed => DeviceSourceType.RunningSpeed,
            SydenorAttribute.Cadence => DeviceSourceType.RunningCadence,
            _ => base.MapToSampleSourceType(type)
        };
    }

    [ObsoleteRunningMode]
    [Serializable]
    public class RunDeviceSetData : SourceDeviceData
    {
        public SourceDeviceData SpeedSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;
    }
}
