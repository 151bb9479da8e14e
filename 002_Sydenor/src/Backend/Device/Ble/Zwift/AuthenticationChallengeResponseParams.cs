/*
 * Holds a caller-supplied byte array and returns that same reference unchanged as the payload.
 */
namespace Sydenor.Backend.Device.Ble.Zwift {
    public class AuthenticationChallengeResponseParams : BaseParams {
        private readonly byte[] rawData;

        public AuthenticationChallengeResponseParams(byte[] data) {
            rawData = data;
        }

        protected override byte[] GenerateBytes() {
            return rawData;
        }
    }
}
