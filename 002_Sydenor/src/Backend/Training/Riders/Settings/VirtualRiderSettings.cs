/*
 * Settings for replaying a recorded rider: who rode it and a time series for each attribute. The
 * factories fill in the identity from virtual partner data, or build a virtual leader from a given
 * time series.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// A recorded ride to replay: its time series (one sample a second) and who rode it.
    /// </summary>
    public class VirtualRiderSettings : ArtificialRiderSettings
    {
        public VirtualRiderType RiderType { get; set; }
        public string UserName { get; set; }
        public string FirebaseUId { get; set; }
        public UserGender Gender { get; set; }
        public string AvatarUrl { get; set; }
        public double Ftp { get; set; }
        /// <summary>
        /// A list of values for each attribute. Neither FromVirtualPartnerData factory sets this or
        /// Ftp, so the caller fills them in.
        /// </summary>
        public Dictionary<SydenorAttribute, List<double>> TimeSeries { get; set; }

        /// <summary>
        /// Both overloads copy the same identity fields and leave every other property at its
        /// default.
        /// </summary>
        public static VirtualRiderSettings FromVirtualPartnerData(VirtualPartnerData data) => new()
        {
            RiderType = data.Type,
            UserName = data.UserName,
            FirebaseUId = data.FirebaseUid,
            Gender = data.UserGender,
            AvatarUrl = data.UserAvatarUrl,
        };

        public static VirtualRiderSettings FromVirtualPartnerData(VirtualPartnerRiderDefinition data) => new()
        {
            RiderType = data.RiderType,
            UserName = data.UserName,
            FirebaseUId = data.FirebaseUid,
            Gender = data.Gender,
            AvatarUrl = data.AvatarUrl,
        };

        /// <summary>
        /// Only the type and the time series are set, so the leader has no name, uid or avatar.
        /// </summary>
        public static VirtualRiderSettings DefaultVirtualLeaderSettings(Dictionary<SydenorAttribute, List<double>> timeSeries) => new()
        {
            RiderType = VirtualRiderType.VirtualLeader,
            TimeSeries = timeSeries,
        };
    }
}
