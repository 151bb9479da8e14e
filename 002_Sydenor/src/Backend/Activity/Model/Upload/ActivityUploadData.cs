/*
 * Serializable shapes for the user, workout and ValvoLia athlete parts of an activity upload,
 * which ActivityUploadDataHelper fills from a training activity. The gender and workout type enums
 * use StringToEnumConverter for their JSON form, and the Firebase id has a fixed JSON name.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Activity.Model.Upload
{
    [System.Serializable]
    public class ActivityUserUploadData
    {
        /// <summary>
        /// The JSON key is fixed as firebaseUID, independent of the property name or any naming
        /// policy.
        /// </summary>
        [JsonPropertyName("firebaseUID")]
        public string FirebaseUid { get; set; }

        public double WeightKg { get; set; }
        public ActivityPowerUploadData Power { get; set; }
        public ActivityHeartRateZonesUploadData HeartRate { get; set; }
        public string DeviceId { get; set; }
        public string ClientVersion { get; set; }
        /// <summary>
        /// Ip and Location are not set when the user section is first built; CompleteUserLocation
        /// fills them in afterwards.
        /// </summary>
        public string Ip { get; set; }
        public int? Age { get; set; }

        [JsonConverter(typeof(StringToEnumConverter<UserGender>))]
        public UserGender Sex { get; set; }

        /// <summary>
        /// Derived in CreateUser by dividing the snapshot height by 100, so a height of 180 is
        /// stored as 1.8.
        /// </summary>
        public float HeightInMeters { get; set; }
        public ActivityLocationUploadData Location { get; set; }
    }

    [System.Serializable]
    public class ActivityWorkoutUploadData
    {
        public string Id { get; set; }

        [JsonConverter(typeof(StringToEnumConverter<WorkoutType>))]
        public WorkoutType Type { get; set; }

        public ActivityFtpTestResultUploadData FtpTestResult { get; set; }
    }
    
    [System.Serializable]
    public class ValvoLiaAthleteUploadData
    {
        public string Id { get; set; }
        public double WeightKg { get; set; }
        public int BirthYear { get; set; }

        [JsonConverter(typeof(StringToEnumConverter<UserGender>))]
        public UserGender Gender { get; set; }
    }
}
