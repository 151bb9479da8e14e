/*
 * JSON shape of the point data of a segment: field names under "fields" and rows of numbers under
 * "values".
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
	[Serializable]
	public class LiveSegmentPointItemData
	{
		[JsonPropertyName("values")]
		public double[][] Values { get; set; }
		
		[JsonPropertyName("fields")]
		public string[] Fields { get; set; }
	}
}
