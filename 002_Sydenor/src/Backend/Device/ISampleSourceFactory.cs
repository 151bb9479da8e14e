/*
 * Declares how an empty bike device set is created, and how a sample source is created from stored
 * device data and its adapter.
 */
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Device
{
    public interface ISampleSourceFactory
    {
        BikeDeviceSet CreateEmptyBikeSet();

        ISampleSource CreateSource(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter);
    }
}
