using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// Flat rider row data for the list; units follow the user's unit system.
    /// </summary>
    public class RiderWrapper
    {
        public IRouteRider Rider { get; set; }
        public string FirebaseUid { get; set; }
        /// <summary>
        /// Stays -1 for riders outside a training simulation, and the list does not let those rows
        /// be picked.
        /// </summary>
        public int RiderId { get; set; } = -1;  //Rider id within the simulation if he is from a Training
        public string AvatarUrl { get; set; }
        public Color UserColor { get; set; } //Rider Color
        public string CountryCode { get; set; }
        public string TeamName { get; set; }
        public string NameShort { get; set; }
        public string NameLong { get; set; }
        public double Power { get; set; } //W
        public double Speed { get; set; } //Km/h or Miles/h
        public double FTP { get; set; }
        public double Weight { get; set; }
        public double RouteDistance { get; set; } //From start in km or Miles
        public bool IsLeader { get; set; }
        /// <summary>
        /// double.MinValue means not yet finished; the list compares against it exactly.
        /// </summary>
        public double FinishTime { get; set; } = double.MinValue; //Workout time in seconds when rider finished route.
        public UserGender Gender { get; set; }
    }
}
