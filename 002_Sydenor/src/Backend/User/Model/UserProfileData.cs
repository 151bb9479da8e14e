using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User.Model
{
    /// <summary>
    /// A user's profile as the server sends it.
    /// </summary>
    public class UserProfileData : IUserProfile, IPublicUserProfile
    {
        public int LegacyUserId { get; set; }
        public string FirebaseUid { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
        public string ProfileImageUrl { get; set; }
        public string CountryCode { get; set; }
        public string LanguageCode { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public UserGender Gender { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public UnitSystem UnitSystem { get; set; }
        public float Weight { get; set; }
        public double Height { get; set; }
        public int Ftp { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public FtpSource FtpSource { get; set; }
        public bool AutoEstimatedFtpMode { get; set; }
        public double? MaxHeartRate { get; set; }
        public bool IsPrivate { get; set; }
        public bool AccountSet { get; set; }
        public string Team { get; set; }
        public string UserColor { get; set; }

        /// <summary>
        /// Whole years from the birth date.
        /// </summary>
        public int? Age
        {
            get
            {
                if (BirthDate == null)
                    return null;
                var today = DateTime.UtcNow.Date;
                var age = today.Year - BirthDate.Value.Year;
                return BirthDate.Value.Date > today.AddYears(-age) ? age - 1 : age;
            }
        }
    }

    /// <summary>
    /// The upper bounds of a user's zones of one kind, ascending.
    /// </summary>
    public class UserZoneItemsContainer : IUserZoneItemsContainer
    {
        public List<int> Values { get; set; } = new List<int>();

        public List<int> GetZoneItemsValue() => Values;

        /// <summary>
        /// The index of the first zone whose upper bound is not below value; above all bounds, the
        /// last zone.
        /// </summary>
        public int GetZone(double value)
        {
            var index = Values.FindIndex(bound => value <= bound);
            return index < 0 ? Math.Max(0, Values.Count - 1) : index;
        }
    }

    public class UserZonesContainer : IUserZonesContainer
    {
        public Dictionary<ZoneType, UserZoneItemsContainer> Zones { get; set; } = new Dictionary<ZoneType, UserZoneItemsContainer>();

        public IUserZoneItemsContainer GetZone(ZoneType type) => Zones.TryGetValue(type, out var zone) ? zone : null;

        public bool HasZone(ZoneType type) => Zones.TryGetValue(type, out var zone) && zone.Values.Any();
    }

    /// <summary>
    /// The fields of a profile change; only fields given are sent. Done tells whether there is
    /// anything to send.
    /// </summary>
    public class UserProfileUpdateContractBuilder : IUserProfileUpdater
    {
        [JsonPropertyName("ftp")] public double? Ftp { get; private set; }
        [JsonPropertyName("weight")] public double? Weight { get; private set; }
        [JsonPropertyName("gender"), JsonConverter(typeof(JsonStringEnumConverter))] public UserGender? Gender { get; private set; }
        [JsonPropertyName("languageCode")] public string LanguageCode { get; private set; }
        [JsonPropertyName("unitSystem"), JsonConverter(typeof(JsonStringEnumConverter))] public UnitSystem? UnitSystem { get; private set; }

        public UserProfileUpdateContractBuilder WithFtp(double? ftp) { Ftp = ftp; return this; }
        public UserProfileUpdateContractBuilder WithWeight(double? weight) { Weight = weight; return this; }
        public UserProfileUpdateContractBuilder WithGender(UserGender? gender) { Gender = gender; return this; }
        public UserProfileUpdateContractBuilder WithLanguage(string lang) { LanguageCode = lang; return this; }
        public UserProfileUpdateContractBuilder WithUnitSystem(UnitSystem? unitSystem) { UnitSystem = unitSystem; return this; }

        public bool Done() => Ftp != null || Weight != null || Gender != null || LanguageCode != null || UnitSystem != null;
    }
}
