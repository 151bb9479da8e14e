/*
 * Defines the serializable sections of an activity package. The root object carries two ids and
 * holds attributes, route, workout, event, avatar, user, sensors, laps, pauses, teleport usages
 * and the recorded series. Every class is a bag of settable properties with no behaviour, and the
 * sections nest as properties and lists. Any section may be left null, since nothing here requires
 * a value.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Activity.Model.Upload
{
    /// <summary>
    /// The activity package sent to the signed upload link and kept on disk until it is sent.
    /// </summary>
    [Serializable]
    public class ActivityUploadData : IActivityData
    {
        public Guid SessionId { get; set; }
        public Guid LocalId { get; set; }
        public ActivityAttributesUploadData Attributes { get; set; }
        public ActivityRouteUploadData Route { get; set; }
        public ActivityWorkoutUploadData Workout { get; set; }
        public ActivityEventUploadData Event { get; set; }
        public ActivityAvatarUploadData Avatar { get; set; }
        public ActivityUserUploadData User { get; set; }
        public ActivitySensorsUploadData Sensors { get; set; }
        public List<ActivityLapUploadData> Laps { get; set; }
        public List<ActivityPausesUploadData> Pauses { get; set; }
        /// <summary>
        /// Maps each attribute to its recorded series. The read-only interface types let holders of
        /// the package read the series but not change them through this property.
        /// </summary>
        public IReadOnlyDictionary<SydenorAttribute, IReadOnlyList<double>> Timeseries { get; set; }
        public List<ActivityTeleportUsagesUploadData> TeleportUsages { get; set; }
        public ValvoLiaAthleteUploadData ValvoLiaAthlete { get; set; }
    }

    [Serializable]
    public class ActivityAttributesUploadData
    {
        public string Title { get; set; }
        public ActivityPhase Phase { get; set; }
        public int Experience { get; set; }
        /// <summary>
        /// StartDateUtc is meant to be in UTC, and HourOffset is stored beside it as a separate
        /// whole number of hours.
        /// </summary>
        public DateTime StartDateUtc { get; set; }
        public double ElapsedTimeSeconds { get; set; }
        public int HourOffset { get; set; }
        public bool RecoveredActivityAfterError { get; set; }
    }

    [Serializable]
    public class ActivityRouteUploadData
    {
        public string Id { get; set; }
        /// <summary>
        /// Nullable, so a missing last position is kept apart from a position of zero meters.
        /// </summary>
        public double? LastPositionMeters { get; set; }
        /// <summary>
        /// Nearby riders are recorded only by their Firebase uid, and segment passes only by id
        /// plus an elapsed-time summary.
        /// </summary>
        public List<ActivityNearbyRiderUploadData> NearbyRiders { get; set; }
        public List<ActivitySegmentsPassesUploadData> SegmentsPasses { get; set; }
    }

    [Serializable]
    public class ActivityNearbyRiderUploadData
    {
        public string FirebaseUid { get; set; }
    }

    [Serializable]
    public class ActivitySegmentsPassesUploadData
    {
        public string Id { get; set; }
        public ActivitySegmentSummariesUploadData Summaries { get; set; }
    }

    [Serializable]
    public class ActivitySegmentSummariesUploadData
    {
        public double ElapsedTimeSeconds { get; set; }
    }

    /// <summary>
    /// Carries the same Ftp and last-completed-segment index as ActivityWorkoutFtpTestResultData,
    /// without the workout type.
    /// </summary>
    [Serializable]
    public class ActivityFtpTestResultUploadData
    {
        public int Ftp { get; set; }
        public int LastCompletedTestSegmentIndex { get; set; }
    }

    [Serializable]
    public class ActivityEventUploadData
    {
        public string Id { get; set; }
        /// <summary>
        /// Unlike the root SessionId, which is a Guid, this one is a plain string.
        /// </summary>
        public string SessionId { get; set; }
        public ActivityTrainingType Type { get; set; }
        /// <summary>
        /// Nullable, so an absent finish time is not confused with zero seconds.
        /// </summary>
        public double? FinishTimeSeconds { get; set; }
    }

    [Serializable]
    public class ActivityAvatarUploadData
    {
        public string FrameId { get; set; }
        public string WheelsId { get; set; }
    }

    [Serializable]
    public class ActivityPowerUploadData
    {
        /// <summary>
        /// FTP is a double here, while the FTP test result keeps an int. FtpSource is a plain
        /// string instead of an enum.
        /// </summary>
        public double Ftp { get; set; }
        public string FtpSource { get; set; }
        /// <summary>
        /// Zone thresholds are keyed by string with one integer per zone. The heart-rate section
        /// below uses the same shape.
        /// </summary>
        public Dictionary<string, int> ZonesThresholds { get; set; }
    }

    [Serializable]
    public class ActivityHeartRateZonesUploadData
    {
        /// <summary>
        /// Nullable, so an unknown maximum heart rate stays distinct from zero.
        /// </summary>
        public double? Max { get; set; }
        public Dictionary<string, int> ZonesThresholds { get; set; }
    }

    [Serializable]
    public class ActivityLocationUploadData
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    [Serializable]
    public class ActivitySensorsUploadData
    {
        /// <summary>
        /// Sources names devices by string for each role (cadence, resistance, heart rate, power,
        /// remote), while Devices holds each device's full record. One device can appear under
        /// several roles.
        /// </summary>
        public ActivitySourcesUploadData Sources { get; set; }
        public List<ActivityDeviceUploadData> Devices { get; set; }
        /// <summary>
        /// Records whether power was derived from speed, matching the speed-to-power flag of the
        /// sensor snapshot.
        /// </summary>
        public bool SpeedToPower { get; set; }
    }

    [Serializable]
    public class ActivitySourcesUploadData
    {
        public List<string> Cadence { get; set; }
        public List<string> Resistance { get; set; }
        public List<string> HeartRate { get; set; }
        public List<string> Power { get; set; }
        public List<string> RemoteController { get; set; }
    }

    [Serializable]
    public class ActivityDeviceUploadData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<SydenorAttribute> Attributes { get; set; }
        public string Protocol { get; set; }
        public bool IsTrainer { get; set; }
        /// <summary>
        /// Nullable, so a device that reports no battery level stays distinct from 0 percent.
        /// </summary>
        public int? BatteryPercentage { get; set; }
        public ActivityManufacturerUploadData Manufacturer { get; set; }
        public string Model { get; set; }
        public string Serial { get; set; }
        public ActivityRevisionUploadData Revision { get; set; }
        public string Location { get; set; }
        public ActivityBluetoothUploadData Bluetooth { get; set; }
        /// <summary>
        /// The source type and command type are stored as enum values, not as strings.
        /// </summary>
        public DeviceSourceType SupportedSourceType { get; set; }
        public CommandType SupportedCommandType { get; set; }
    }

    [Serializable]
    public class ActivityManufacturerUploadData
    {
        public string Name { get; set; }
        /// <summary>
        /// Raw manufacturer bytes, kept as they are without interpretation.
        /// </summary>
        public byte[] Metadata { get; set; }
    }

    [Serializable]
    public class ActivityRevisionUploadData
    {
        public string Hardware { get; set; }
        public string Software { get; set; }
        public string Firmware { get; set; }
    }

    [Serializable]
    public class ActivityBluetoothUploadData
    {
        /// <summary>
        /// Plug-and-play identifier values, stored as a list of ints.
        /// </summary>
        public List<int> PnpId { get; set; }
        public List<string> Services { get; set; }
        /// <summary>
        /// Maps each string key to an array of strings.
        /// </summary>
        public Dictionary<string, string[]> Characteristics { get; set; }
    }

    [Serializable]
    public class ActivityLapUploadData
    {
        public string Name { get; set; }
        /// <summary>
        /// The three FromStart fields are totals counted from the activity start. The other three
        /// are the lap's own elapsed time, moving time and distance.
        /// </summary>
        public double ElapsedTimeSecondsFromStart { get; set; }
        public double MovingTimeSecondsFromStart { get; set; }
        public double DistanceMetersFromStart { get; set; }
        public double ElapsedTimeSeconds { get; set; }
        public double MovingTimeSeconds { get; set; }
        public double DistanceMeters { get; set; }
    }

    [Serializable]
    public class ActivityPausesUploadData
    {
        public double ElapsedTimeSecondsFromStart { get; set; }
        public double MovingTimeSecondsFromStart { get; set; }
        /// <summary>
        /// The pause's length is kept only as elapsed seconds, placed on both the elapsed and the
        /// moving clock by the FromStart fields.
        /// </summary>
        public double ElapsedTimeSeconds { get; set; }
    }

    [Serializable]
    public class ActivityTeleportUsagesUploadData
    {
        public double ElapsedTimeSecondsFromStart { get; set; }
        public double MovingTimeSecondsFromStart { get; set; }
        /// <summary>
        /// The distances before and after the jump are both stored, so the length of the jump is
        /// their difference.
        /// </summary>
        public double BeforeJumpDistanceMeters { get; set; }
        public double AfterJumpDistanceMeters { get; set; }
    }
}
