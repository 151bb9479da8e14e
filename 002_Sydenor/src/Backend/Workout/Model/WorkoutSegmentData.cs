/*
 * JSON contract for one workout segment. It holds a duration in seconds, primary and secondary
 * target types that arrive as strings and are converted to SegmentType, their numeric targets, and
 * a test-segment flag.
 */
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutSegmentData
    {
        [JsonPropertyName("durationSeconds")]
        public float Duration { get;set;}

        [JsonPropertyName("primaryType")]
        [JsonConverter(typeof(StringToEnumConverter<SegmentType>))]
        public SegmentType PrimaryType { get;set;}

        /// <summary>
        /// Reads the JSON field primaryMin, even though the property is named PrimaryValue.
        /// </summary>
        [JsonPropertyName("primaryMin")]
        public float PrimaryValue { get;set;}

        [JsonPropertyName("secondaryType")]
        [JsonConverter(typeof(StringToEnumConverter<SegmentType>))]
        public SegmentType SecondaryType { get;set;}

        /// <summary>
        /// Uses NullSkipConverter here, while PrimaryValue has no converter at all.
        /// </summary>
        [JsonPropertyName("secondaryMin")]
        [JsonConverter(typeof(NullSkipConverter<float>))]
        public float SecondaryMin { get;set;}

        [JsonPropertyName("secondaryMax")]
        [JsonConverter(typeof(NullSkipConverter<float>))]
        public float SecondaryMax { get;set;}

        [JsonPropertyName("isTestSegment")]
        public bool IsTestSegment { get;set;}
    }
}
