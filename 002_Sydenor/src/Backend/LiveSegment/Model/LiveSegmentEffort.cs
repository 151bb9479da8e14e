/*
 * App-side record of one effort on a segment. Time starts at TimeSpan.Zero and is serialized
 * through TimeSpanFromTicksConverter.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentEffort
	{
		public EffortType Type { get; set; }

		[JsonConverter(typeof(TimeSpanFromTicksConverter))]
		public TimeSpan Time { get; set; } = TimeSpan.Zero;
		public DateTimeOffset? Date { get; set; }
		public string Name { get; set; }
	}
}
