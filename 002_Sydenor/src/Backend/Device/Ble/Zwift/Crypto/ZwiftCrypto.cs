using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Zwift.Crypto
{
    /// <summary>
    /// Helps the users of this class establish the BLE encryption protocol for a Zwift device.
    ///
    /// First the session needs to be initialised with a call to <see cref="Initialise"/>.
    ///
    /// After initialisation we can call <see cref="Encrypt"/> and <see cref="Decrypt"/> to encrypt and decrypt data.
    /// </summary>
    public class ZwiftCrypto : IZwiftCrypto
    {
        // Services
        private readonly ILocalKeyProvider localKeyProvider;
        private readonly AesEngine aesEngine;

        // State
        private byte[] encryptionKeyBytes;
        /// <summary>
        /// Holds the 4 bytes after the key in the HKDF output. They form the first half of every
        /// 8-byte CCM nonce.
        /// </summary>
        private byte[] ivBytes;
        /// <summary>
        /// Holds the number for the next Encrypt call. Each encrypted message takes the current
        /// value and then bumps it, so no two messages in one session share a nonce.
        /// </summary>
        private int counter;

        public ZwiftCrypto(ILocalKeyProvider localKeyProvider)
        {
            this.localKeyProvider = localKeyProvider ?? throw new ArgumentNullException(nameof(localKeyProvider));

            aesEngine = new AesEngine();
        }

        /// <summary>
        /// Initialises the session respecting the Zwift protocol.
        /// </summary>
        /// <param name="devicePublicKeyBytes">The public key of the external device with witch we will communicate.</param>
        public void Initialise(byte[] devicePublicKeyBytes)
        {
            // The HKDF output must be at least 36 bytes long: 32 for the AES-256 key and then 4
            // for the nonce prefix.
            var hmacBytes = GenerateHmacKeyDerivationFunctionBytes(devicePublicKeyBytes);

            encryptionKeyBytes = hmacBytes.Take(32).ToArray();
            ivBytes = hmacBytes.Skip(32).Take(4).ToArray();
        }

        /// <summary>
        /// Encrypt a byte array respecting the Zwift protocol.
        /// </summary>
        /// <param name="data">The data that is going to be encrypted.</param>
        /// <returns>The encrypted data as a byte array. First 4 bytes represents the counter (to be used in the decryption of the data) and the rest is the encrypted data.</returns>
        public byte[] Encrypt(byte[] data)
        {
            if (encryptionKeyBytes == null || ivBytes == null)
            {
                throw new InvalidOperationException("Not initialised");
            }

            // The number goes out before it is incremented. The first message carries counter 0
            // and the next carries 1.
            var currentCounter = counter;
            counter++;

            var nonceBytes = CreateNonce(ivBytes, currentCounter);
            var encryptedBytes = EncryptDecrypt(true, nonceBytes, data);
            // The counter is prefixed in big-endian order so the receiver can rebuild the nonce.
            // For counter 5 the prefix is 00 00 00 05.
            return CreateCounterBytes(currentCounter).Concat(encryptedBytes).ToArray();
        }

        /// <summary>
        /// Decrypts a byte array respecting the Zwift protocol.
        /// </summary>
        /// <param name="counterArray">The 4 byte array to be used to decrypt the data.</param>
        /// <param name="payload">The encrypted data that is going to be decrypted.</param>
        /// <returns>The decrypted data as a byte array.</returns>
        /// <exception cref="InvalidOperationException">Not initialised</exception>
        /// <exception cref="ArgumentException">Counter array must be 4 bytes long.</exception>
        public byte[] Decrypt(byte[] counterArray, byte[] payload)
        {
            if (encryptionKeyBytes == null || ivBytes == null)
            {
                throw new InvalidOperationException("Not initialised");
            }

            if (counterArray == null)
            {
                throw new ArgumentNullException(nameof(counterArray));
            }

            if (counterArray.Length != 4)
            {
                throw new ArgumentException("Counter array must be 4 bytes long.", nameof(counterArray));
            }

            if (counterArray.IsNullOrEmpty())
            {
                throw new ArgumentException("Counter array must not be empty.", nameof(counterArray));
            }

            // The nonce is built as iv followed by the sender's 4 counter bytes, exactly as they
            // arrived. This mirrors CreateNonce on the encrypting side.
            var nonceBytes = ivBytes.Concat(counterArray).ToArray();
            return EncryptDecrypt(false, nonceBytes, payload);
        }

        /// <summary>
        /// Uses standard encryption techniques to encrypt a nonce into a byte array or decrypt it given a base data nonce and nonce.
        /// </summary>
        /// <param name="encrypt">Indicates that we will encrypt or decrypt.</param>
        /// <param name="nonceBytes">The nonce bytes. In AES type CCM, this nonce bytes are a combination of the 4 iv bytes taken from the hmac and the following 4 bytes of the session nonce.</param>
        /// <param name="data">Data to be encrypted or decrypted. If encrypting, data should be the raw data. If decrypting, data should be the encrypted data.</param>
        /// <returns>The encrypted or decrypted data as a byte array.</returns>
        private byte[] EncryptDecrypt(bool encrypt, byte[] nonceBytes, byte[] data)
        {
            // The second argument is the MAC size in bits. 32 gives a 4-byte tag, which is
            // appended to the output on encrypt and checked on decrypt.
            var parameters = new AeadParameters(new KeyParameter(encryptionKeyBytes), 32, nonceBytes);

            // A new CCM wrapper is built for each call because each call uses a different nonce.
            // The AES engine is shared and re-initialised by Init.
            var aesBlockCipher = new CcmBlockCipher(aesEngine);
            aesBlockCipher.Init(encrypt, parameters);

            var outputBytes = new byte[aesBlockCipher.GetOutputSize(data.Length)];
            aesBlockCipher.ProcessBytes(data, 0, data.Length, outputBytes, 0);

            // DoFinal does the actual CCM work and writes or verifies the tag. If the tag does not
            // match while decrypting, it throws.
            aesBlockCipher.DoFinal(outputBytes, 0);

            return outputBytes;
        }

        /// <summary>
        /// Follows the Zwift protocol to generate the HMAC bytes from the local public and private keys and the remote public key.
        /// </summary>
        /// <param name="devicePublicKeyBytes">The remote public key bytes.</param>
        /// <returns>The HMAC secret bytes.</returns>
        private byte[] GenerateHmacKeyDerivationFunctionBytes(byte[] devicePublicKeyBytes)
        {
            // Make a public key out of the additional input
            var devicePublicKey = EncryptionUtils.GeneratePublicKey(devicePublicKeyBytes,
                localKeyProvider.GetPublicKey().Parameters);

            // Then caluclate a shared secret
            var tempBytes =
                EncryptionUtils.GenerateSharedSecretBytes(localKeyProvider.GetPrivateKey(), devicePublicKey);

            // The order of the HKDF info bytes is the device's public key first, then the local
            // one. Swapping them derives a different key.
            var concatBytes = EncryptionUtils.PublicKeyToByteArray(devicePublicKey)
                .Concat(localKeyProvider.GetPublicKeyBytes()).ToArray();

            // and generate the HKDF
            return EncryptionUtils.GenerateHkdfBytes(tempBytes, concatBytes);
        }

        /// <summary>
        /// Create a nonce byte array using the iv and the message counter.
        /// </summary>
        /// <param name="iv">The iv bytes.</param>
        /// <param name="messageCounter">The message counter.</param>
        /// <returns>Nonce byte array</returns>
        private static byte[] CreateNonce(byte[] iv, int messageCounter)
        {
            return iv.Concat(CreateCounterBytes(messageCounter)).ToArray();
        }

        /// <summary>
        /// Create a byte array using the counter value and making sure the order of bytes is correct.
        /// </summary>
        /// <param name="messageCounter">The message counter count bytes.</param>
        /// <returns>Counter byte array</returns>
        private static byte[] CreateCounterBytes(int messageCounter)
        {
            // BitConverter uses the host's byte order. The reverse makes the bytes big-endian on
            // little-endian machines. For 258 the result is 00 00 01 02.
            var countBytes = BitConverter.GetBytes(messageCounter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(countBytes);
            }

            return countBytes;
        }
    }
}
