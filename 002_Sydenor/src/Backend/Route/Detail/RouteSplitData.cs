/*
 * One split point of a route, with JSON-bound position, name, distance and finish flag, plus
 * lap-finish state that is set in code.
 */
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    [UsedImplicitly]
    public class RouteSplitData
    {
        [JsonPropertyName("latitude")]
        public double Latitude { get; set; }
        
        [JsonPropertyName("longitude")]
        public double Longitude { get; set; } 
        
        [JsonPropertyName("name")]
        public string Name { get; set; } 
        
        [JsonPropertyName("distanceMeters")]
        public double DistanceMeters { get; set; }
        
        [JsonPropertyName("isFinish")]
        public bool IsFinish { get; set; }
        
        /// <summary>
        /// These properties have non-public setters and no JSON attribute, so System.Text.Json
        /// leaves them untouched on deserialization. SetLapFinish is their only writer, and the
        /// index stays -1 until it runs.
        /// </summary>
        public bool IsLapFinish { get; private set; }
        
        public int LapFinishIndex { get; private set; } = -1;

        public void SetLapFinish(bool lapFinish, int lapFinishIndex)
        {
            IsLapFinish = lapFinish;
            LapFinishIndex = lapFinishIndex;
        }
    }
}
