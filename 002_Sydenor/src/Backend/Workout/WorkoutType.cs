/*
 * Workout kinds with explicit numbers and camelCase serialized names.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    public enum WorkoutType
    {
        /// <summary>
        /// Unknown is -1, so the zero default is Workout.
        /// </summary>
        [EnumMember(Value = "unknown")]
        Unknown = -1,
        [EnumMember(Value = "workout")]
        Workout = 0,
        [EnumMember(Value = "rampTest")]
        RampTest = 1,
        [EnumMember(Value = "ftpTest20minutes")]
        FtpTest20Minutes = 2,
        /// <summary>
        /// The number 3 is skipped, so the values jump from 2 to 4.
        /// </summary>
        [EnumMember(Value = "powerControlWorkout")]
        PowerControlWorkout = 4,
        [EnumMember(Value = "slopeControlWorkout")]
        SlopeControlWorkout = 5,
    }
}
