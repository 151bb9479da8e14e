/*
 * Builds fixed lists of device infos once, in the constructor, from a bike device set: one list
 * for all devices and one for each source role. A missing device set or source never leaves a list
 * null. All values are read-only afterwards, and SensorsCount simply reads the size of the
 * all-devices list.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// The devices of the bike's device set when the activity is made, by the source each feeds.
    /// </summary>
    public class SensorSetSnapshot : ISensorSetSnapshot
    {
        public SensorSetSnapshot(BikeDeviceSet deviceSet)
        {
            // A null device set or a null source reaches Infos as null and gives an empty list, so
            // every list property is set.
            AllSensors = Infos(deviceSet?.SourceDevices);
            CadenceSensors = Infos(deviceSet?.CadenceSource?.SourceDevices);
            ResistanceControlSensors = Infos(deviceSet?.ResistanceController?.SourceDevices);
            HeartRateSensors = Infos(deviceSet?.HeartRateSource?.SourceDevices);
            PowerSensors = Infos(deviceSet?.PowerSource?.SourceDevices);
            RemoteControlSensors = Infos(deviceSet?.RemoteControlSource?.SourceDevices);
            // Without a device set this falls back to false.
            UseSpeedToPowerSensor = deviceSet?.IsPowerFromSpeed ?? false;
        }

        public int SensorsCount => AllSensors.Count;
        public bool UseSpeedToPowerSensor { get; }
        public IReadOnlyList<IDeviceInfo> AllSensors { get; }
        public IReadOnlyList<IDeviceInfo> CadenceSensors { get; }
        public IReadOnlyList<IDeviceInfo> ResistanceControlSensors { get; }
        public IReadOnlyList<IDeviceInfo> HeartRateSensors { get; }
        public IReadOnlyList<IDeviceInfo> PowerSensors { get; }
        public IReadOnlyList<IDeviceInfo> RemoteControlSensors { get; }

        /// <summary>
        /// Skips devices that have no info and removes repeats using the infos' own equality. A
        /// device listed twice in one source therefore appears once, and SensorsCount counts
        /// distinct infos.
        /// </summary>
        private static IReadOnlyList<IDeviceInfo> Infos(IEnumerable<BaseDevice> devices) =>
            devices?.Select(d => d.DeviceInfo as IDeviceInfo).Where(info => info != null).Distinct().ToList() ?? new List<IDeviceInfo>();
    }
}
