using System;
using Sydenor.Backend.Device.Ble.Rsc;
using Sydenor.Backend.Device.Ble.Zwift;
using Sydenor.Backend.Device.Commands;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    public class CharacteristicDecodingTests
    {
        [Fact]
        public void RscMeasurementIsDecodedLittleEndianAndShortFramesAreRefused()
        {
            // flags: running; speed 0x0200 = 512/256 = 2 m/s; cadence 170 steps/min
            var value = new MeasurementValue(new byte[] { 0x04, 0x00, 0x02, 170 });
            Assert.Equal(MeasurementFlags.Running, value.Flags);
            Assert.Equal(2.0, value.Speed, 6);
            Assert.Equal(170, value.Cadence);
            Assert.Equal(CommandResponseCode.Success, value.ToDeviceCommandResponseCode());

            Assert.Throws<ArgumentException>(() => new MeasurementValue(new byte[] { 0x04, 0x00, 0x02 }));
        }

        [Fact]
        public void ZwiftDeviceTypeComesFromTheManufacturerData()
        {
            // company id 0x094A little-endian, then the type byte
            Assert.Equal(ZwiftDeviceType.ClickV2RemoteControl, ZwiftUtils.GetDeviceType(new byte[] { 0x4A, 0x09, 0x0B, 0x01 }));
            Assert.True(ZwiftUtils.RequiresEncryption(ZwiftDeviceType.ClickV2RemoteControl));
            Assert.False(ZwiftUtils.RequiresEncryption(ZwiftDeviceType.ClickV1RemoteControl));

            // other makers' data, or none: a trainer speaking the protocol, not a remote
            var trainer = ZwiftUtils.GetDeviceType(new byte[] { 0x01, 0x01, 0x0B });
            Assert.Equal(ZwiftDeviceType.Trainer, trainer);
            Assert.False(ZwiftUtils.IsRemoteControlDevice(trainer));
            Assert.False(ZwiftUtils.IsRemoteControlDevice(ZwiftUtils.GetDeviceType(null)));
            // an unknown type byte is no known remote, so the Zwift service refuses it
            Assert.False(ZwiftUtils.IsRemoteControlDevice(ZwiftUtils.GetDeviceType(new byte[] { 0x4A, 0x09, 0x55 })));
        }
    }
}
