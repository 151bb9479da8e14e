/*
 * JSON shape of one segment effort. Date is nullable, so a missing or null "date" yields null, and
 * "time" is read as a whole number into TimeSeconds.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
	[Serializable]
	public class LiveSegmentEffortItemData
	{
		[JsonPropertyName("type")]
		public string Type { get; set; }
        
		[JsonPropertyName("time")]
		public long TimeSeconds { get; set; }
		
		[JsonPropertyName("name")]
		public string UserName { get; set; }
		
		[JsonPropertyName("date")]
		public DateTime? Date { get; set; }
	}
}
