/*
 * Captures a device's identity, hardware details and supported attributes once, at construction,
 * as read-only properties. It gives the snapshot value equality, so two snapshots with the same
 * readings compare equal and hash alike. Equals and GetHashCode cover the same twelve properties,
 * and both treat Attributes as an ordered sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.Activity.Model;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Activity.Model
{
    public class SensorSnapshot : ISensorSnapshot
    {
        public SensorSnapshot(BaseDevice device)
        {
            Address = device.DeviceInfo.Address;
            DeviceName = device.Name;
            // ToArray copies the attribute list, so later changes to the device's list do not
            // alter this snapshot.
            Attributes = device.SupportedAttributes.ToArray();
            Protocol = device.DeviceInfo.Interface;
            // Trainer status comes from the CyclingControllable flag among the device's supported
            // source types.
            IsTrainer = device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable);
            // A missing battery reading is stored as -1.
            BatteryStatus = device.DeviceHwData.Battery ?? -1;
            Manufacturer = device.DeviceInfo.Manufacturer;
            Model = device.DeviceHwData.Model;
            SerialNumber = device.DeviceHwData.Serial;
            HwRevision = device.DeviceHwData.HwRevision;
            SwRevision = device.DeviceHwData.SwRevision;
            Location = device.DeviceHwData.Location;
        }

        public string Address { get; }
        public string DeviceName { get; }
        public IEnumerable<SydenorAttribute> Attributes { get; }
        public ConnectionInterface Protocol { get; }
        public bool IsTrainer { get; }
        public int BatteryStatus { get; }
        public string Manufacturer { get; }
        public string Model { get; }
        public string SerialNumber { get; }
        public string HwRevision { get; }
        public string SwRevision { get; }
        public string Location { get; }
        
        public override bool Equals(object obj)
        {
            if (obj is not SensorSnapshot other) return false;
            
            // Attributes is compared with SequenceEqual, so the same attributes in a different
            // order make two snapshots unequal.
            return Address == other.Address &&
                   DeviceName == other.DeviceName &&
                   Attributes.SequenceEqual(other.Attributes) &&
                   Protocol == other.Protocol &&
                   IsTrainer == other.IsTrainer &&
                   BatteryStatus == other.BatteryStatus &&
                   Manufacturer == other.Manufacturer &&
                   Model == other.Model &&
                   SerialNumber == other.SerialNumber &&
                   HwRevision == other.HwRevision &&
                   SwRevision == other.SwRevision &&
                   Location == other.Location;
        }
        
        public override int GetHashCode()
        {
            // HashCode.Combine takes at most eight values, so the twelve properties are hashed in
            // two groups and the two results are combined.
            return HashCode.Combine(
                HashCode.Combine(Address, DeviceName, Protocol, IsTrainer, BatteryStatus, Manufacturer, Model),
                HashCode.Combine(SerialNumber, HwRevision, SwRevision, Location, Attributes != null ? GetSequenceHashCode(Attributes) : 0)
            );
        }
        
        private static int GetSequenceHashCode<T>(IEnumerable<T> sequence)
        {
            if (sequence == null) return 0;
            
            // Order-sensitive fold to match SequenceEqual: start at 19, then multiply by 31 and
            // add each item's hash, with null items adding 0; for item hashes a and b the result
            // is (19 * 31 + a) * 31 + b.
            return sequence.Aggregate(19, (current, item) => current * 31 + (item?.GetHashCode() ?? 0));
        }
    }
}
