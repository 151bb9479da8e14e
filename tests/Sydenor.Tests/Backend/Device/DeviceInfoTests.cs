/*
 * Checks DeviceInfo.Merge, which combines two scan reports about one peripheral address. The later
 * report has no name, attributes or manufacturer data, so the merged info must take those from the
 * older report and combine the source-type flags of both. The merged info is then turned into data
 * by ToData and rebuilt through the builder to show that address, interface and source types
 * survive.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble.HwInterface;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    public class DeviceInfoTests
    {
        [Fact]
        public void MergingScanReportsKeepsWhatOnlyTheOlderReportKnew()
        {
            var first = new DeviceInfo.DeviceInfoBuilder(new BlePeripheralInfo("AA:BB", "KICKR 1234"))
                .WithSourceTypes(DeviceSourceType.CyclingPower)
                .WithAttributes(new List<SydenorAttribute> { SydenorAttribute.Power })
                .WithManufacturerData(new byte[] { 1, 2 })
                .Build();
            var later = new DeviceInfo.DeviceInfoBuilder(new BlePeripheralInfo("AA:BB", null))
                .WithSourceTypes(DeviceSourceType.CyclingControllable)
                .Build();

            var merged = DeviceInfo.Merge(first, later);
            Assert.Equal("KICKR 1234", merged.Name);
            // Source types are flags: CyclingPower from the first report and CyclingControllable
            // from the later one are OR-ed together, not replaced.
            Assert.Equal(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingControllable, merged.SupportedSourceTypes);
            Assert.Contains(SydenorAttribute.Power, merged.SupportedAttributes);
            Assert.Equal(new byte[] { 1, 2 }, merged.ManufacturerData);
            // With no older report, Merge returns the later report object itself.
            Assert.Same(later, DeviceInfo.Merge(null, later));

            // stored and made again, the device keeps its address and abilities
            var again = new DeviceInfo.DeviceInfoBuilder(merged.ToData()).Build();
            Assert.Equal("AA:BB", again.Address);
            Assert.Equal(ConnectionInterface.BLE, again.Interface);
            Assert.Equal(merged.SupportedSourceTypes, again.SupportedSourceTypes);
        }
    }
}
