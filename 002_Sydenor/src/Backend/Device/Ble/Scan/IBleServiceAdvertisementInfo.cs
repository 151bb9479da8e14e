using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Scan;

namespace Sydenor.Backend.Device.Ble.Scan
{
    /// <summary>
    /// A BLE advertisement as far as device recognition needs it.
    /// </summary>
    public interface IBleServiceAdvertisementInfo : IAdvertisementInfo
    {
        IReadOnlyList<Guid> Services { get; }

        string AdvName { get; }

        byte[] ManufactureData { get; }
    }
}
