/*
 * Ride mode setting, with the lowercase wire names justride and timetrial given by EnumMember.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.User.Settings
{
    public enum RideMode
    {
        [EnumMember(Value = "justride")]
        JustRide,
        
        [EnumMember(Value = "timetrial")]
        TimeTrial,
    }
}
