/*
 * Derives a short, stable slug for a user's collection of a given type by hashing the uid, the
 * type and a fixed salt with SHA-256.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.ContentProvider.Collection
{
    public static class ContentCollectionUtils
    {
        private const string Salt = "u5gRa";
        
        public static string GetCollectionSlug(string firebaseUid, string collectionType)
        {
            var key = $"{firebaseUid}-{collectionType}-{Salt}";
            var hash = GetHash(key);
            // The hash is 64 uppercase hex characters. Keeping the first 12 and lowercasing them
            // gives a 12-character slug that is the same for the same inputs.
            return hash.Substring(0, 12).ToLower();
        }

        private static string GetHash(string? input)
        {
            using var hashAlgorithm = SHA256.Create();
            var byteArray = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(input!));
            var sBuilder = new StringBuilder();

            foreach (var t in byteArray)
            {
                sBuilder.Append(t.ToString("X2"));
            }

            return sBuilder.ToString();
        }
    }
}
