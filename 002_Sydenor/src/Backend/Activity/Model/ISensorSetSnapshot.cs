using System.Collections.Generic;
using Sydenor.Backend.Device;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// The sensors in use when the activity was recorded, grouped by the source they feed.
    /// </summary>
    public interface ISensorSetSnapshot
    {
        int SensorsCount { get; }
        bool UseSpeedToPowerSensor { get; }
        IReadOnlyList<IDeviceInfo> AllSensors { get; }
        IReadOnlyList<IDeviceInfo> CadenceSensors { get; }
        IReadOnlyList<IDeviceInfo> ResistanceControlSensors { get; }
        IReadOnlyList<IDeviceInfo> HeartRateSensors { get; }
        IReadOnlyList<IDeviceInfo> PowerSensors { get; }
        IReadOnlyList<IDeviceInfo> RemoteControlSensors { get; }
    }
}
