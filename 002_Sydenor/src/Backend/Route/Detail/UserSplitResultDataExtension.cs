/*
 * Copies a rider's profile onto a split result, taking either an IRider or a RiderInfo. Both
 * overloads leave the result untouched when the rider is null or its Firebase uid differs, and
 * they return the same instance so the call can be chained.
 */
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Route.Detail
{
    public static class UserSplitResultDataExtension
    {
        public static UserSplitResultData UpdateRiderInfo(this UserSplitResultData thiz, IRider riderInfo)
        {
            // Because riders are matched by uid, callers can offer any rider, and only one whose
            // uid equals the result's is written.
            if (riderInfo == null || thiz.FirebaseUid != riderInfo.FirebaseUid)
            {
                return thiz;
            }

            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = riderInfo.Gender;
            thiz.UserName = riderInfo.Username;
            thiz.NameShort = riderInfo.NameShort;
            thiz.NameLong = riderInfo.NameLong;
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            thiz.CareerLevelIndex = riderInfo.CareerLevelIndex;
            return thiz;
        }

        public static UserSplitResultData UpdateRiderInfo(this UserSplitResultData thiz, RiderInfo riderInfo)
        {
            if (riderInfo == null || thiz.FirebaseUid != riderInfo.FirebaseUid)
            {
                return thiz;
            }

            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            // RiderInfo's gender is converted with ToUserGender, and the two names below are built
            // from username, first and last name instead of being copied.
            thiz.Gender = riderInfo.Gender.ToUserGender();
            thiz.UserName = riderInfo.Username;
            thiz.NameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, riderInfo.Username, riderInfo.Firstname, riderInfo.Lastname);
            thiz.NameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, riderInfo.Username, riderInfo.Firstname, riderInfo.Lastname);
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            thiz.CareerLevelIndex = riderInfo.CareerLevelIndex;
            return thiz;
        }
    }
}
