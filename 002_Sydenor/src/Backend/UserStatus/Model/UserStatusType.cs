/*
 * User activity states with explicit numbers and uppercase serialized names.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.UserStatus.Model
{
    public enum UserStatusType
    {
        /// <summary>
        /// The only member without an EnumMember attribute; being zero, it is also the default
        /// value.
        /// </summary>
        Unknown = 0,
        [EnumMember(Value = "OFFLINE")]
        Offline = 1,
        [EnumMember(Value = "ONLINE")]
        Online = 2,
        [EnumMember(Value = "JUST_RIDE")]
        JustRide = 3,
        [EnumMember(Value = "TIME_TRIAL")]
        TimeTrial = 4,
        [EnumMember(Value = "GROUP_RIDE")]
        GroupRide = 5,
        [EnumMember(Value = "RACE")]
        Race = 6,
        [EnumMember(Value = "WORKOUT")]
        Workout = 7,
    }
}
