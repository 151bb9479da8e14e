/*
 * Maps a segment effort from the BFF into a read-only model: its type, its time and the rider who
 * set it. The rider's name, profile image, gender, FTP and weight are copied once in the
 * constructor. The avatar setup starts as a default one and may be replaced later.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// A recorded ride of a segment (best, friend's, own record…) that a segment rider replays.
    /// </summary>
    public class RouteSegmentEffort
    {
        public RouteSegmentEffort(RouteSegmentEffortContractData data)
        {
            // Type is assigned straight from the contract, so the contract and model types must
            // match.
            Type = data.Type;
            TimeInSeconds = data.TimeInSeconds;
            Rider = new EffortRider(data);
        }

        public RouteSegmentEffortType Type { get; }
        public double TimeInSeconds { get; }
        public EffortRider Rider { get; }
        /// <summary>
        /// Starts as a fresh default setup, so it is never null unless a caller sets null.
        /// </summary>
        public UserAvatarSetup AvatarSetup { get; set; } = new UserAvatarSetup();

        public class EffortRider
        {
            /// <summary>
            /// Internal, so riders are built only from an effort's contract.
            /// </summary>
            internal EffortRider(RouteSegmentEffortContractData data)
            {
                Username = data.UserName;
                ProfileImageUrl = data.ProfileImageUrl;
                // Only the exact lowercase "female" gives Female; any other text, including null
                // or "Female", gives Male.
                Gender = data.Gender == "female" ? UserGender.Female : UserGender.Male;
                Ftp = data.Ftp;
                Weight = data.Weight;
            }

            public string Username { get; }
            public string ProfileImageUrl { get; }
            public UserGender Gender { get; }
            public double Ftp { get; }
            public double Weight { get; }
        }
    }
}
