/*
 * Holds one rider's result within a route split. Fields with a JSON name come from the response;
 * the rest are filled in code, by the splits operation or by UpdateRiderInfo for a matching
 * Firebase uid.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.Detail
{
    public class UserSplitResultData
    {
        [JsonPropertyName("firebaseUID")] public string FirebaseUid;
        [JsonPropertyName("position")] public int Position;
        [JsonPropertyName("splittime")] public System.TimeSpan Time;
        [JsonPropertyName("time")] public long TimeMilliseconds;
        [JsonPropertyName("avatar")] public string UserAvatarUrl;
        public UserGender Gender;
        public string NameShort;
        public string NameLong;
        public string TeamName;
        [JsonPropertyName("username")] public string UserName;
        [JsonPropertyName("usercountryid")] public string CountryCode;
        public int CareerLevelIndex;
    }
}
