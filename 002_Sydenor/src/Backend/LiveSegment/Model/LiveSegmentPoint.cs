/*
 * One point along a segment: a distance and three reference times. Each TimeSpan is serialized
 * through TimeSpanFromTicksConverter and is TimeSpan.Zero when never set.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentPoint
	{
		public double DistanceMeter { get; set; }

		[JsonConverter(typeof(TimeSpanFromTicksConverter))]
		public TimeSpan KomTime { get; set; }

		[JsonConverter(typeof(TimeSpanFromTicksConverter))]
		public TimeSpan QomTime { get; set; }

		[JsonConverter(typeof(TimeSpanFromTicksConverter))]
		public TimeSpan PrTime { get; set; }
	}
}
