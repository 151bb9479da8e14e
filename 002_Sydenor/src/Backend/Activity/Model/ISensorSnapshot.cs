/*
 * Read-only view of one sensor's state. It gives the address, device name, attributes and
 * connection protocol, and whether the sensor is a trainer. It also carries a battery status
 * number and strings for the device's manufacturer, model, serial number, hardware and software
 * revisions and location.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device;

namespace Sydenor.Backend.Activity.Model
{
    public interface ISensorSnapshot
    {
        string Address { get; }
        string DeviceName { get; }
        IEnumerable<SydenorAttribute> Attributes { get; }
        ConnectionInterface Protocol { get; }
        bool IsTrainer { get; }

        int BatteryStatus { get; }
        string Manufacturer { get; }
        string Model { get; }
        string SerialNumber { get; }
        string HwRevision { get; }
        string SwRevision { get; }
        string Location { get; }
    }
}
