/*
 * Read-only view of a user profile covering identity, personal data, units, body metrics, FTP with
 * its source and estimation mode, heart rate, privacy, account state, team and color.
 */
using System;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User.Model
{
    public interface IUserProfile
    {
        //unity, this might not be existent legacy smart api user
        int LegacyUserId { get; }
        string FirebaseUid { get; }
        string Email { get; }
        string Username { get; }
        string FirstName { get; }
        string LastName { get; }
        /// <summary>
        /// Nullable, so a profile can have no birth date.
        /// </summary>
        DateTime? BirthDate { get; }
        string ProfileImageUrl { get; }
        string CountryCode { get; }
        string LanguageCode { get; }
        UserGender Gender { get; }
        UnitSystem UnitSystem { get; }
        float Weight { get; }
        double Height { get; }
        int Ftp { get; }
        FtpSource FtpSource { get; }
        bool AutoEstimatedFtpMode { get; }
        /// <summary>
        /// Nullable, as is Age, so callers must handle a missing value.
        /// </summary>
        double? MaxHeartRate { get; }
        bool IsPrivate { get; }
        int? Age { get; }
        bool AccountSet { get; }
        string Team { get; }
        string UserColor { get; }
    }
}
