/*
 * JSON shape of one segment returned by the live segments API, including its start and end
 * coordinates, point data and efforts.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.LiveSegment.Api.Model
{
	[Serializable]
	public class LiveSegmentItemData
	{
		[JsonPropertyName("segmentId")]
		public long SegmentId { get; set; }
		
		[JsonPropertyName("name")]
		public string Name { get; set; }
		
		[JsonPropertyName("distance")]
		public double Distance { get; set; }
		
		[JsonPropertyName("elevationDifference")]
		public decimal ElevationDifference { get; set; }
		
		/// <summary>
		/// Integer view of ElevationDifference. The cast truncates toward zero, so 12.7 gives 12,
		/// and it throws OverflowException for values outside the int range.
		/// </summary>
		public int Ascent
		{
			get => (int) ElevationDifference;
			set => ElevationDifference = value;
		}

		[JsonPropertyName("averageGrade")]
		public double AverageGrade { get; set; }
		
		[JsonPropertyName("startLatLng")]
		public double[] StartGpsLocation { get; set; }
		
		[JsonPropertyName("endLatLng")]
		public double[] EndGpsLocation { get; set; }
		
		[JsonPropertyName("points")]
		public LiveSegmentPointItemData Points { get; set; }
		
		/// <summary>
		/// Starts as an empty list when "efforts" is absent; an explicit JSON null replaces it with
		/// null.
		/// </summary>
		[JsonPropertyName("efforts")]
		public List<LiveSegmentEffortItemData> Efforts { get; set; } = new List<LiveSegmentEffortItemData>();
	}
}
