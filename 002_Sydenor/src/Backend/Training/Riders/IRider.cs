/*
 * Declares what every rider in a training exposes: identity and profile fields, physics models,
 * current values read per attribute, and an Update driven by training time and clock time.
 */
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A rider taking part in a training: who it is and its current values.
    /// </summary>
    public interface IRider
    {
        int Id { get; }
        string FirebaseUid { get; }
        string Username { get; }
        string NameShort { get; }
        string NameLong { get; }
        string Team { get; }
        string CountryCode { get; }
        UserGender Gender { get; }
        double Speed { get; }
        double TrainingTime { get; }
        double StartTimeOffset { get; set; }
        Color UserColor { get; }
        double Ftp { get; }
        double Weight { get; }
        string AvatarUrl { get; }
        RiderPhysics PhysicalModel { get; }
        BikePhysicalModelProperties BikePhysicalModel { get; }
        int CareerLevelIndex { get; }
        int NetRank { get; set; }
        /// <summary>
        /// Implementations such as ArtificialRouteRider return NaN for attributes they do not
        /// provide.
        /// </summary>
        double GetCurrentValue(SydenorAttribute attribute);
        void Update(double trainingTime, double clockTime);
    }
}
