/*
 * Plain data holder for a test rider's profile: name, gender, weight, country, avatar, career
 * level and an optional offset that may stay null.
 */
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderConfigData
    {
        public string UserName;
        public User.UserGender Gender;
        public double Weight;
        public string CountryCode;
        public string AvatarUrl;
        public int CareerLevel;
        public UserAvatarSetup AvatarSetup;
        public double? Offset;
    }
}
