
/*
 * Scan advertisement data with signal strength, which can be merged with newer data and turned
 * into DeviceInfo.
 */
namespace Sydenor.Backend.Device.Scan
{
    public interface IAdvertisementInfo
    {
        int Rssi { get; }

        IAdvertisementInfo Merge(IAdvertisementInfo newInfo);

        DeviceInfo CreateDeviceInfo();
    }
}
