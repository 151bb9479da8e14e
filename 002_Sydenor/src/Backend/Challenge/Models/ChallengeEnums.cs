using Sydenor.Backend.ContentProvider.Model;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Challenge.Models
{
    /// <summary>
    /// Serialized as strings, so renaming a member changes the JSON value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChallengeSegmentType
    {
        /// <summary>
        /// Global challenge, the challenge is created by SYDENOR admins and appears to every user
        /// </summary>
        Attribute,
        Distance,
        Route,
        /// <summary>
        /// The JSON value is set explicitly because it differs from the member name.
        /// </summary>
        [EnumMember(Value = "single_distance")]
        SingleDistance,
        Time,

        /// <summary>
        /// NOT USED FOR NOW
        /// </summary>
        Workout
    }

    /// <summary>
    /// Planned, Actual and Finished follow the challenge's time window in that order.
    /// </summary>
    public enum ChallengeStatus
    {
        Planned,
        Actual,
        Finished
    }

    public enum ChallengeState
    {
        /// <summary>
        /// Scheduled has happened
        /// Finished has no yet happened
        /// </summary>
        Active,

        /// <summary>
        /// Not registered and scheduled have been finished and havent happened
        /// Registered challenge is not restricted by the finished time, and will allways
        ///  show up in the history tab
        /// </summary>
        History
    }
}
