/*
 * Turns an ITrainingActivity into the ActivityUploadData tree that is sent as an upload.
 * FromTrainingActivity calls each Create and Fill builder below and puts their results together.
 * Collection sections fall back to empty lists when the source is null. Optional sections such as
 * route, workout, event, sensors and ValvoLia athlete become null when the activity has no data
 * for them. Some builders throw ArgumentNullException on a null activity and others return null.
 * CompleteUserLocation is a separate step that runs after the user section exists and adds the IP
 * and location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Career;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Workout;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.Model.Upload
{
    public static class ActivityUploadDataHelper
    {
        /// <summary>
        /// The null check here runs before any builder, so the builders' own null checks only
        /// matter when they are called directly. For laps, pauses and teleport usages, a null
        /// collection becomes an empty list. A null element inside a collection stays as a null
        /// entry, because each Fill method returns null for null input. The timeseries dictionary
        /// is assigned by reference, not copied.
        /// </summary>
        public static ActivityUploadData FromTrainingActivity(ITrainingActivity trainingActivity)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            var result = new ActivityUploadData
            {
                SessionId = trainingActivity.TrainingSessionId,
                LocalId = trainingActivity.LocalId,
                Attributes = CreateAttributes(trainingActivity),
                Route = CreateRoute(trainingActivity),
                Workout = CreateWorkout(trainingActivity),
                Event = CreateEvent(trainingActivity),
                Avatar = CreateAvatar(trainingActivity),
                User = CreateUser(trainingActivity),
                Sensors = CreateSensors(trainingActivity),
                Laps = trainingActivity.Laps?.Select(FillLapData).ToList() ?? new List<ActivityLapUploadData>(),
                Pauses = trainingActivity.Pauses?.Select(FillPauseData).ToList() ?? new List<ActivityPausesUploadData>(),
                Timeseries = trainingActivity.Timeseries ?? new Dictionary<SydenorAttribute, IReadOnlyList<double>>(),
                TeleportUsages = trainingActivity.TeleportUsages?.Select(FillTeleportUsagesData).ToList() ?? new List<ActivityTeleportUsagesUploadData>(),
                ValvoLiaAthlete = CreateValvoLiaAthleteData(trainingActivity)
            };

            return result;
        }

        public static ActivityAttributesUploadData CreateAttributes(ITrainingActivity trainingActivity)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            // HourOffset keeps only the whole-hour part of the local machine's UTC offset at the
            // start time. For example, an offset of +05:30 gives 5 and one of -03:30 gives -3.
            return new ActivityAttributesUploadData
            {
                Title = trainingActivity.Title,
                Phase = trainingActivity.ActivityPhase,
                Experience = CareerHelper.RoundExperience(trainingActivity.PedallingExperience),
                StartDateUtc = trainingActivity.StartTimeUtc,
                ElapsedTimeSeconds = trainingActivity.ElapsedTimeInSeconds,
                HourOffset = TimeZoneInfo.Local.GetUtcOffset(trainingActivity.StartTimeUtc).Hours,
                RecoveredActivityAfterError = trainingActivity.RecoveredActivityAfterError,
            };
        }

        /// <summary>
        /// Returns null instead of throwing. RouteId is always converted with ToString, and the
        /// nearby riders and segment passes sections are always built as lists, even when they are
        /// empty.
        /// </summary>
        public static ActivityRouteUploadData CreateRoute(ITrainingActivity trainingActivity)
        {
            if (trainingActivity == null)
            {
                return null;
            }

            return new ActivityRouteUploadData
            {
                Id = trainingActivity.RouteId.ToString(),
                LastPositionMeters = trainingActivity.LastRoutePositionMeters,
                NearbyRiders = CreateNearbyRiders(trainingActivity.FlyByRiders),
                SegmentsPasses = CreateSegmentPasses(trainingActivity.RouteSegments)
            };
        }
        
        /// <summary>
        /// Segments whose elapsed time is NaN are dropped. For example, three segments with one NaN
        /// time produce two passes. When IsNullOrEmpty reports the input null or empty, the result
        /// is an empty list, not null.
        /// </summary>
        private static List<ActivitySegmentsPassesUploadData> CreateSegmentPasses(List<RouteSegmentsSummaries> trainingActivityRouteSegments)
        {
            if ( trainingActivityRouteSegments.IsNullOrEmpty())
            {
                return new List<ActivitySegmentsPassesUploadData>();
            }
            
            return trainingActivityRouteSegments
                .Where(rs =>!double.IsNaN(rs.ElapsedTimeSeconds))
                .Select(rs => new ActivitySegmentsPassesUploadData
                {
                    Id = rs.SegmentId,
                    Summaries = new ActivitySegmentSummariesUploadData
                    {
                        ElapsedTimeSeconds = rs.ElapsedTimeSeconds
                    }
                })
                .ToList();
        }
        
        /// <summary>
        /// Riders are ordered by fly-by time, longest first, and only their Firebase uid is kept.
        /// For example, times of 30, 120 and 60 give the order 120, 60, 30. A null input gives an
        /// empty list.
        /// </summary>
        public static List<ActivityNearbyRiderUploadData> CreateNearbyRiders(IEnumerable<FlyByRiderInfo> flyByRiders)
        {
            return flyByRiders?.OrderByDescending(r => r.FlyByTimeInSeconds)
                               .Select(r => new ActivityNearbyRiderUploadData { FirebaseUid = r.FirebaseUid })
                               .ToList() ?? new List<ActivityNearbyRiderUploadData>();
        }

        /// <summary>
        /// Expects a non-null activity, because IsWorkout is read without a check. Activities that
        /// are not workouts get no workout section. A missing WorkoutId leaves Id null.
        /// </summary>
        public static ActivityWorkoutUploadData CreateWorkout(ITrainingActivity trainingActivity)
        {
            if (!trainingActivity.IsWorkout)
            {
                return null;
            }

            return new ActivityWorkoutUploadData
            {
                Id = trainingActivity.WorkoutId?.ToString(),
                Type = trainingActivity.WorkoutType,
                FtpTestResult = CreateFtpTestResult(trainingActivity.FtpTestResult)
            };
        }

        /// <summary>
        /// A missing FTP test result stays null, so the workout section is uploaded without one.
        /// </summary>
        private static ActivityFtpTestResultUploadData CreateFtpTestResult(ActivityWorkoutFtpTestResultData ftpTestResult)
        {
            if (ftpTestResult == null)
            {
                return null;
            }

            return new ActivityFtpTestResultUploadData
            {
                Ftp = ftpTestResult.Ftp,
                LastCompletedTestSegmentIndex = ftpTestResult.LastCompletedTestSegmentIndex
            };
        }

        public static ActivityEventUploadData CreateEvent(ITrainingActivity trainingActivity)
        {
            // The event section needs both the event id and the event session id. If either one is
            // null, no event is uploaded.
            if (trainingActivity == null || trainingActivity.EventId == null || trainingActivity.EventSessionId == null)
            {
                return null;
            }

            // Only Race and GroupRide activities carry an event section. For example, a group ride
            // with both ids set gives a section, while any other type with the same ids gives
            // null.
            switch (trainingActivity.ActivityType)
            {
                case ActivityTrainingType.Race:
                case ActivityTrainingType.GroupRide:
                    break;
                default:
                    return null;
            }

            return new ActivityEventUploadData
            {
                Id = trainingActivity.EventId,
                SessionId = trainingActivity.EventSessionId,
                Type = trainingActivity.ActivityType,
                FinishTimeSeconds = trainingActivity.FinishTimeSeconds
            };
        }
        
        /// <summary>
        /// Records the bike frame and wheel set ids that were used for the activity.
        /// </summary>
        public static ActivityAvatarUploadData CreateAvatar(ITrainingActivity trainingActivity)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            return new ActivityAvatarUploadData
            {
                FrameId = trainingActivity.BikeFrameId,
                WheelsId = trainingActivity.BikeWheelSetId
            };
        }

        /// <summary>
        /// UserSnapshot is read without a null check, so the activity must carry a snapshot. The
        /// power and heart-rate sections are always created, but their zone thresholds can be null
        /// when the snapshot has no zone items.
        /// </summary>
        public static ActivityUserUploadData CreateUser(ITrainingActivity trainingActivity)
        {
            if (trainingActivity == null)
            {
                throw new ArgumentNullException(nameof(trainingActivity));
            }

            return new ActivityUserUploadData
            {
                FirebaseUid = trainingActivity.UserSnapshot.FirebaseUid,
                WeightKg = trainingActivity.UserSnapshot.WeightInKg,
                Power = new ActivityPowerUploadData
                {
                    Ftp = trainingActivity.UserSnapshot.Ftp,
                    FtpSource = trainingActivity.UserSnapshot.FtpSource.ToString().ToLowerInvariant(),
                    ZonesThresholds = CreateZonesThresholds(trainingActivity.UserSnapshot.PowerZones)
                },
                HeartRate = new ActivityHeartRateZonesUploadData
                {
                    Max = trainingActivity.UserSnapshot.MaxHeartRate,
                    ZonesThresholds = CreateZonesThresholds(trainingActivity.UserSnapshot.HearRateZones)
                },
                DeviceId = trainingActivity.DeviceId,
                ClientVersion = trainingActivity.ApplicationVersion,
                Age = trainingActivity.UserSnapshot.Age,
                Sex = trainingActivity.UserSnapshot.Gender,
                HeightInMeters = (float)(trainingActivity.UserSnapshot.Height / 100d)
            };
        }

        /// <summary>
        /// Ip is always overwritten, including with null. Location is replaced only when latLon has
        /// exactly two values, read as latitude at index 0 and longitude at index 1. Any other
        /// shape leaves the existing Location untouched.
        /// </summary>
        public static void CompleteUserLocation(ActivityUserUploadData user, string ip, double[] latLon)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            
            user.Ip = ip;
            if (latLon == null || latLon.Length != 2)
            {
                return;
            }

            user.Location = new ActivityLocationUploadData
            {
                Latitude = latLon[0],
                Longitude = latLon[1]
            };
        }

        /// <summary>
        /// Null or empty zone items give null, not an empty dictionary. The zones container itself
        /// must be non-null.
        /// </summary>
        private static Dictionary<string, int> CreateZonesThresholds(IUserZoneItemsContainer zones)
        {
            if (zones.Items.IsNullOrEmpty())
            {
                return null;
            }

            var items = zones.Items;
            var values = zones.GetZoneItemsValue();

            // Each zone name is paired with the value at the same index, so GetZoneItemsValue must
            // return at least as many values as there are items. Two zones with the same name make
            // ToDictionary throw.
            return items.Select( (item, index) => new {Key = item.Name, Value = values[index] })
                .ToDictionary(x => x.Key, x => x.Value);
        }

        public static ActivitySensorsUploadData CreateSensors(ITrainingActivity trainingActivity)
        {
            // No sensors section is sent when there is no snapshot or its sensor count is zero.
            if (trainingActivity?.SensorSetSnapshot == null ||
                trainingActivity.SensorSetSnapshot.SensorsCount == 0)
            {
                return null;
            }

            return new ActivitySensorsUploadData
            {
                Sources = CreateSources(trainingActivity.SensorSetSnapshot),
                Devices = trainingActivity.SensorSetSnapshot.AllSensors?.Select(FillDeviceData).ToList() ?? new List<ActivityDeviceUploadData>(),
                SpeedToPower = trainingActivity.SensorSetSnapshot.UseSpeedToPowerSensor
            };
        }

        /// <summary>
        /// Each null collection on the sensor becomes an empty list or dictionary. Each BLE
        /// characteristics value is copied into its own array under the same key.
        /// </summary>
        private static ActivityDeviceUploadData FillDeviceData(IDeviceInfo sensor)
        {
            if (sensor == null) return null;
            return new ActivityDeviceUploadData
            {
                Id = sensor.Address,
                Name = sensor.Name,
                Attributes = sensor.SupportedAttributes?.ToList() ?? new List<SydenorAttribute>(),
                Protocol = sensor.Interface.ToString(),
                IsTrainer = sensor.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable),
                BatteryPercentage = sensor.BatteryLevel,
                Manufacturer = new ActivityManufacturerUploadData()
                {
                    Name = sensor.Manufacturer,
                    Metadata = sensor.ManufacturerData
                },
                Model = sensor.ModelNumber,
                Serial = sensor.SerialNumber,
                Revision = new ActivityRevisionUploadData
                {
                    Hardware = sensor.HwRevision,
                    Software = sensor.SwRevision,
                    Firmware = sensor.FwRevision
                },
                Location = sensor.Location,
                Bluetooth = new ActivityBluetoothUploadData
                {
                    PnpId = sensor.PnPId?.ToList() ?? new List<int>(),
                    Services = sensor.BleServices?.ToList() ?? new List<string>(),
                    Characteristics = sensor.BleCharacteristics?.ToDictionary(pair => pair.Key, pair => pair.Value.ToArray()) ?? new Dictionary<string, string[]>()
                },
                SupportedSourceType = sensor.SupportedSourceTypes,
                SupportedCommandType = sensor.SupportedCommands
            };
        }

        /// <summary>
        /// For each sensor role, only the sensor addresses are listed, which match the Id values in
        /// Devices. A null role list becomes an empty list.
        /// </summary>
        private static ActivitySourcesUploadData CreateSources(ISensorSetSnapshot sensorSet)
        {
            if (sensorSet == null)
            {
                return null;
            }
            
            return new ActivitySourcesUploadData
            {
                Cadence = sensorSet.CadenceSensors?.Select(x => x.Address).ToList() ?? new List<string>(),
                Resistance = sensorSet.ResistanceControlSensors?.Select(x => x.Address).ToList() ?? new List<string>(),
                HeartRate = sensorSet.HeartRateSensors?.Select(x => x.Address).ToList() ?? new List<string>(),
                Power = sensorSet.PowerSensors?.Select(x => x.Address).ToList() ?? new List<string>(),
                RemoteController = sensorSet.RemoteControlSensors?.Select(x => x.Address).ToList() ?? new List<string>(),
            };
        }

        public static ActivityLapUploadData FillLapData(Lap lap)
        {
            if (lap == null) return null;
            // The FromStart fields are the lap's start offsets, and each length is its end minus
            // its start. For example, elapsed offsets of 600 and 900 give an ElapsedTimeSeconds of
            // 300.
            return new ActivityLapUploadData
            {
                Name = lap.Name,
                ElapsedTimeSecondsFromStart = lap.StartOffsetElapsedTime,
                MovingTimeSecondsFromStart = lap.StartOffsetMovingTime,
                DistanceMetersFromStart = lap.StartDistance,
                ElapsedTimeSeconds = lap.EndOffsetElapsedTime - lap.StartOffsetElapsedTime,
                MovingTimeSeconds = lap.EndOffsetMovingTime - lap.StartOffsetMovingTime,
                DistanceMeters = lap.EndDistance - lap.StartDistance
            };
        }

        /// <summary>
        /// Copies the positions of one teleport, before and after the jump, together with its time
        /// offsets from the start.
        /// </summary>
        public static ActivityTeleportUsagesUploadData FillTeleportUsagesData(ActivityTeleportUsageData usage)
        {
            if (usage == null) return null;
            return new ActivityTeleportUsagesUploadData
            {
                ElapsedTimeSecondsFromStart = usage.ElapsedTimeSecondsFromStart,
                MovingTimeSecondsFromStart = usage.MovingTimeSecondsFromStart,
                BeforeJumpDistanceMeters = usage.BeforeJumpDistanceMeters,
                AfterJumpDistanceMeters = usage.AfterJumpDistanceMeters
            };
        }

        /// <summary>
        /// The pause's Duration is sent as its elapsed length. No moving-time length is included.
        /// </summary>
        public static ActivityPausesUploadData FillPauseData(Pause pause)
        {
            if (pause == null) return null;
            return new ActivityPausesUploadData
            {
                ElapsedTimeSecondsFromStart = pause.StartOffsetElapsedTime,
                MovingTimeSecondsFromStart = pause.StartOffsetMovingTime,
                ElapsedTimeSeconds = pause.Duration
            };
        }

        public static ValvoLiaAthleteUploadData CreateValvoLiaAthleteData(
            ITrainingActivity trainingActivity)
        {
            // Returns null when the activity is null or has no ValvoLia athlete, so the section is
            // simply left out.
            if (trainingActivity?.ValvoLiaAthlete == null) return null;
            return new ValvoLiaAthleteUploadData
            {
                Id = trainingActivity.ValvoLiaAthlete.Id,
                WeightKg = trainingActivity.ValvoLiaAthlete.WeightKg,
                BirthYear = trainingActivity.ValvoLiaAthlete.BirthYear,
                Gender = trainingActivity.ValvoLiaAthlete.Gender,
            };
        }
    }
}
