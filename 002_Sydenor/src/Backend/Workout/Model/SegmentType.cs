/*
 * Target metrics for workout segments, each mapped by EnumMember to a short lowercase serialized
 * string.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout.Model
{
    public enum SegmentType
    {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "power")]
        Power = 1,
        /// <summary>
        /// Serialized as wkg, not as a form of the member name.
        /// </summary>
        [EnumMember(Value = "wkg")]
        PowerWeight = 2,
        [EnumMember(Value = "ftp")]
        Ftp = 3,
        [EnumMember(Value = "slope")]
        Slope = 4,
        [EnumMember(Value = "cadence")]
        Cadence = 5,
    }
}
