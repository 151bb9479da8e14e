using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Tire;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// What is stored of the user's devices: the bike set and the simulator settings.
    /// </summary>
    [Serializable]
    public class DeviceSetData
    {
        public BikeDeviceSetData BikeDeviceSet;
        public bool SimulatorAdapterOn;
        public int SimulatorPower = 200;
        public bool SimulatorConstantPower;
    }

    /// <summary>
    /// The bike set's sources by slot, with the classic trainer and tyre used to turn speed into
    /// power.
    /// </summary>
    [Serializable]
    public class BikeDeviceSetData : SourceDeviceData
    {
        public SourceDeviceData PowerSource;
        public SourceDeviceData ResistanceControllerSource;
        public SourceDeviceData RemoteControlControllerSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;
        public ClassicTrainerData ClassicTrainer;
        public TireSizeData TireSize;

        public static BikeDeviceSetData From(BikeDeviceSet set)
        {
            return new BikeDeviceSetData
            {
                Type = set.Type,
                Devices = set.ToSourceDevicesData(),
                PowerSource = set.PowerSource?.ToData(),
                ResistanceControllerSource = set.ResistanceController?.ToData(),
                RemoteControlControllerSource = set.RemoteControlController?.ToData(),
                HeartRateSource = set.HeartRateSource?.ToData(),
                CadenceSource = set.CadenceSource?.ToData(),
                ClassicTrainer = set.ClassicTrainer != null ? ClassicTrainerParametersConvertor.ToData(set.ClassicTrainer) : null,
                TireSize = TireSizeData.From(set.TireSize),
            };
        }
    }
}
