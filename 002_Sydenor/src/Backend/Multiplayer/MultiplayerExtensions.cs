/*
 * Conversion helpers between the app's training, rider, avatar and device models and the
 * multiplayer message types. ToRiderInfo builds the description sent for the main rider.
 * CreateNormalRuntimeData and CreateOnlineRaceRuntimeData build its runtime data for each update;
 * the race version starts from the normal one and then overrides status and time. The enum
 * mappings send any value they do not list to Unknown.
 */
using System;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Multiplayer
{
    public static class MultiplayerExtensions
    {
        public static MPColor ToMpColor(this Color color)
        {
            // Channels are expected in 0..1 and are scaled, then truncated, so 0.5 becomes 127 and
            // not 128.
            return new MPColor((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255));
        }

        public static RiderInfo ToRiderInfo<TMainRider>(this IMultiplayerTraining<TMainRider> training)
            where TMainRider : IMultiplayerRider
        {
            var rider = training.MainRider;
            return new RiderInfo
            {
                Username = rider.Username,
                Gender = rider.Gender == UserGender.Male ? RiderGender.Male : RiderGender.Female,
                Color = rider.UserColor.ToMpColor(),
                Weight = (float)rider.Weight,
                AvatarUrl = rider.AvatarUrl,
                Ftp = (float)rider.Ftp,
                CountryCode = rider.CountryCode,
                Team = rider.Team,
                CareerLevelIndex = (byte)(training.CurrentCareerLevelIndex ?? 255),
                AvatarInfo = rider.AvatarSetup.ToAvatarInfo(),
                FirebaseUid = rider.FirebaseUid,
                RealityLevel = ToMpCommonRealityLevel(training.RealityLevel),
                TrainerType = training.GetTrainerType(),
                RideMode = training.GetRideMode(),
            };
        }

        /// <summary>
        /// Reverse of ToMpCommonRealityLevel: a byte of 46 becomes 0.46.
        /// </summary>
        public static double ToRealityLevel(this RiderInfo ri)
        {
            return Math.Round(ri.RealityLevel / 100d, 2);
        }

        /// <summary>
        /// A null setup gives null, and null parts give null parts rather than an empty list; the
        /// same holds for ToAvatarSetup.
        /// </summary>
        public static AvatarInfo ToAvatarInfo(this UserAvatarSetup setup) => setup == null ? null : new AvatarInfo
        {
            PresetId = setup.PresetId,
            Parts = setup.Parts?.Select(p => new AvatarPartInfo { Id = p.Id, Category = p.Category, Color = p.Color }).ToList()
        };

        public static UserAvatarSetup ToAvatarSetup(this AvatarInfo info) => info == null ? null : new UserAvatarSetup
        {
            PresetId = info.PresetId,
            Parts = info.Parts?.Select(p => new AvatarPart { Id = p.Id, Category = p.Category, Color = p.Color }).ToList()
        };

        public static NetRiderTrainerType ToNetRiderTrainerType(this TrainerType trainerType)
        {
            switch (trainerType)
            {
                case TrainerType.Unknown:
                    return NetRiderTrainerType.Unknown;
                case TrainerType.SmartTrainer:
                    return NetRiderTrainerType.SmartTrainer;
                case TrainerType.PowerMeter:
                    return NetRiderTrainerType.PowerMeter;
                case TrainerType.Classic:
                    return NetRiderTrainerType.Classic;
                default:
                    return NetRiderTrainerType.Unknown;
            }
        }

        public static NetRiderRideMode ToNetRiderRideMode(this MpRideMode rideMode)
        {
            switch (rideMode)
            {
                case MpRideMode.Unknown: 
                    return NetRiderRideMode.Unknown;
                case MpRideMode.Ride: 
                    return NetRiderRideMode.Ride;
                case MpRideMode.GroupRide: 
                    return NetRiderRideMode.GroupRide;
                case MpRideMode.Race: 
                    return NetRiderRideMode.Race;
                case MpRideMode.Workout:
                    return NetRiderRideMode.Workout;
                default:
                    return NetRiderRideMode.Unknown;
            }
        }

        /// <summary>
        /// Rounds to two decimals, scales to percent and clamps to 0..255. For example, 0.456 gives
        /// 46, 3.0 gives 300 and is clamped to 255, and any negative value gives 0.
        /// </summary>
        public static byte ToMpCommonRealityLevel(this double realityLevel)
        {
            var value = Math.Round(realityLevel, 2) * 100;
            if (value < byte.MinValue) return 0;
            if (value > byte.MaxValue) return 255;
            return (byte)Math.Round(value);
        }

        /// <summary>
        /// A device set with a resistance controller is a smart trainer. Without one, power derived
        /// from speed (either by the flag or by a SpeedToPowerDevice source) means Classic, and
        /// anything else means PowerMeter. A null set is Unknown.
        /// </summary>
        public static TrainerType ToTrainerType(this BikeDeviceSet deviceSet)
        {
            if (deviceSet == null)
            {
                return TrainerType.Unknown;
            }

            if (deviceSet.ResistanceController == null)
            {
                if (deviceSet.IsPowerFromSpeed || deviceSet.PowerSource is Device.ClassicTrainers.SpeedToPowerDevice)
                {
                    return TrainerType.Classic;
                }
                 
                if (deviceSet.IsPowerFromSpeed == false || !(deviceSet.PowerSource is Device.ClassicTrainers.SpeedToPowerDevice)) 
                    return TrainerType.PowerMeter;
                
                return TrainerType.Unknown;
            }
            
            return TrainerType.SmartTrainer;
        }

        public static UserGender ToUserGender(this RiderGender gender)
        {
            return gender == RiderGender.Male ? UserGender.Male : UserGender.Female;
        }

        public static RiderRuntimeData CreateNormalRuntimeData<TMainRider>(this IMultiplayerTraining<TMainRider> training) where TMainRider : IMultiplayerRider
        {
            var data = new RiderRuntimeData();

            var riderInfo = training.MainRider;

            var cadence = riderInfo.GetCurrentValue(SydenorAttribute.Cadence);
            // Missing cadence stays NaN, while missing power is sent as 0.
            data.Cadence = double.IsNaN(cadence) ? float.NaN : (float)cadence;

            var power = riderInfo.GetCurrentValue(SydenorAttribute.Power);
            data.Power = double.IsNaN(power) ? 0 : (float)power;

            // Time stays 0 for normal rides; CreateOnlineRaceRuntimeData fills it in for races.
            data.Time = 0;
            data.Distance = (float)riderInfo.RouteDistance;
            data.Speed = (float)riderInfo.Speed;

            // The states are checked in order, so a prepared training reports Loaded even if it is
            // also paused or finished, and paused wins over finished.
            if (training.IsPrepared)
            {
                data.Status = RiderStatus.Loaded;
            } else if (training.IsPaused)
            {
                data.Status = RiderStatus.Paused;
            } else if (training.IsFinished)
            {
                data.Status = RiderStatus.Finished;
            } else
            {
                data.Status = RiderStatus.Running;
            }

            return data;
        }

        /// <summary>
        /// A finish split result overrides everything. Otherwise a prepared training is Loaded at
        /// time 0, and any other state is reported as Running with the event clock, so a paused
        /// rider also shows as Running here.
        /// </summary>
        public static RiderRuntimeData CreateOnlineRaceRuntimeData<TMainRider>(this IMultiplayerEvent<TMainRider> training, SplitResult finishResult) where TMainRider : IMultiplayerRider
        {
            var data = training.CreateNormalRuntimeData();
            if (finishResult != null)
            {
                data.Status = RiderStatus.Finished;
                // The split time is clamped to int.MaxValue before the cast, so the cast cannot
                // overflow.
                data.Time = (int)(finishResult.Time > int.MaxValue ? int.MaxValue : finishResult.Time);
            } else if (training.IsPrepared)
            {
                data.Status = RiderStatus.Loaded;
                data.Time = 0;
            } else
            {
                data.Status = RiderStatus.Running;
                // EventTime times 1000 is clamped to int.MaxValue before the cast; for example, 90
                // gives 90000.
                var eventTimeMilliseconds = training.EventTime * 1000;
                data.Time = eventTimeMilliseconds > int.MaxValue ? int.MaxValue : (int) eventTimeMilliseconds;
            }
            
            return data;
        }
    }
}
