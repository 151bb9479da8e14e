/*
 * Serializable data holding one live segment pass by segment id with start and finish times, each
 * field bound to an explicit JSON key.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    [Serializable()]
    public class ActivityInvalidLiveSegmentPassData
    {
        [JsonPropertyName("segmentId")]
        public long SegmentId;
        
        [JsonPropertyName("startTimeSec")] 
        public double StartTime;
        
        [JsonPropertyName("finishTimeSec")]
        public double FinishTime;
    }
}
