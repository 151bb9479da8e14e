/*
 * Read-only friend model built once from the backend contract. It copies the plain fields and
 * converts career level, online state and gender through extension converters.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Friend.Model
{
    public class FriendData
    {
        public string UserName { get; }
        public string AvatarUrl { get; }
        public string FirebaseUid { get; }
        public FriendOnlineStateData OnlineState { get; }
        public FriendCareerLevelStateData CareerLevel { get; }
        public UserGender Gender { get; }
        public int Age { get; }
        public string CountryCode { get; }

        public FriendData(FriendContractData data)
        {
            FirebaseUid = data.FirebaseUid;
            UserName = data.UserName;
            AvatarUrl = data.AvatarUrl;
            // ToCareerLevel is called even when the contract value is null, because it checks for
            // null itself. OnlineState uses ?. instead, so a missing state also stays null.
            CareerLevel = data.CareerLevel.ToCareerLevel();
            OnlineState = data.OnlineState?.ToOnlineState();
            Gender = data.Gender.ToSydenorGender();
            Age = data.Age;
            CountryCode = data.CountryCode;
        }
    }
}
