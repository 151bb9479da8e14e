/*
 * Decodes a Zwift device-information reply, marked by a leading 0x3c byte, and extracts the gear
 * ratio. Unlike the other values here, its response code depends on the content. The code stays
 * UnexpectedResult unless the reply has information id 0x208 and at least one reply data value.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Zwift.Characteristics
{
    public class GearRatioCharacteristicValue : BaseCharacteristicValue
    {
        public double GearRatio { get; }

        private readonly CommandResponseCode result = CommandResponseCode.UnexpectedResult;

        public GearRatioCharacteristicValue(byte[] data) : base(BleApi.Characteristics.ZwiftTx, data)
        {
            if (data is { Length: < 1 })
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data[0] != 0x3c)
            {
                throw new ArgumentException(
                    $"Unexpected data flag value. First data item should be {0x3c}, {data[0]} found.");
            }

            var deviceInformation = ProtoBuffer.DeviceInformation.Parser.ParseFrom(data.Skip(1).ToArray());

            // Null-conditional access lets a reply without SubContent or Content fall through,
            // leaving GearRatio at 0.
            var dataInfo = deviceInformation?.SubContent?.Content?.ReplyData;
            if (dataInfo is { Count: > 0 } && deviceInformation is { InformationId: 0x208 })
            {
                uint gearValue = deviceInformation.SubContent.Content.ReplyData.FirstOrDefault();
                // The first reply value is divided by 10000, so a raw 34000 yields a ratio of 3.4.
                GearRatio = gearValue / 10000.0;
                result = CommandResponseCode.Success;
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => result;
    }
}
