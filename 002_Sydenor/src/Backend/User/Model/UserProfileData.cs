/*
 * Models the user data exchanged with the server: the profile, training zones grouped by type, and
 * the builder for profile changes. JsonStringEnumConverter reads and writes the enums in these
 * models as names, not numbers. Zones are looked up by value through each zone's AbsMax. The
 * builder's Done decides whether a change is sent at all.
 */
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
                // This uses the UTC date, so near midnight the age can change a few hours before
                // or after the local date does.
                var today = DateTime.UtcNow.Date;
                var age = today.Year - BirthDate.Value.Year;
                // One is subtracted when this year's birthday is still ahead. Example: born 24
                // years ago on the day after today's day and month, age is first 24, but the birth
                // date is later than today minus 24 years, so the result is 23. On the birthday
                // itself the result is 24.
                return BirthDate.Value.Date > today.AddYears(-age) ? age - 1 : age;
            }
        }
    }

    public class UserZoneItem : IUserZoneItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public double PercentMin { get; set; }
        public double PercentMax { get; set; }
        public double AbsMin { get; set; }
        public double AbsMax { get; set; }
    }

    /// <summary>
    /// A user's zones of one kind, in ascending order.
    /// </summary>
    public class UserZoneItemsContainer : IUserZoneItemsContainer
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ZoneType Type { get; set; }

        /// <summary>
        /// Items starts empty, so Count and GetZone do not hit a null array when the JSON has no
        /// items.
        /// </summary>
        public UserZoneItem[] Items { get; set; } = new UserZoneItem[0];

        IUserZoneItem[] IUserZoneItemsContainer.Items => Items;

        public int Count => Items.Length;

        /// <summary>
        /// The zones' upper bounds.
        /// </summary>
        public List<int> GetZoneItemsValue() => Items.Select(i => (int)Math.Round(i.AbsMax)).ToList();

        /// <summary>
        /// The index of the zone that holds value; below the first zone the first, above the last
        /// zone the last.
        /// </summary>
        public int GetZone(double value)
        {
            // AbsMax is an exclusive upper bound. With maxima 100, 150 and 200, value 120 gives 1,
            // value 100 also gives 1, and value 50 gives 0.
            var index = Array.FindIndex(Items, i => value < i.AbsMax);
            // No match means the value is at or above the last maximum, so 250 gives 2 in the
            // example. An empty list gives 0, not -1.
            return index < 0 ? Math.Max(0, Count - 1) : index;
        }
    }

    public class UserZonesContainer : IUserZonesContainer
    {
        public UserZoneItemsContainer[] Zones { get; set; } = new UserZoneItemsContainer[0];

        IUserZoneItemsContainer[] IUserZonesContainer.Zones => Zones;

        /// <summary>
        /// Returns the first container of that type, even one with no items, or null when the type
        /// is absent.
        /// </summary>
        public IUserZoneItemsContainer GetZone(ZoneType type) => Zones.FirstOrDefault(z => z.Type == type);

        /// <summary>
        /// Unlike GetZone, this requires the container to hold at least one item.
        /// </summary>
        public bool HasZone(ZoneType type) => Zones.Any(z => z.Type == type && z.Count > 0);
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

        /// <summary>
        /// Passing null clears the field again, so it is left out of the body and no longer counts
        /// for Done.
        /// </summary>
        public UserProfileUpdateContractBuilder WithFtp(double? ftp) { Ftp = ftp; return this; }
        public UserProfileUpdateContractBuilder WithWeight(double? weight) { Weight = weight; return this; }
        public UserProfileUpdateContractBuilder WithGender(UserGender? gender) { Gender = gender; return this; }
        public UserProfileUpdateContractBuilder WithLanguage(string lang) { LanguageCode = lang; return this; }
        public UserProfileUpdateContractBuilder WithUnitSystem(UnitSystem? unitSystem) { UnitSystem = unitSystem; return this; }

        public bool Done() => Ftp != null || Weight != null || Gender != null || LanguageCode != null || UnitSystem != null;
    }
}
