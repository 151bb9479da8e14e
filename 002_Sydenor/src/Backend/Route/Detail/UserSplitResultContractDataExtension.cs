using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Route.Detail
{
    /// <summary>
    /// Refreshes display data on a split result from the matching rider. The result is changed in
    /// place and returned.
    /// </summary>
    public static class UserSplitResultContractDataExtension
    {
        public static UserSplitResultContractData UpdateRiderInfo(this UserSplitResultContractData thiz, IRider riderInfo)
        {
            // The update is applied only when the Firebase uid matches; otherwise the result is
            // returned unchanged.
            if (riderInfo == null || thiz.FirebaseUid != riderInfo.FirebaseUid) return thiz;
            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = (int)riderInfo.Gender;
            thiz.UserName = riderInfo.Username;
            thiz.NameShort = riderInfo.NameShort;
            thiz.NameLong = riderInfo.NameLong;
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            thiz.CareerLevelIndex = riderInfo.CareerLevelIndex;
            return thiz;
        }
        
        /// <summary>
        /// This overload builds the short and long names from the raw name parts, because RiderInfo
        /// carries no formatted names.
        /// </summary>
        public static UserSplitResultContractData UpdateRiderInfo(this UserSplitResultContractData thiz, RiderInfo riderInfo)
        {
            if (riderInfo == null || thiz.FirebaseUid != riderInfo.FirebaseUid) return thiz;
            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = (int)riderInfo.Gender.ToUserGender();
            thiz.UserName = riderInfo.Username;
            thiz.NameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, riderInfo.Username, riderInfo.Firstname, riderInfo.Lastname);
            thiz.NameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, riderInfo.Username, riderInfo.Firstname, riderInfo.Lastname);
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            // The explicit cast is needed because the career level index here has a type that is
            // not int.
            thiz.CareerLevelIndex = (int) riderInfo.CareerLevelIndex;
            return thiz;
        }
    }
}
