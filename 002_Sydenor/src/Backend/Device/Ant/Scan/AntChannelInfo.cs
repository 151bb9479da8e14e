/*
 * Scan record for an ANT+ device, holding its channel id, signal strength, source types and name,
 * and turning them into a DeviceInfo on the ANT interface whose address is the channel id as text,
 * so channel 12345 gets address "12345".
 */
using Sydenor.Backend.Device.Scan;

namespace Sydenor.Backend.Device.Ant.Scan
{
    /// <summary>
    /// An ANT+ device heard on a channel; the channel id keys it.
    /// </summary>
    public class AntChannelInfo : IAdvertisementInfo
    {
        public AntChannelInfo(int channelId, int rssi, DeviceSourceType sourceTypes, string name)
        {
            ChannelId = channelId;
            Rssi = rssi;
            SourceTypes = sourceTypes;
            Name = name;
        }

        public int ChannelId { get; }

        public int Rssi { get; }

        public DeviceSourceType SourceTypes { get; }

        public string Name { get; }

        /// <summary>
        /// A newer record replaces this one whole, with no field merging; a null newInfo keeps this
        /// one.
        /// </summary>
        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo) => newInfo ?? this;

        public DeviceInfo CreateDeviceInfo() =>
            new DeviceInfo.DeviceInfoBuilder(ChannelId.ToString(), ConnectionInterface.ANT)
                .WithName(Name)
                .WithSourceTypes(SourceTypes)
                .Build();
    }
}
