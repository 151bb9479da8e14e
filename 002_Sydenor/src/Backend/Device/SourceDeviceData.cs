/*
 * Serializable description of a sample source: a type tag plus device info entries. From copies
 * both from a live source, replacing the default empty list.
 */
using System;
using System.Collections.Generic;
using NodaTime;

namespace Sydenor.Backend.Device
{
    [Serializable]
    public class SourceDeviceData
    {
        public SourceDeviceType Type;
        public List<DeviceInfoData> Devices = new List<DeviceInfoData>();

        public static SourceDeviceData From(ISourceDevice source)
        {
            return new SourceDeviceData
            {
                Devices = source.ToSourceDevicesData(),
                Type = source.Type
            };
        }
    }
}
