/*
 * Turns a network service announcement into the advertisement form the BLE scan code uses, and
 * then into a DeviceInfo. The constructor reads the MAC address, the service UUID list and hex
 * manufacturer data from the TXT record. The INetService overload adds the resolved ip:port
 * address. Merge carries resolved values forward when a later announcement lacks them.
 * CreateDeviceInfo keys the device by MAC address and stores ip:port as its physical address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Network.Zeroconf;

namespace Sydenor.Backend.Device.WahooFtnp.Model
{
    /// <summary>
    /// A trainer announced on the local network. Its TXT record carries the MAC address, which keys
    /// the device, and the BLE services it offers; once resolved, its IP and port are known and it
    /// can be connected.
    /// </summary>
    public class WftnpAdvertisementInfo : IBleServiceAdvertisementInfo
    {
        public WftnpAdvertisementInfo(INetServiceInfo serviceInfo)
        {
            Info = serviceInfo ?? throw new ArgumentNullException(nameof(serviceInfo));
            // A missing TXT record is read as empty, so every value below takes its fallback.
            var txt = serviceInfo.TxtRecord ?? new Dictionary<string, string>();
            // Without a MAC entry, the service name keys the device instead.
            MacAddress = txt.GetValueOrDefault(ZeroConfConstants.MacAddressKey) ?? serviceInfo.Name;
            // Splits the comma list, trims each item and drops any item that is not a valid GUID.
            // A list with one malformed entry therefore keeps only the valid UUIDs.
            Services = (txt.GetValueOrDefault(ZeroConfConstants.ServiceUuidsKey) ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Guid.TryParse(s.Trim(), out var id) ? id : (Guid?)null)
                .Where(id => id != null).Select(id => id.Value).ToList();
            ManufactureData = ParseHex(txt.GetValueOrDefault(ZeroConfConstants.ManufacturerDataKey));
        }

        public WftnpAdvertisementInfo(INetService service) : this(service.Info)
        {
            // An unresolved service has no IP, which leaves Address null and the trainer not
            // connectible. The port is used only together with the IP.
            Address = service.IpAddress != null ? $"{service.IpAddress}:{service.Port}" : null;
        }

        public INetServiceInfo Info { get; }

        public string MacAddress { get; }

        /// <summary>
        /// IP and port, once the service is resolved.
        /// </summary>
        public string Address { get; private set; }

        public bool Connectible => Address != null;

        /// <summary>
        /// Always 0; network trainers have no signal reading here.
        /// </summary>
        public int Rssi => 0;

        public IReadOnlyList<Guid> Services { get; private set; }

        public string AdvName => Info.Name;

        public byte[] ManufactureData { get; private set; }

        /// <summary>
        /// Updates and returns the newer info itself, not a copy. It keeps its own values and takes
        /// this info's address, services and manufacturer data only where it has none. Any other
        /// kind of advertisement is ignored, and this info is returned unchanged.
        /// </summary>
        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo)
        {
            if (newInfo is not WftnpAdvertisementInfo info)
            {
                return this;
            }

            info.Address ??= Address;
            // Services fall back when the list is empty, not when it is null, because the
            // constructor always produces a list.
            info.Services = info.Services.Count > 0 ? info.Services : Services;
            info.ManufactureData ??= ManufactureData;
            return info;
        }

        public DeviceInfo CreateDeviceInfo()
        {
            // Attributes and source types are derived from this advertisement by the shared BLE
            // helper.
            var (attributes, sourceTypes) = Ble.BleDeviceInfoHelper.ExtractAttributesAndSources(this);
            return new DeviceInfo.DeviceInfoBuilder(MacAddress, ConnectionInterface.WFTNP)
                .WithName(AdvName)
                .WithPhysicalAddress(Address)
                .WithAttributes(attributes)
                .WithSourceTypes(sourceTypes)
                .WithManufacturerData(ManufactureData)
                .WithBleServices(Services)
                .Build();
        }

        private static byte[] ParseHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return null;
            }

            try
            {
                // Hyphens and spaces are removed first, so 0A-1B and 0A 1B both parse to the same
                // two bytes. An odd number of digits or any other character raises FormatException
                // and gives null.
                return Convert.FromHexString(hex.Replace("-", string.Empty).Replace(" ", string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
