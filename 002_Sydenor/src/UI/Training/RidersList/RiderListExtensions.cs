/*
 * Builds RiderWrapper rows for the riders list from either a live route rider or a recorded split
 * result. Both overloads use double.MinValue to mark a value that is missing. A live rider has no
 * finish time, and a split result has no speed or power. RiderListViewItem.SetRider tests these
 * fields against double.MinValue to hide the finish flag or print "-".
 */
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.RidersList
{
    public static class RiderListExtensions
    {
        /// <summary>
        /// Power and speed are read once, as current attribute values, so the wrapper is a snapshot
        /// that must be rebuilt to show newer values.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this IRouteRider rider)
        {
            return new RiderWrapper
            {
                Rider = rider,
                RiderId = rider.Id,
                FirebaseUid = rider.FirebaseUid,
                AvatarUrl = rider.AvatarUrl,
                UserColor = rider.UserColor,
                TeamName = rider.Team,
                CountryCode = rider.CountryCode,
                NameShort = rider.NameShort,
                NameLong = rider.NameLong,
                Power = rider.GetCurrentValue(SydenorAttribute.Power),
                Speed = rider.GetCurrentValue(SydenorAttribute.Speed),
                FTP = rider.Ftp,
                Weight = rider.Weight,
                RouteDistance = rider.RouteDistance,
                FinishTime = double.MinValue,
                Gender = rider.Gender
            };
        }
        
        /// <summary>
        /// Rider, RiderId, FirebaseUid, UserColor and Weight keep their defaults here. Every split
        /// row gets the whole route length as its distance, and only position 1 is marked as the
        /// leader.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this UserSplitResultData splitResultData,
            double routeLength)
        {
            return new RiderWrapper
            {
                AvatarUrl = splitResultData.UserAvatarUrl,
                TeamName = splitResultData.TeamName,
                CountryCode = splitResultData.CountryCode,
                NameShort = splitResultData.NameShort,
                NameLong = splitResultData.NameLong,
                FinishTime = splitResultData.Time.TotalSeconds,
                RouteDistance = routeLength,
                Speed = double.MinValue,
                Power = double.MinValue,
                IsLeader = splitResultData.Position == 1,
                Gender = splitResultData.Gender
            };
        }
    }
}
