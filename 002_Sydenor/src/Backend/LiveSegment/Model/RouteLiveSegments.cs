/*
 * Result that LiveSegmentManager hands out for one route. Segments starts empty, and
 * ConnectionType is Error when fetching failed.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class RouteLiveSegments
	{
		public int RouteId { get; set; }
		public List<LiveSegmentItem> Segments { get; set; } = new List<LiveSegmentItem>();
		public bool ScalableSegments { get; set; }
		public LiveSegmentConnectionType ConnectionType { get; set; }
	}
}
