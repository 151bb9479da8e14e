/*
 * Key strings such as mac-address and ble-service-uuids; INetServiceInfo.TxtRecord is a string
 * dictionary they can index.
 */
namespace Sydenor.Backend.Network.Zeroconf
{
    public static class ZeroConfConstants
    {
        public const string MacAddressKey = "mac-address";
        public const string SerialNumberKey = "serial-number";

        public const string ServiceUuidsKey = "ble-service-uuids";
        public const string ManufacturerDataKey = "manufacturer-data";
    }
}
