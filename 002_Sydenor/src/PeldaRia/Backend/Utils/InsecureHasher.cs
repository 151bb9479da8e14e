using System.Security.Cryptography;
using System.Text;
using PeldaRia.Utils;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// A fast hash (MD5) to tell contents apart; not for anything secret.
    /// </summary>
    public static class InsecureHasher
    {
        public static byte[] Hash(byte[] data) => MD5.HashData(data);

        /// <summary>
        /// The hash of the text's UTF-8 bytes, in hexadecimal.
        /// </summary>
        public static string HashUtf8(string text) => StringUtils.BytesToString(Hash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
    }
}
