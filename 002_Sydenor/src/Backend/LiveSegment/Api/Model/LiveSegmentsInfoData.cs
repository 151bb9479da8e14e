/*
 * Top-level JSON response of the live segments API: a premium flag and a list of segments.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
	public class LiveSegmentsInfoData
	{
		/// <summary>
		/// LiveSegmentManager maps true to the Premium connection type and false to Common.
		/// </summary>
		[JsonPropertyName("premiumUser")]
		[JsonConverter(typeof(NullSkipConverter<bool>))]
		public bool IsPremiumUser { get; set; }
		
		[JsonPropertyName("segments")]
		public List<LiveSegmentItemData> Segments { get; set; } = new List<LiveSegmentItemData>();
	}
}
