using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PeldaRia.Utils
{
    public static class EncoderUtils
    {
        /// <summary>
        /// Decodes base64, then unpacks the gzip data to UTF-8 text; null stays null.
        /// </summary>
        public static string FromBase64GzipString(string base64)
        {
            if (base64 == null)
            {
                return null;
            }

            using var input = new MemoryStream(Convert.FromBase64String(base64));
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Packs the UTF-8 text with gzip, then encodes it as base64.
        /// </summary>
        public static string ToBase64GzipString(this string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }

            return Convert.ToBase64String(output.ToArray());
        }
    }
}
