/*
 * Settings for a debug rider: its profile fields plus optional power, speed and cadence sample
 * curves, which TestRider reads in its constructor.
 */
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.Settings
{
    /// <summary>
    /// A debug rider that replays power, speed and cadence curves.
    /// </summary>
    public class TestRiderSettings : ArtificialRiderSettings
    {
        public string FirebaseUid { get; set; }
        public string UserName { get; set; }
        public UserGender Gender { get; set; }
        public string CountryCode { get; set; }
        public string AvatarUrl { get; set; }
        public int CareerLevelIndex { get; set; }
        /// <summary>
        /// Any curve may be left null, and TestRider then uses 0 for that value.
        /// </summary>
        public TestRiderSamples PowerSamples { get; set; }
        public TestRiderSamples SpeedSamples { get; set; }
        public TestRiderSamples CadenceSamples { get; set; }
    }
}
