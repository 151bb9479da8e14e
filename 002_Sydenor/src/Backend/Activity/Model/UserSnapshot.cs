/*
 * Copies the rider's profile values into get-only properties once, when the snapshot is
 * constructed. The properties have no setters, so the snapshot itself never changes after
 * construction.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Activity.Model
{
    /// <summary>
    /// The rider's profile values taken when the activity is made; later profile changes do not
    /// reach it.
    /// </summary>
    public class UserSnapshot : IUserSnapshot
    {
        /// <summary>
        /// A null rider throws a NullReferenceException on the first property read.
        /// </summary>
        public UserSnapshot(RealRider rider)
        {
            FirebaseUid = rider.FirebaseUid;
            WeightInKg = rider.Weight;
            Ftp = rider.Ftp;
            FtpSource = rider.FtpSource;
            MaxHeartRate = rider.MaxHeartRate;
            Age = rider.Age;
            Gender = rider.Gender;
            Height = rider.Height;
            // The zone containers are stored as the same references the rider holds, not as new
            // containers built here.
            PowerZones = rider.PowerZones;
            // Takes the rider's HrZones under the name HearRateZones.
            HearRateZones = rider.HrZones;
        }

        public string FirebaseUid { get; }
        public double WeightInKg { get; }
        public double Ftp { get; }
        public FtpSource FtpSource { get; }
        public double? MaxHeartRate { get; }
        public int? Age { get; }
        public UserGender Gender { get; }
        public double Height { get; }
        public IUserZoneItemsContainer PowerZones { get; }
        public IUserZoneItemsContainer HearRateZones { get; }
    }
}
