/*
 * Collects a device's hardware details. Setters are internal, so only code in the same assembly
 * fills them, and the nullable battery and PnP id let a value that was never read stay distinct
 * from zero.
 */
using Sydenor.Backend.Device.Ble.DeviceInformation;

namespace Sydenor.Backend.Device
{
    public class DeviceHwData
    {
        public int? Battery { get; internal set; }
        public PnPId? PnPId { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string Model { get; internal set; }
        public string Serial { get; internal set; }
        public string FwRevision { get; internal set; }
        public string HwRevision { get; internal set; }
        public string SwRevision { get; internal set; }
        public string Location { get; internal set; }
    }
}
