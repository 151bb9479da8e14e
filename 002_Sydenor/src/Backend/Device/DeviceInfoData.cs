/*
 * Gives the serializable form of a device's identity. DeviceInfo.ToData produces it, and the
 * builder's DeviceInfoData constructor turns it back into a DeviceInfo. Equality and hashing use
 * only Address and Interface, so two records with the same address on different interfaces are
 * distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// The stored form of a paired device, enough to create it again at the next start.
    /// </summary>
    [Serializable]
    public class DeviceInfoData : IEquatable<DeviceInfoData>
    {
        public string Address;
        public string PhysicalAddress;
        public string Name;
        public ConnectionInterface Interface;
        public DeviceSourceType SupportedSourceTypes;
        public List<SydenorAttribute> SupportedAttributes = new();
        public List<string> BleServices = new();
        public Dictionary<string, List<string>> BleCharacteristics = new();
        public string Manufacturer;

        public bool Equals(DeviceInfoData other) =>
            other != null && Address == other.Address && Interface == other.Interface;

        public override bool Equals(object obj) => Equals(obj as DeviceInfoData);

        public override int GetHashCode() => HashCode.Combine(Address, Interface);
    }
}
