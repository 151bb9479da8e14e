using System.Security.Cryptography;
using PeldaRia.Logging;

namespace PeldaRia.Utils.Security
{
    /// <summary>
    /// Decodes the app's encoded strings. This build holds no key, so every decoding fails.
    /// </summary>
    public static class SimpleCryptor
    {
        public static string DecryptAscii(string encoded)
        {
            SydenorLogger.GetLogger(typeof(SimpleCryptor)).Error("Cannot decrypt a value of {Length} characters: no key", encoded?.Length ?? 0);
            throw new CryptographicException("no key");
        }
    }
}
