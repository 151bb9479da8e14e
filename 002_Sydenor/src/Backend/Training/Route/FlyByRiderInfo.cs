using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Route
{
    /// <summary>
    /// A rider of the session who rode near the main rider, and for how long (s). The training
    /// adds each tick the rider spends in the fly-by range.
    /// </summary>
    public class FlyByRiderInfo
    {
        public FlyByRiderInfo()
        {
        }

        public FlyByRiderInfo(IRider rider)
        {
            FirebaseUid = rider.FirebaseUid;
            Username = rider.Username;
            AvatarUrl = rider.AvatarUrl;
            CountryCode = rider.CountryCode;
            Team = rider.Team;
            Gender = rider.Gender;
            CareerLevelIndex = rider.CareerLevelIndex;
        }

        public string FirebaseUid { get; set; }
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string Team { get; set; }
        public UserGender Gender { get; set; }
        public int CareerLevelIndex { get; set; }
        public double FlyByTimeInSeconds { get; set; }

        public void Update(double updateTime, int careerLevelIndex)
        {
            FlyByTimeInSeconds += updateTime;
            CareerLevelIndex = careerLevelIndex;
        }
    }
}
