/*
 * Decodes a Zwift Click keypad notification into two flags that are true when the plus or minus
 * button reports On. The notification is a 0x37 marker byte followed by a protobuf
 * ClickKeyPadStatus.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift.Characteristics
{
    public class ClickStateCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        public bool PlusButtonPressed { get; }
        public bool MinusButtonPressed { get; }

        public ClickStateCharacteristicValue(byte[] data) : base(BleApi.Characteristics.ZwiftTx, data)
        {
            // Arrays shorter than 2 bytes are rejected, so at least one protobuf byte follows the
            // marker.
            if (data is { Length: < 2 })
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data[0] != 0x37)
            {
                throw new ArgumentException(
                    $"Unexpected data flag value. First data item should be {0x37}, {data[0]} found.");
            }

            // Skip(1) drops the marker byte, so only the protobuf body reaches the parser.
            var clickKeyPadStatus = ClickKeyPadStatus.Parser.ParseFrom(data.Skip(1).ToArray());

            PlusButtonPressed = clickKeyPadStatus.ButtonPlus == PlayButtonStatus.On;
            MinusButtonPressed = clickKeyPadStatus.ButtonMinus == PlayButtonStatus.On;
        }
    }
}
