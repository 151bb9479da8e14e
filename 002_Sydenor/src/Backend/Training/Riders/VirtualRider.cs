using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Replays a recorded ride (a virtual partner, the user's best, a group ride's leader): at each
    /// second of training time it is where, and as fast, as the recording was. Without a distance
    /// series it rides the recorded speed.
    /// </summary>
    public class VirtualRider : ArtificialRouteRider
    {
        private readonly Dictionary<SydenorAttribute, List<double>> timeSeries;

        public VirtualRider(VirtualRiderSettings settings) : base(settings)
        {
            RiderType = settings.RiderType;
            Username = settings.UserName;
            FirebaseUid = settings.FirebaseUId;
            Gender = settings.Gender;
            AvatarUrl = settings.AvatarUrl;
            Ftp = settings.Ftp;
            timeSeries = settings.TimeSeries ?? new Dictionary<SydenorAttribute, List<double>>();
        }

        public VirtualRiderType RiderType { get; }
        public override string NameShort => Username;
        public override string NameLong => Username;

        /// <summary>The avatar preset shown when the rider's own avatar can't be had.</summary>
        public static string GetAvatarPreset(UserGender gender) => gender == UserGender.Female ? "471" : "470";

        public void SetUserColor(Color color) => UserColor = color;

        protected override void Move(double deltaTrainingTime)
        {
            Power = ValueAt(SydenorAttribute.Power, TrainingTime);
            Cadence = ValueAt(SydenorAttribute.Cadence, TrainingTime);
            var speed = ValueAt(SydenorAttribute.Speed, TrainingTime);
            var distance = ValueAt(SydenorAttribute.Distance, TrainingTime);
            if (double.IsNaN(distance))
            {
                Speed = double.IsNaN(speed) ? 0 : Math.Max(0, speed);
                RouteDistance += Speed * deltaTrainingTime;
                return;
            }
            Speed = double.IsNaN(speed) ? Math.Max(0, distance - RouteDistance) / deltaTrainingTime : speed;
            RouteDistance = distance;
        }

        /// <summary>
        /// The series read at a time (s) between its samples; past the end it keeps the last
        /// value, and NaN when the series is missing.
        /// </summary>
        private double ValueAt(SydenorAttribute attribute, double time)
        {
            if (!timeSeries.TryGetValue(attribute, out var values) || values == null || values.Count == 0)
            {
                return double.NaN;
            }
            if (time <= 0)
            {
                return values[0];
            }
            var index = (int)Math.Floor(time);
            if (index >= values.Count - 1)
            {
                return values[values.Count - 1];
            }
            var fraction = time - index;
            return values[index] + (values[index + 1] - values[index]) * fraction;
        }
    }
}
