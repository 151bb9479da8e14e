/*
 * Holds what one BLE advertisement reported: peripheral, RSSI, connectability, service UUIDs and
 * manufacturer data. A later advertisement from the same peripheral can be merged in to build up
 * information across packets. Merge returns a new instance and leaves both inputs unchanged.
 * CreateDeviceInfo passes the object to BleDeviceInfoHelper to build device info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public class BleAdvertisementInfo : IBleServiceAdvertisementInfo
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        /// <summary>
        /// Stored by reference from the constructor, and exposed unchanged through Services. Null
        /// means no service list was given.
        /// </summary>
        private readonly List<Guid> services;
        
        public BlePeripheralInfo Peripheral { get; }

        public bool Connectible { get; }

        public byte[] ManufactureData { get; }

        public int Rssi { get; }

        public BleAdvertisementInfo(BlePeripheralInfo peripheral, int rssi, bool connectible, List<Guid> services, byte[] manufactureData)
        {
            Peripheral = peripheral;
            Rssi = rssi;
            Connectible = connectible;
            this.services = services;
            this.ManufactureData = manufactureData;
        }

        public DeviceInfo CreateDeviceInfo()
        {
            return BleDeviceInfoHelper.CreateFromAdvInfo(this);
        }

        public IReadOnlyList<Guid> Services => this.services;

        public string AdvName => Peripheral?.Name;

        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo)
        {
            // A null argument or one of another advertisement type returns this instance
            // unchanged. The type mismatch is logged only when BLE adapter debugging is on. A
            // different peripheral throws.
            if (newInfo == null)
            {
                return this;
            }

            var x = newInfo as BleAdvertisementInfo;
            if (x == null)
            {
                if (Debug)
                {
                    Log.Debug("Wrong type of adv info, should be: {ExpectedType}, is: {CurrentType}",
                        nameof(BleAdvertisementInfo), newInfo.GetType().Name);    
                }
                return this;
            }

            if (!Peripheral.Equals(x.Peripheral))
            {
                throw new InvalidOperationException("To be able to merge BleAdvertisementInfo, both object must have same Peripheral property");
            }

            // The result is connectible if either advertisement was.
            var connectible = Connectible || x.Connectible;
            
            List<Guid> serv = this.services;
            if (x.services != null)
            {
                // Union drops duplicates and keeps this instance's order first, so [A,B] merged
                // with [B,C] gives [A,B,C]. If either list is null, the other is used.
                serv = this.services == null ? x.services : this.services.Union(x.services).ToList();
            }
            
            // The newer manufacturer data wins unless it is null.
            var manufact = x.ManufactureData ?? this.ManufactureData;
            
            // RSSI always comes from the newer advertisement. The peripheral is taken from it too,
            // and was checked equal above.
            return new BleAdvertisementInfo(x.Peripheral, newInfo.Rssi, connectible, serv, manufact);
        }

        /// <summary>
        /// A null current returns newInfo as is. Otherwise the cast succeeds, because the instance
        /// Merge returns either this or a new BleAdvertisementInfo.
        /// </summary>
        public static BleAdvertisementInfo Merge(BleAdvertisementInfo current, BleAdvertisementInfo newInfo)
        {
            if (current == null)
            {
                return newInfo;
            }

            return (BleAdvertisementInfo) current.Merge(newInfo);
        }

        public override string ToString()
        {
            // Null manufacturer data adds an empty string after the final comma.
            return $"Connectible: {Connectible}" +
                   $", rssi: {Rssi}" +
                   ", " + (Services != null ? string.Join(",", Services) : "<null>") + 
                   ", " + ManufactureData?.ToHexString();
        }
    }
}
