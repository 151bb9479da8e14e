/*
 * Copies rider profile data into split results and converts split results between the contract
 * types and the app's own types. The UpdateRiderInfo overloads mutate the result in place and
 * return it, so calls can be chained with the conversions. Both overloads change nothing unless
 * the rider's FirebaseUid matches the result's. The conversion methods build new objects field by
 * field, casting gender between int and UserGender.
 */
using System.Linq;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.Detail
{
    public static class UserSplitResultContractDataExtension
    {
        /// <summary>
        /// A null rider or a different FirebaseUid returns the result untouched; otherwise the
        /// rider's own short and long names overwrite the stored ones.
        /// </summary>
        public static UserSplitResultContractData UpdateRiderInfo(this UserSplitResultContractData thiz, IRider riderInfo)
        {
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
        /// Unlike the IRider overload, this one builds the short and long names from username,
        /// first name and last name through RiderNameFormatter, and converts gender with
        /// ToUserGender before the int cast.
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
            thiz.CareerLevelIndex = riderInfo.CareerLevelIndex;
            return thiz;
        }

        /// <summary>
        /// The same result in the app's own split type, which the older split views use.
        /// </summary>
        public static UserSplitResultData ToSplitResultData(this UserSplitResultContractData thiz) => new UserSplitResultData
        {
            FirebaseUid = thiz.FirebaseUid,
            Position = thiz.Position,
            Time = thiz.Time,
            TimeMilliseconds = thiz.TimeMilliseconds,
            UserAvatarUrl = thiz.UserAvatarUrl,
            Gender = (UserGender)thiz.Gender,
            NameShort = thiz.NameShort,
            NameLong = thiz.NameLong,
            TeamName = thiz.TeamName,
            UserName = thiz.UserName,
            CountryCode = thiz.CountryCode,
            CareerLevelIndex = thiz.CareerLevelIndex,
        };

        /// <summary>
        /// Field-for-field inverse of ToSplitResultData for a single user result, so a round trip
        /// keeps every copied field. In the other direction, an int gender with no matching
        /// UserGender member still casts without error.
        /// </summary>
        public static UserSplitResultContractData ToContractData(this UserSplitResultData thiz) => new UserSplitResultContractData
        {
            FirebaseUid = thiz.FirebaseUid,
            Position = thiz.Position,
            Time = thiz.Time,
            TimeMilliseconds = thiz.TimeMilliseconds,
            UserAvatarUrl = thiz.UserAvatarUrl,
            Gender = (int)thiz.Gender,
            NameShort = thiz.NameShort,
            NameLong = thiz.NameLong,
            TeamName = thiz.TeamName,
            UserName = thiz.UserName,
            CountryCode = thiz.CountryCode,
            CareerLevelIndex = thiz.CareerLevelIndex,
        };

        /// <summary>
        /// A null UserResults list stays null instead of becoming empty; otherwise each user result
        /// is converted in its original order.
        /// </summary>
        public static RouteSplitResultData ToSplitResultData(this RouteSplitResultContractData thiz) => new RouteSplitResultData
        {
            Name = thiz.Name,
            Distance = thiz.Distance,
            UserResults = thiz.UserResults?.Select(r => r.ToSplitResultData()).ToList(),
        };
    }
}
