/*
 * Kinds of user statistics. Each one has a lowercase wire name from EnumMember that matches the
 * member name: distance, ascent, duration, energy, power, speed and count.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.User.Statistics.Model
{
    public enum StatisticType
    {
        [EnumMember(Value = "distance")]
        Distance,
        
        [EnumMember(Value = "ascent")]
        Ascent,
        
        [EnumMember(Value = "duration")]
        Duration,
        
        [EnumMember(Value = "energy")]
        Energy,
        
        [EnumMember(Value = "power")]
        Power,
        
        [EnumMember(Value = "speed")]
        Speed,
        
        [EnumMember(Value = "count")]
        Count
    }
}
