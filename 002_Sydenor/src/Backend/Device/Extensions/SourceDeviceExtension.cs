/*
 * Converts each device under a source into its info data, drops duplicates using DeviceInfoData's
 * equality, and returns the result as a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Extensions
{
    public static class SourceDeviceExtension
    {
        public static List<DeviceInfoData> SourceDevicesData(this ISourceDevice source)
        {
            var deviceInfos =
                (from device in source.SourceDevices select device.DeviceInfo.ToData())
                .Distinct();

            return deviceInfos.ToList();
        }
    }
}
