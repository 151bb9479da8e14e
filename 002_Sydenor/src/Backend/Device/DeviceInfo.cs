/*
 * Holds everything known about one device and combines its sources. A builder fills it from an
 * address and interface, from a BLE peripheral, or from stored DeviceInfoData. Merge folds a newer
 * sighting into an existing one, and ToData produces the stored form. Equality and hashing use
 * only Address, so two infos for the same address compare equal whatever else differs. The private
 * constructor leaves the builder and Merge as the only sources of instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// What is known of a device: from its advertisement while scanning, and from its services once
    /// connected. The address keys it.
    /// </summary>
    public class DeviceInfo
    {
        private DeviceInfo()
        {
        }

        public string Address { get; private set; }
        public string PhysicalAddress { get; private set; }
        public string Name { get; private set; }
        public ConnectionInterface Interface { get; private set; }
        public DeviceSourceType SupportedSourceTypes { get; private set; }
        public IReadOnlyList<SydenorAttribute> SupportedAttributes { get; private set; } = Array.Empty<SydenorAttribute>();
        public byte[] ManufacturerData { get; private set; }
        public List<string> BleServices { get; private set; } = new();
        public Dictionary<string, List<string>> BleCharacteristics { get; private set; } = new();
        /// <summary>
        /// Unlike the fields above, battery level and the hardware strings can be set inside the
        /// assembly after the info is built.
        /// </summary>
        public int? BatteryLevel { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string ModelNumber { get; internal set; }
        public string SerialNumber { get; internal set; }
        public string FwRevision { get; internal set; }
        public string HwRevision { get; internal set; }
        public string SwRevision { get; internal set; }
        public string Location { get; internal set; }

        /// <summary>
        /// Copies the lists, including the inner characteristic lists, so the stored data shares
        /// none of them with this info. ManufacturerData, battery level, model, serial, revisions
        /// and location are not carried into the stored form.
        /// </summary>
        public DeviceInfoData ToData() => new()
        {
            Address = Address,
            PhysicalAddress = PhysicalAddress,
            Name = Name,
            Interface = Interface,
            SupportedSourceTypes = SupportedSourceTypes,
            SupportedAttributes = SupportedAttributes.ToList(),
            BleServices = BleServices.ToList(),
            BleCharacteristics = BleCharacteristics.ToDictionary(p => p.Key, p => p.Value.ToList()),
            Manufacturer = Manufacturer,
        };

        /// <summary>
        /// The newer info wins where it knows something; what only the older one knows is kept.
        /// </summary>
        public static DeviceInfo Merge(DeviceInfo current, DeviceInfo newInfo)
        {
            // If either side is null the other is returned as it is; two nulls give null.
            if (current == null || newInfo == null)
            {
                return newInfo ?? current;
            }

            // The clone starts from newInfo, so Address and Interface always come from the newer
            // info.
            var merged = (DeviceInfo)newInfo.MemberwiseClone();
            merged.PhysicalAddress ??= current.PhysicalAddress;
            // A new name that is null or empty falls back to the current one. The other string
            // fields fall back only when they are null.
            merged.Name = string.IsNullOrEmpty(newInfo.Name) ? current.Name : newInfo.Name;
            // Source types are OR-ed together. For example, CyclingPower from the new info and
            // HeartRate from the current info give both.
            merged.SupportedSourceTypes |= current.SupportedSourceTypes;
            // Union lists newInfo's items first, then adds the current ones it lacks, with no
            // duplicates.
            merged.SupportedAttributes = newInfo.SupportedAttributes.Union(current.SupportedAttributes).ToList();
            merged.ManufacturerData ??= current.ManufacturerData;
            merged.BleServices = newInfo.BleServices.Union(current.BleServices).ToList();
            // When both infos have the same service key, GroupBy keeps the last entry, which is
            // newInfo's because it is concatenated second. Services known to only one side keep
            // their lists.
            merged.BleCharacteristics = current.BleCharacteristics.Concat(newInfo.BleCharacteristics)
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
            merged.BatteryLevel ??= current.BatteryLevel;
            merged.Manufacturer ??= current.Manufacturer;
            merged.ModelNumber ??= current.ModelNumber;
            merged.SerialNumber ??= current.SerialNumber;
            merged.FwRevision ??= current.FwRevision;
            merged.HwRevision ??= current.HwRevision;
            merged.SwRevision ??= current.SwRevision;
            merged.Location ??= current.Location;
            return merged;
        }

        public override string ToString() => $"{Name} ({Interface} {Address})";

        public override bool Equals(object obj) => obj is DeviceInfo other && other.Address == Address;

        /// <summary>
        /// The builder rejects a null address, so every built instance has a hash code.
        /// </summary>
        public override int GetHashCode() => Address.GetHashCode();

        /// <summary>
        /// Each builder fills a single DeviceInfo, and Build returns that same instance. Calls made
        /// on the builder after Build therefore still change the built info.
        /// </summary>
        public class DeviceInfoBuilder
        {
            private readonly DeviceInfo info = new();

            public DeviceInfoBuilder(string address, ConnectionInterface connectionInterface)
            {
                info.Address = address ?? throw new ArgumentNullException(nameof(address));
                info.Interface = connectionInterface;
            }

            /// <summary>
            /// The peripheral's address becomes the key, and the interface is fixed to BLE.
            /// </summary>
            public DeviceInfoBuilder(BlePeripheralInfo periph) : this(periph.Address, ConnectionInterface.BLE)
            {
                info.Name = periph.Name;
            }

            /// <summary>
            /// Null lists in the stored data become empty lists. The characteristics dictionary is
            /// used as given rather than copied.
            /// </summary>
            public DeviceInfoBuilder(DeviceInfoData data) : this(data.Address, data.Interface)
            {
                info.PhysicalAddress = data.PhysicalAddress;
                info.Name = data.Name;
                info.SupportedSourceTypes = data.SupportedSourceTypes;
                info.SupportedAttributes = data.SupportedAttributes?.ToList() ?? new List<SydenorAttribute>();
                info.BleServices = data.BleServices?.ToList() ?? new List<string>();
                info.BleCharacteristics = data.BleCharacteristics ?? new Dictionary<string, List<string>>();
                info.Manufacturer = data.Manufacturer;
            }

            public DeviceInfoBuilder WithName(string name)
            {
                info.Name = name;
                return this;
            }

            public DeviceInfoBuilder WithPhysicalAddress(string physicalAddress)
            {
                info.PhysicalAddress = physicalAddress;
                return this;
            }

            public DeviceInfoBuilder WithAttributes(IReadOnlyList<SydenorAttribute> attributes)
            {
                // Duplicates are dropped, and null becomes an empty list.
                info.SupportedAttributes = attributes?.Distinct().ToList() ?? new List<SydenorAttribute>();
                return this;
            }

            public DeviceInfoBuilder WithSourceTypes(DeviceSourceType sourceTypes)
            {
                info.SupportedSourceTypes = sourceTypes;
                return this;
            }

            public DeviceInfoBuilder WithManufacturerData(byte[] data)
            {
                info.ManufacturerData = data;
                return this;
            }

            public DeviceInfoBuilder WithBleServices(IEnumerable<Guid> services)
            {
                // Service UUIDs are kept as strings in Guid.ToString's default lowercase
                // hyphenated form, replacing any list set before.
                info.BleServices = services.Select(s => s.ToString()).ToList();
                return this;
            }

            public DeviceInfoBuilder WithBleCharacteristics(Guid service, IEnumerable<Guid> characteristics)
            {
                // Sets or replaces the entry for one service, so calling this once per service
                // builds the whole map.
                info.BleCharacteristics[service.ToString()] = characteristics.Select(c => c.ToString()).ToList();
                return this;
            }

            public DeviceInfo Build() => info;
        }
    }
}
