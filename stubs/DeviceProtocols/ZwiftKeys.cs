// Stand-in for the Zwift device's key exchange: the curve, key encoding and key derivation are not in the program, so no key is made or derived.
using System;
using Org.BouncyCastle.Crypto.Parameters;

namespace Sydenor.Backend.Device.Ble.Zwift.Crypto
{
    public interface ILocalKeyProvider
    {
        ECPublicKeyParameters GetPublicKey();
        ECPrivateKeyParameters GetPrivateKey();
        byte[] GetPublicKeyBytes();
    }

    public sealed class LocalKeyProvider : ILocalKeyProvider
    {
        public ECPublicKeyParameters GetPublicKey() => throw EncryptionUtils.NotInProgram();
        public ECPrivateKeyParameters GetPrivateKey() => throw EncryptionUtils.NotInProgram();
        public byte[] GetPublicKeyBytes() => throw EncryptionUtils.NotInProgram();
    }

    public static class EncryptionUtils
    {
        public static ECPublicKeyParameters GeneratePublicKey(byte[] publicKeyBytes, ECDomainParameters domain) => throw NotInProgram();
        public static byte[] GenerateSharedSecretBytes(ECPrivateKeyParameters privateKey, ECPublicKeyParameters publicKey) => throw NotInProgram();
        public static byte[] PublicKeyToByteArray(ECPublicKeyParameters publicKey) => throw NotInProgram();
        public static byte[] GenerateHkdfBytes(byte[] secret, byte[] info) => throw NotInProgram();

        internal static NotSupportedException NotInProgram() => new("Zwift key exchange is not in the program");
    }
}
