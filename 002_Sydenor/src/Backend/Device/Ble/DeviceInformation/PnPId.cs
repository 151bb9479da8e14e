using System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    /// <summary>
    /// The PnP ID characteristic (0x2A50): the vendor id source (1: Bluetooth SIG, 2: USB), the
    /// vendor, the product and its version.
    /// </summary>
    public readonly struct PnPId
    {
        public PnPId(byte vendorIdSource, ushort vendorId, ushort productId, ushort productVersion)
        {
            VendorIdSource = vendorIdSource;
            VendorId = vendorId;
            ProductId = productId;
            ProductVersion = productVersion;
        }

        public byte VendorIdSource { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }
        public ushort ProductVersion { get; }

        public List<int> ToList() => new() { VendorIdSource, VendorId, ProductId, ProductVersion };
    }
}
