/*
 * Declares the read-only description a sensor exposes, combining identity and capabilities with
 * hardware details and its BLE layout. Unlike DeviceInfo, it also carries a CommandType for the
 * supported commands and a PnP ID, and it exposes its collections as read-only types.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// A sensor's identity and hardware data as the activity upload reports it.
    /// </summary>
    public interface IDeviceInfo
    {
        string Address { get; }
        string Name { get; }
        IReadOnlyList<SydenorAttribute> SupportedAttributes { get; }
        ConnectionInterface Interface { get; }
        DeviceSourceType SupportedSourceTypes { get; }
        CommandType SupportedCommands { get; }
        int? BatteryLevel { get; }
        string Manufacturer { get; }
        byte[] ManufacturerData { get; }
        string ModelNumber { get; }
        string SerialNumber { get; }
        string HwRevision { get; }
        string SwRevision { get; }
        string FwRevision { get; }
        string Location { get; }
        IReadOnlyList<int> PnPId { get; }
        IReadOnlyList<string> BleServices { get; }
        IReadOnlyDictionary<string, List<string>> BleCharacteristics { get; }
    }
}
