/*
 * Groups the byte codes used by the Zwift code: advertising IDs per controller variant and the
 * manufacturer ID. It also holds message type codes, including the current-gear data ID and the
 * manufacturer-specific authentication challenge and response codes. Two-byte request and response
 * start sequences and the RideOn handshake payload are included too. The arrays are static
 * readonly, so their contents can still be changed by any code that receives them.
 */
using System.Linq;
using System.Text;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public static class ZwiftConstants {
        public const byte ClickV1AdvertisingId = 0x09;
        public const byte PlayRightAdvertisingId = 0x02;
        public const byte PlayLeftAdvertisingId = 0x03;
        public const byte RidePadRightAdvertisingId = 0x07;
        public const byte RidePadLeftAdvertisingId = 0x08;
        public const byte ClickV2RightAdvertisingId = 0x0A;
        public const byte ClickV2LeftAdvertisingId = 0x0B;
        public const short AdvertisingManufacturerId = 0x094A;

        public const byte TrainerStateMessage = 0x03;
        public const byte RideKeyPadStateMessage = 0x23;
        public const byte ControlPointCommandResponseMessage = 0x3C;
        public const byte GenericResponseMessage = 0x2A;
        public const byte HubControlCommandRequestMessage = 0x04;
        public const uint CurrentGearInfoRequestDataID = 0x00000208;
        public const byte DeviceInfoRequestMessage = 0x00;
        public const byte ClickStateMessage = 0x37;

        public const byte ManufactureSpecificMessage = 0xFF;
        public const ushort ManufactureSpecificAuthenticationChallengeMessage = 0x0003;
        public const ushort ManufactureSpecificAuthenticationResponseMessage = 0x0004;

        public static readonly byte[] RequestStartMessageData = {0x00, 0x09};
        public static readonly byte[] ResponseStartMessageData = {0x01, 0x03};
        /// <summary>
        /// The ASCII bytes of the text RideOn.
        /// </summary>
        public static readonly byte[] RideOnMessageData = Encoding.ASCII.GetBytes("RideOn");
        /// <summary>
        /// The same RideOn bytes followed by 0x02, 0x02, forming an eight-byte variant.
        /// </summary>
        public static readonly byte[] RideOnMessageEliteData = Encoding.ASCII.GetBytes("RideOn").Concat(new byte[] {0x02, 0x02}).ToArray();
    }
}
