/*
 * App-side segment built from the API data. The constructor sets Efforts and Points to empty
 * lists, so a new item never starts with null collections. Start and End stay null until set, and
 * LiveSegmentManager rejects an item in that state.
 */
using System.Collections.Generic;
using Sydenor.Backend.Common.Model;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentItem
	{
		public LiveSegmentItem()
		{
			Efforts = new List<LiveSegmentEffort>();
			Points = new List<LiveSegmentPoint>();
		}

		public long SegmentId { get; set; }
		public string Name { get; set; }
		public double Length { get; set; }
		public int Ascent { get; set; }
		public double AverageGrade { get; set; }
		public List<LiveSegmentEffort> Efforts { get; set; }
		public GpsLocation Start { get; set; }
		public GpsLocation End { get; set; }

		public List<LiveSegmentPoint> Points { get; set; }
	}
}
