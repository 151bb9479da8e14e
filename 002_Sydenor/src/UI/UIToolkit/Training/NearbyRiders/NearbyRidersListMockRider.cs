/*
 * Stands in for a route rider with fixed demo data for previewing the nearby riders list. The
 * constructor picks a name, gender, level and power from parallel nine-entry tables by i modulo 9.
 * Ftp and weight follow from the gender. Most other members return constants or null, and the
 * update and reset methods do nothing.
 */
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Avatar.Model;
using UnityEngine;
using PeldaRia.Trajectories;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders
{
    public class NearbyRidersListMockRider : IRouteRider
    {
        /// <summary>
        /// These four tables are parallel and all have nine entries, so one index selects a
        /// consistent row.
        /// </summary>
        private static string[] usernames = new[] { "Frank", "Jane", "Peter", "Tony", "David", "Antonio", "Nicolas", "Hans", "Noah" };
        private static UserGender[] genders = new[] { UserGender.Male, UserGender.Female, UserGender.Male, UserGender.Male, UserGender.Male, UserGender.Male, UserGender.Male, UserGender.Male, UserGender.Male };
        private static int[] levels = new[] { 9, 6, 31, 12, 61, 5, 8, 6, 12 };
        private static double[] powers = new double[] { 120, 200, 80, 160, 300, 199, 26, 245, 222 };

        private double power;
        
        /// <summary>
        /// i must not be negative, because a negative remainder is an invalid index. For example, i
        /// = 11 maps to index 2: "Peter", male, level 31, 80 W, Ftp 160, weight 85. With main set,
        /// the name becomes "Me" and the other values are kept.
        /// </summary>
        public NearbyRidersListMockRider(int i, bool main)
        {
            Id = i;
            Username = usernames[i % usernames.Length];
            Gender = genders[i % genders.Length];
            Ftp = Gender == UserGender.Male ? 160 : 140;
            Weight = Gender == UserGender.Male ? 85 : 65;
            CareerLevelIndex = levels[i % levels.Length];
            power = powers[i % powers.Length];

            if (main)
            {
                Username = "Me";
            }
        }
        
        public int Id { get; private set; }
        public string FirebaseUid => string.Empty;
        public string Username { get; private set; }
        public string NameShort => string.Empty;
        public string NameLong => string.Empty;
        public string Team => string.Empty;
        public string CountryCode => "CZ";
        public UserGender Gender { get; private set; }
        public double Speed => 26;
        public double TrainingTime => 600;
        public double StartTimeOffset { get; set; }
        public Color UserColor => Color.white;
        public double Ftp { get; private set; }
        public double Weight { get; private set; }
        public string AvatarUrl => string.Empty;
        public RiderPhysics PhysicalModel => null;
        public BikePhysicalModelProperties BikePhysicalModel => null;
        
        public int CareerLevelIndex { get; private set; }
        public int NetRank { get; set; }

        /// <summary>
        /// Returns the same fixed power for every attribute.
        /// </summary>
        public double GetCurrentValue(Backend.SydenorAttribute attribute)
        {
            return power;
        }
        
        public void Update(double trainingTime, double clockTime)
        {
            
        }

        public void BackToStart()
        {
            
        }

        public Trajectory Route => null;

        public IRouteMaxSpeed RouteMaxSpeed => null;

        public double RouteDistance { get; set; }

        public double LapDistance => 0;

        public bool IsAtFinish => false;

        public double FinishTime => 0d;

        public bool IsBraking => false;

        /// <summary>
        /// Always false. Assignments are discarded.
        /// </summary>
        public bool HiddenInRiderListViews { get => false; set { } }
        public UserAvatarSetup AvatarSetup => null;

        public bool IsPriorityRider { get; set; }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            
        }
    }
}
