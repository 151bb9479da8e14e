/*
 * Caches what scanning has learned about each device, keyed by an address string. ScanDevicesCache
 * routes ANT, BLE and Wftnp advertisements, connected-device info and RSSI readings to one
 * ScanDeviceCacheItem per key, creating the item on first use. Each item merges successive
 * advertisements and keeps the latest signal strength. It builds its DeviceInfo from the merged
 * advertisement until info from a connected device arrives; after that the connected info is kept,
 * and advertisements only refresh the advertisement data and RSSI.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Device.WahooFtnp.Model;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Scan
{
    public class ScanDeviceCacheItem
    {
        /// <summary>
        /// Merged advertisement data; null until the first call to Update&lt;TInfo&gt;.
        /// </summary>
        private IAdvertisementInfo advInfo;
        /// <summary>
        /// Set by the connected-info overload and never cleared, so from then on advertisements no
        /// longer replace Info.
        /// </summary>
        private bool fromConnectedDevice;

        public DeviceInfo Info { get; private set; }
        public string Address { get; }
        public SignalStrength SignalStrength { get; private set; }
        public TimeSpan LastAdvUpdate { get; private set; }
        public TimeSpan LastDeviceInfoUpdate { get; private set; }

        public ScanDeviceCacheItem(string address)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address), "Input address info can not be null");
        }

        public TInfo Update<TInfo>(TInfo newAdvInfo, TimeSpan? timeStamp = null) where TInfo : IAdvertisementInfo
        {
            LastAdvUpdate = timeStamp ?? Clock.Now;

            // The cast back to TInfo on return throws InvalidCastException unless the merged
            // object is a TInfo, so each address is expected to receive one advertisement type.
            advInfo = advInfo == null ? newAdvInfo : advInfo.Merge(newAdvInfo);

            UpdateRssi(newAdvInfo.Rssi, LastAdvUpdate);

            // Connected info takes precedence: advertisement data and RSSI are still updated, but
            // Info and LastDeviceInfoUpdate keep their connected values.
            if (fromConnectedDevice)
            {
                return (TInfo)advInfo;
            }

            LastDeviceInfoUpdate = LastAdvUpdate;

            // The previous Info is passed to DeviceInfo.Merge together with the info derived from
            // the advertisement; on the first advertisement Info is still null.
            Info = DeviceInfo.Merge(Info, advInfo.CreateDeviceInfo());

            return (TInfo)advInfo;
        }

        public DeviceInfo Update(DeviceInfo connectedInfo, TimeSpan? timeStamp = null)
        {
            // Replaces Info outright instead of merging it.
            fromConnectedDevice = true;

            LastDeviceInfoUpdate = timeStamp ?? Clock.Now;

            return Info = connectedInfo;
        }

        public void UpdateRssi(int rssi, TimeSpan? timeStamp = null)
        {
            var newSignalStrength = new SignalStrength(rssi, timeStamp ?? Clock.Now);
            SignalStrength = newSignalStrength;
        }
    }

    public class ScanDevicesCache
    {
        /// <summary>
        /// ANT entries use the string form of the channel id, BLE entries the peripheral address
        /// and Wftnp entries the MAC address.
        /// </summary>
        private readonly Dictionary<string, ScanDeviceCacheItem> items = new Dictionary<string, ScanDeviceCacheItem>();

        public DeviceInfo GetInfo(string address)
        {
            // Returns null for an unknown address instead of creating an entry; a null address
            // throws ArgumentNullException from the dictionary.
            var item = items.GetValueOrDefault(address);
            return item?.Info;
        }

        public AntChannelInfo Update(AntChannelInfo advInfo)
        {
            var item = GetOrAdd(advInfo.ChannelId.ToString());
            return item.Update(advInfo, null);
        }

        public void ClearItems()
        {
            items.Clear();
        }

        public BleAdvertisementInfo Update(BleAdvertisementInfo advInfo)
        {
            var item = GetOrAdd(advInfo.Peripheral.Address);
            return item.Update(advInfo, null);
        }

        public WftnpAdvertisementInfo Update(WftnpAdvertisementInfo advInfo)
        {
            var item = GetOrAdd(advInfo.MacAddress);
            return item.Update(advInfo, null);
        }

        public DeviceInfo Update(DeviceInfo connectedInfo)
        {
            var item = GetOrAdd(connectedInfo.Address);
            return item.Update(connectedInfo, null);
        }

        public void UpdateRssi(string address, int rssi)
        {
            // Creates an entry if none exists, so an RSSI reading alone yields an item whose Info
            // is null.
            var item = GetOrAdd(address);
            item.UpdateRssi(rssi, null);
        }

        public ScanDeviceCacheItem Get(string address)
        {
            return items.GetValueOrDefault(address);
        }

        private ScanDeviceCacheItem GetOrAdd(string address)
        {
            if (!items.TryGetValue(address, out var item))
            {
                return Add(address);
            }

            return item;
        }

        private ScanDeviceCacheItem Add(string address)
        {
            var item = new ScanDeviceCacheItem(address);
            items.Add(address, item);
            return item;
        }
    }
}
