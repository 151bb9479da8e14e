using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Something that measures: it reports each new sample and keeps the latest per attribute.
    /// </summary>
    public interface ISampleSource
    {
        event EventHandler<TrainingSample> SampleChanged;

        IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        IEnumerable<TrainingSample> CurrentValues { get; }

        TrainingSample CurrentValue(SydenorAttribute attribute);
    }

    /// <summary>
    /// Something built from devices that can be stored and made again.
    /// </summary>
    public interface ISourceDevice
    {
        SourceDeviceType Type { get; }

        DeviceSourceType SupportedSourceTypes { get; }

        IEnumerable<BaseDevice> SourceDevices { get; }

        List<DeviceInfoData> ToSourceDevicesData();
    }

    public interface IDeviceSourceTypeProvider
    {
        DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device);
    }
}
