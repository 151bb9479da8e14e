/*
 * Immutable copy of the creator's user name, Firebase uid and profile image URL, with an equality
 * check that ignores letter case.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Content.Model
{
    public class CreatedByViewModel
    {
        public string UserName { get; }

        public string FirebaseUid { get; }

        public string ProfileImageUrl { get; }

        public CreatedByViewModel(CreatedByContractData container)
        {
            // A null contract throws at construction, so no instance exists without contract data
            // to copy from.
            if (container == null)
            {
                throw new ArgumentNullException($"{nameof(CreatedByViewModel)} cannot be created because container is null.");
            }

            UserName = container.UserName;
            FirebaseUid = container.FirebaseUid;
            ProfileImageUrl = container.ProfileImageUrl;
        }
        
        /// <summary>
        /// All three strings compare ordinally ignoring case, so "abc" and "ABC" match; two nulls
        /// in the same field also compare equal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is CreatedByViewModel other &&
            string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase) && 
            string.Equals(FirebaseUid, other.FirebaseUid, StringComparison.OrdinalIgnoreCase) && 
            string.Equals(ProfileImageUrl, other.ProfileImageUrl, StringComparison.OrdinalIgnoreCase);
        
        public override int GetHashCode()
        {
            // Hashes the upper-invariant form of each string so that values equal under the
            // case-insensitive Equals produce the same hash; null fields are added as null.
            unchecked
            {
                var hashCode = new HashCode();
                hashCode.Add(UserName?.ToUpperInvariant());
                hashCode.Add(FirebaseUid?.ToUpperInvariant());
                hashCode.Add(ProfileImageUrl?.ToUpperInvariant());
                return hashCode.ToHashCode();
            }
        }
    }
}
