/*
 * Set up from the device's public key bytes, then encrypts and decrypts payloads.
 */
namespace Sydenor.Backend.Device.Ble.Zwift.Crypto
{
    public interface IZwiftCrypto
    {
        void Initialise(byte[] devicePublicKeyBytes);

        byte[] Encrypt(byte[] data);

        byte[] Decrypt(byte[] counterArray, byte[] payload);
    }
}
