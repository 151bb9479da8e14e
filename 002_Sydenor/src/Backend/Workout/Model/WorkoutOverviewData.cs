/*
 * JSON contract for a workout summary that maps each camelCase JSON field onto a settable property
 * through System.Text.Json attributes. The workout type arrives as a string, and a custom
 * converter turns it into the WorkoutType enum. Id and recommendation id come through the two
 * interfaces, so generic code can read them.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutOverviewData : IWithId, IWithRecommendationId
    {
        [JsonPropertyName("id")]
        public int Id { get;set;} 
        
        [JsonPropertyName("recommendationId")]
        public string? RecommendationId { get;set; }
 
        [JsonPropertyName("name")]
        public string? Name { get;set; }

        [JsonPropertyName("workoutType")]
        [JsonConverter(typeof(StringToEnumConverter<WorkoutType>))]
        public WorkoutType WorkoutType { get;set; }

        [JsonPropertyName("tss")]
        public int Tss { get;set;}

        [JsonPropertyName("coinsForCompletion")]
        public int CoinsForCompletion { get;set;}

        /// <summary>
        /// The value is in seconds, as the JSON name durationSeconds shows.
        /// </summary>
        [JsonPropertyName("durationSeconds")]
        public  int Duration { get;set;}

        [JsonPropertyName("tags")]
        public string[]? Tags { get;set;}

        [JsonPropertyName("segments")]
        public WorkoutSegmentData[]? Segments { get;set;}
    }
}
