/*
 * Holds the virtual partners listed for a route and the data needed to ride against one.
 * VirtualPartnerData is built from a server contract entry and is identified only by ActivityId.
 * VirtualPartnerRiderDefinition joins such an entry with that activity's details and converts its
 * time series and avatar parts into the app's own types.
 */
using System;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public class VirtualPartnerData : IEquatable<VirtualPartnerData>
    {
        public string ActivityId { get; set; } //identifies the virtual partners
        public string UserName { get; set; }
        public UserGender UserGender { get; set; }
        public string UserAvatarUrl { get; set; }
        public TimeSpan Duration { get; set; }
        public float AveragePowerPerKg { get; set; }
        public VirtualRiderType Type { get; set; }
        public string FirebaseUid { get; set; }  //identifies the user
        public bool? IsFriend { get; set; }

        /// <summary>
        /// Chosen in the virtual partner lists (screen state, not sent by the server).
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// The rider's FTP in watts; the partner data from the server does not carry it, so it
        /// stays 0 unless set.
        /// </summary>
        public double UserFtp { get; set; }

        /// <summary>
        /// Copies the contract fields, turning Duration seconds into a TimeSpan and the average
        /// watts per kilogram into a float. With a null container nothing is set, not even Type,
        /// which then keeps its default instead of the argument.
        /// </summary>
        public VirtualPartnerData(VirtualPartnerContractData container, 
            VirtualRiderType type = VirtualRiderType.AnotherPerson)
        {
            if (container is not null)
            {
                ActivityId = container.ActivityId;
                UserName = container.Username;
                UserAvatarUrl = container.ProfileImageUrl;
                Duration = TimeSpan.FromSeconds(container.Duration);
                AveragePowerPerKg = (float)container.AvgWkg;
                FirebaseUid = container.FirebaseUID;
                IsFriend = container.IsFriend;
                Type = type;
            }
        }

        public VirtualPartnerData()
        {
        }

        /// <summary>
        /// Hash and equality both rest on ActivityId alone, so two entries for the same activity
        /// are equal even when Selected or other fields differ. A null ActivityId hashes to 0 and
        /// equals another null.
        /// </summary>
        public override int GetHashCode()
        {
            return ActivityId?.GetHashCode() ?? 0;
        }

        public bool Equals(VirtualPartnerData other)
        {
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || string.Equals(ActivityId, other.ActivityId);
        }
    }

    /// <summary>
    /// this class contains all the data needed for a VirtualPartnerRider
    /// </summary>
    public class VirtualPartnerRiderDefinition
    {
        public double Ftp { get; }
        public double Weight { get; }
        public VirtualRiderType RiderType { get; }
        public UserGender Gender { get; }
        public string AvatarUrl { get; }
        public string UserName { get; }
        public string FirebaseUid { get; }
        public UserAvatarSetup AvatarSetup { get; }
        public System.Collections.Generic.Dictionary<SydenorAttribute, System.Collections.Generic.List<double>> TimeSeries { get; }

        /// <summary>
        /// Identity, name and avatar URL come from the list entry, while FTP and weight come from
        /// the activity data, not from vpData.UserFtp. Missing avatar parts give an empty part
        /// list.
        /// </summary>
        public VirtualPartnerRiderDefinition(VirtualPartnerData vpData, VirtualPartnerActivityContractData activityData)
        {
            RiderType = vpData.Type;
            UserName = vpData.UserName;
            Gender = vpData.UserGender;
            AvatarUrl = vpData.UserAvatarUrl;
            FirebaseUid = vpData.FirebaseUid;
            TimeSeries = Backend.Training.Riders.VirtualPartner.VirtualPartnerManager.ConvertToSydenorAttributeDictionary(activityData.Timeseries);
            Ftp = activityData.Ftp;
            Weight = activityData.Weight;
            AvatarSetup = new UserAvatarSetup
            {
                Parts = activityData.AvatarParts?.Select(p => p.ToAvatarPart())?.ToList() ?? new()
            };
        }
    }
}
