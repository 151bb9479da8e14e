/*
 * Defines the flat activity record with its user data, and the mapping that fills it from a
 * training activity. FromTrainingActivity copies most values straight across and turns the user
 * snapshot into ActivityUserData. It turns the sensor snapshot into per-sensor entries plus
 * per-source address lists, and builds laps, pauses, nearby riders and timeseries through helpers,
 * replacing missing collections with empty ones. The JsonPropertyName attributes fix the JSON
 * names, so a property can be renamed without changing the JSON, while editing an attribute
 * changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Sydenor.Backend.Activity.Model.Upload;
using Sydenor.Backend.Career;
using Sydenor.Backend.Device;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    /// <summary>
    /// The legacy activity record: one flat object, uploaded whole to the gateway. Timeseries keys
    /// are the attribute numbers as text.
    /// </summary>
    [Serializable]
    public class ActivityData : IActivityData
    {
        [JsonPropertyName("localId")] public Guid LocalId { get; set; }
        [JsonPropertyName("sessionId")] public Guid SessionId { get; set; }
        [JsonPropertyName("title")] public string Title { get; set; }
        [JsonPropertyName("type")] public ActivityTrainingType ActivityType { get; set; }
        [JsonPropertyName("phase")] public ActivityPhase Phase { get; set; }
        [JsonPropertyName("startTime")] public DateTime StartTimeUtc { get; set; }
        /// <summary>
        /// Filled with the whole-hour part of the local time zone's UTC offset at the start time; a
        /// +05:30 zone gives 5 and a -03:30 zone gives -3.
        /// </summary>
        [JsonPropertyName("hourOffset")] public int HourOffset { get; set; }
        [JsonPropertyName("elapsedTime")] public double ElapsedTime { get; set; }
        [JsonPropertyName("movingTime")] public double MovingTime { get; set; }
        [JsonPropertyName("distance")] public double Distance { get; set; }
        [JsonPropertyName("elevationGain")] public double ElevationGain { get; set; }
        /// <summary>
        /// Filled from the activity's pedalling experience after CareerHelper.RoundExperience.
        /// </summary>
        [JsonPropertyName("experience")] public int Experience { get; set; }
        [JsonPropertyName("np")] public double NormalizedPower { get; set; }
        [JsonPropertyName("tss")] public double TrainingStressScore { get; set; }
        [JsonPropertyName("if")] public double IntensityFactor { get; set; }
        [JsonPropertyName("kcal")] public double BurnedKCal { get; set; }
        [JsonPropertyName("routeId")] public int RouteId { get; set; }
        /// <summary>
        /// Nullable values from the activity pass through unchanged, keeping null where the
        /// activity has none.
        /// </summary>
        [JsonPropertyName("lastRoutePosition")] public double? LastRoutePositionMeters { get; set; }
        [JsonPropertyName("completion")] public double? CompletionPercentage { get; set; }
        /// <summary>
        /// WorkoutId and WorkoutType are taken only when IsWorkout is true. For any other activity
        /// both stay null, whatever the activity reports.
        /// </summary>
        [JsonPropertyName("workoutId")] public int? WorkoutId { get; set; }
        [JsonPropertyName("workoutType")] public WorkoutType? WorkoutType { get; set; }
        [JsonPropertyName("ftpTestResult")] public ActivityWorkoutFtpTestResultData FtpTestResult { get; set; }
        [JsonPropertyName("eventId")] public string EventId { get; set; }
        [JsonPropertyName("eventSessionId")] public string EventSessionId { get; set; }
        [JsonPropertyName("finishTime")] public double? FinishTimeSeconds { get; set; }
        [JsonPropertyName("deviceId")] public string DeviceId { get; set; }
        [JsonPropertyName("appVersion")] public string ApplicationVersion { get; set; }
        [JsonPropertyName("frameId")] public string BikeFrameId { get; set; }
        [JsonPropertyName("wheelsId")] public string BikeWheelSetId { get; set; }
        [JsonPropertyName("draftingAllowed")] public bool DraftingAllowed { get; set; }
        [JsonPropertyName("realityModified")] public bool RealityLevelModified { get; set; }
        [JsonPropertyName("routeDistanceModified")] public bool RouteDistanceModified { get; set; }
        [JsonPropertyName("groupRidePowerSaving")] public double? GroupRidePowerSavingPercentage { get; set; }
        [JsonPropertyName("simulators")] public bool UsedDeviceSimulator { get; set; }
        [JsonPropertyName("recovered")] public bool RecoveredActivityAfterError { get; set; }
        /// <summary>
        /// Null when the activity has no user snapshot.
        /// </summary>
        [JsonPropertyName("user")] public ActivityUserData User { get; set; }
        /// <summary>
        /// Null when the snapshot is missing, counts no sensor, or has a null AllSensors. Null
        /// entries in AllSensors are skipped.
        /// </summary>
        [JsonPropertyName("sensors")] public List<SensorData> Sensors { get; set; }
        /// <summary>
        /// Null under the same no-sensor rule. Speed is always an empty list, while the other
        /// sources list the addresses of the matching sensors.
        /// </summary>
        [JsonPropertyName("sources")] public SourcesData Sources { get; set; }
        /// <summary>
        /// Laps and pauses are built from the activity through the upload helpers, or left empty
        /// when the activity has none.
        /// </summary>
        [JsonPropertyName("laps")] public List<ActivityLapUploadData> Laps { get; set; }
        [JsonPropertyName("pauses")] public List<ActivityPausesUploadData> Pauses { get; set; }
        /// <summary>
        /// Only each nearby rider's Firebase uid is kept.
        /// </summary>
        [JsonPropertyName("nearbyRiders")] public List<string> NearbyRiders { get; set; }
        /// <summary>
        /// Holds the activity's own list reference when it has one, so later changes to that list
        /// show here; otherwise a new empty list.
        /// </summary>
        [JsonPropertyName("teleports")] public List<ActivityTeleportUsageData> TeleportUsages { get; set; }
        /// <summary>
        /// Each series is copied into a new list. For example, a series under an attribute whose
        /// numeric value is 12 is stored under "12".
        /// </summary>
        [JsonPropertyName("timeseries")] public Dictionary<string, List<double>> Timeseries { get; set; }
    }

    [Serializable]
    public class ActivityUserData
    {
        [JsonPropertyName("firebaseUID")] public string FirebaseUid { get; set; }
        [JsonPropertyName("weight")] public double WeightKg { get; set; }
        [JsonPropertyName("height")] public double Height { get; set; }
        [JsonPropertyName("ftp")] public double Ftp { get; set; }
        /// <summary>
        /// The FTP source enum's name, lowercased with the invariant culture.
        /// </summary>
        [JsonPropertyName("ftpSource")] public string FtpSource { get; set; }
        [JsonPropertyName("maxHr")] public double? MaxHeartRate { get; set; }
        [JsonPropertyName("age")] public int? Age { get; set; }
        [JsonPropertyName("sex")] public UserGender Gender { get; set; }
        /// <summary>
        /// The zones object is always created; each list inside is null when the user has no zones
        /// of that kind.
        /// </summary>
        [JsonPropertyName("zones")] public ZonesData Zones { get; set; }
    }

    public static class ActivityDataHelper
    {
        /// <summary>
        /// Sensors and sources are left null when the activity recorded no sensor; laps, pauses,
        /// teleports and timeseries are empty rather than null.
        /// </summary>
        public static ActivityData FromTrainingActivity(ITrainingActivity activity)
        {
            // A null activity throws ArgumentNullException before anything is read.
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            var user = activity.UserSnapshot;
            // Each snapshot is read once and used for the whole record.
            var sensors = activity.SensorSetSnapshot;
            // A missing snapshot and one with zero sensors both count as having no sensors.
            bool hasSensors = sensors != null && sensors.SensorsCount > 0;
            // Scalar values pass through unchanged, so units follow the activity's: seconds for
            // the times, meters for distance and elevation gain.
            return new ActivityData
            {
                LocalId = activity.LocalId,
                SessionId = activity.TrainingSessionId,
                Title = activity.Title,
                ActivityType = activity.ActivityType,
                Phase = activity.ActivityPhase,
                StartTimeUtc = activity.StartTimeUtc,
                HourOffset = TimeZoneInfo.Local.GetUtcOffset(activity.StartTimeUtc).Hours,
                ElapsedTime = activity.ElapsedTimeInSeconds,
                MovingTime = activity.MovingTimeInSeconds,
                Distance = activity.ElapsedDistanceInMeters,
                ElevationGain = activity.ElevationGainInMetres,
                Experience = CareerHelper.RoundExperience(activity.PedallingExperience),
                NormalizedPower = activity.NormalizedPower,
                TrainingStressScore = activity.TrainingStressScore,
                IntensityFactor = activity.IntensityFactor,
                BurnedKCal = activity.BurnedKCal,
                RouteId = activity.RouteId,
                LastRoutePositionMeters = activity.LastRoutePositionMeters,
                CompletionPercentage = activity.CompletionPercentage,
                WorkoutId = activity.IsWorkout ? activity.WorkoutId : null,
                WorkoutType = activity.IsWorkout ? activity.WorkoutType : null,
                FtpTestResult = activity.FtpTestResult,
                EventId = activity.EventId,
                EventSessionId = activity.EventSessionId,
                FinishTimeSeconds = activity.FinishTimeSeconds,
                DeviceId = activity.DeviceId,
                ApplicationVersion = activity.ApplicationVersion,
                BikeFrameId = activity.BikeFrameId,
                BikeWheelSetId = activity.BikeWheelSetId,
                DraftingAllowed = activity.DraftingAllowed,
                RealityLevelModified = activity.RealityLevelModified,
                RouteDistanceModified = activity.RouteDistanceModified,
                GroupRidePowerSavingPercentage = activity.GroupRidePowerSavingPercentage,
                UsedDeviceSimulator = activity.UsedDeviceSimulator,
                RecoveredActivityAfterError = activity.RecoveredActivityAfterError,
                User = user == null ? null : new ActivityUserData
                {
                    FirebaseUid = user.FirebaseUid,
                    WeightKg = user.WeightInKg,
                    Height = user.Height,
                    Ftp = user.Ftp,
                    FtpSource = user.FtpSource.ToString().ToLowerInvariant(),
                    MaxHeartRate = user.MaxHeartRate,
                    Age = user.Age,
                    Gender = user.Gender,
                    Zones = new ZonesData { HrZones = user.HearRateZones?.GetZoneItemsValue(), PwrZones = user.PowerZones?.GetZoneItemsValue() }
                },
                Sensors = hasSensors ? sensors.AllSensors?.Where(s => s != null).Select(CreateSensor).ToList() : null,
                Sources = hasSensors ? new SourcesData
                {
                    Cadence = Addresses(sensors.CadenceSensors),
                    Speed = new List<string>(),
                    Resistance = Addresses(sensors.ResistanceControlSensors),
                    HeartRate = Addresses(sensors.HeartRateSensors),
                    Power = Addresses(sensors.PowerSensors),
                    RemoteControl = Addresses(sensors.RemoteControlSensors),
                    UseSpeedToPowerSensor = sensors.UseSpeedToPowerSensor
                } : null,
                Laps = activity.Laps?.Select(ActivityUploadDataHelper.FillLapData).ToList() ?? new List<ActivityLapUploadData>(),
                Pauses = activity.Pauses?.Select(ActivityUploadDataHelper.FillPauseData).ToList() ?? new List<ActivityPausesUploadData>(),
                NearbyRiders = ActivityUploadDataHelper.CreateNearbyRiders(activity.FlyByRiders).Select(r => r.FirebaseUid).ToList(),
                TeleportUsages = activity.TeleportUsages ?? new List<ActivityTeleportUsageData>(),
                Timeseries = activity.Timeseries?.ToDictionary(p => ((int)p.Key).ToString(), p => p.Value.ToList()) ?? new Dictionary<string, List<double>>()
            };
        }

        /// <summary>
        /// One address per sensor, in list order; a null sensor list gives an empty list, not null.
        /// </summary>
        private static List<string> Addresses(IReadOnlyList<IDeviceInfo> sensors) =>
            sensors?.Select(s => s.Address).ToList() ?? new List<string>();

        /// <summary>
        /// Maps one device to its upload entry. Attributes become their int values, or an empty
        /// array. IsTrainer is set when the supported source types include CyclingControllable, and
        /// an unknown battery level becomes -1. The PnP and BLE collections are copied into arrays
        /// or stay null when absent, and the protocol is the interface enum's name.
        /// </summary>
        private static SensorData CreateSensor(IDeviceInfo sensor) => new()
        {
            Id = sensor.Address,
            DeviceName = sensor.Name,
            Attributes = sensor.SupportedAttributes?.Select(a => (int)a).ToArray() ?? Array.Empty<int>(),
            Protocol = sensor.Interface.ToString(),
            IsTrainer = sensor.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable),
            SupportedSourceType = sensor.SupportedSourceTypes,
            SupportedCommandType = sensor.SupportedCommands,
            BatteryLevel = sensor.BatteryLevel ?? -1,
            Manufacturer = sensor.Manufacturer,
            ManufacturerData = sensor.ManufacturerData,
            ModelNumber = sensor.ModelNumber,
            SerialNumber = sensor.SerialNumber,
            HwRevision = sensor.HwRevision,
            SwRevision = sensor.SwRevision,
            FwRevision = sensor.FwRevision,
            Location = sensor.Location,
            PnpId = sensor.PnPId?.ToArray(),
            BleServices = sensor.BleServices?.ToArray(),
            BleCharacteristics = sensor.BleCharacteristics?.ToDictionary(p => p.Key, p => p.Value.ToArray())
        };
    }
}
