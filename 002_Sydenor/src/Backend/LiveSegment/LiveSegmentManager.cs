/*
 * Loads the live segments of a route and turns them into a RouteLiveSegments result. Normally it
 * sends GetStravaLiveSegmentsApiOperation on the ServiceRequests queue. It then converts each API
 * segment with LiveSegmentConvertor and drops any segment that is null or lacks a start or end.
 * With AppConfig.LiveSegmentsFake set, it reads bundled Unity text assets instead. Errors on the
 * request path are logged and returned as a result with ConnectionType Error rather than thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.LiveSegment.Api;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using UnityEngine;
using System.Linq;
using ILogger = NLog.ILogger;

namespace Sydenor.Backend.LiveSegment
{
	public class LiveSegmentManager : ILiveSegmentManager
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private readonly HttpRequestManager httpRequestManager;

		public LiveSegmentManager(HttpRequestManager httpRequestManager)
		{
			// A null argument falls back to the HttpRequestManager registered in the
			// Caliburn.Micro IoC container.
			this.httpRequestManager = httpRequestManager ?? IoC.Get<HttpRequestManager>();
		}

		public async Task<RouteLiveSegments> GetLiveSegmentsAsync(int routeId, CancellationToken ct = default)
		{
			// The fake path runs outside the try block, so a failure while loading or parsing a
			// bundled asset reaches the caller.
			if (AppConfig.LiveSegmentsFake)
			{
				return GetLiveSegmentMock(routeId);
			}
			
			try
			{
				var info = await new GetStravaLiveSegmentsApiOperation(routeId, ct)
					.SendAsync(httpRequestManager, QueueId.ServiceRequests);

				// info is null when the server answered 400, which gives a result with no
				// segments.
				return ConvertRouteLiveSegments(info, routeId);
			}
			catch (Exception e)
			{
				// Cancellation is logged at debug level, timeouts at warning and everything else
				// at error. In every case the caller gets an Error result, not the exception.
				if (e is OperationCanceledException)
				{
					Log.Debug(e, "Processing live segment [routeId: {RouteId}] was canceled", routeId);
				}
				else if (e is TimeoutException)
				{
					Log.Warn(e, "Processing live segment [routeId: {RouteId}] timed out: {Message}", routeId, e.Message);
				}
				else
				{
					Log.Error(e, "Processing live segment [routeId: {RouteId}] error: {Message}", routeId, e.Message);
				}

				return new RouteLiveSegments
				{
					ConnectionType = LiveSegmentConnectionType.Error,
					RouteId = routeId
				};
			}
		}

		/// <summary>
		/// A null info returns just the route id, with the default connection type and an empty
		/// Segments list.
		/// </summary>
		public RouteLiveSegments ConvertRouteLiveSegments(LiveSegmentsInfoData info, int routeId)
		{
			var liveSegments = new RouteLiveSegments
			{
				RouteId = routeId
			};

			if (info == null)
			{
				return liveSegments;
			}

			liveSegments.ConnectionType = info.IsPremiumUser
				? LiveSegmentConnectionType.Premium
				: LiveSegmentConnectionType.Common;

			// Select is lazy, so conversion and validation both run during ToList, one segment at
			// a time.
			var segments = info.Segments.Select(LiveSegmentConvertor.Convert);
			liveSegments.Segments = segments.Where(segment => ValidateSegment(segment, routeId)).ToList();
			return liveSegments;
		}

		/// <summary>
		/// Rejects null segments and segments missing Start or End, logging a warning for each
		/// rejected one.
		/// </summary>
		private static bool ValidateSegment(LiveSegmentItem liveSegmentItem, int routeId)
		{
			if (liveSegmentItem == null)
			{
				Log.Warn("Processing live segment [routeId: {RouteId}] error: Contains null segment", routeId);
				return false;
			}

			if (liveSegmentItem.Start == null || liveSegmentItem.End == null)
			{
				Log.Warn("Processing live segment [routeId: {RouteId}] error: Contains segment with null point of start or end", routeId);
				return false;
			}

			return true;
		}

		private RouteLiveSegments GetLiveSegmentMock(int routeId)
		{
			var liveSegments = new RouteLiveSegments
			{
				RouteId = routeId,
				ConnectionType = LiveSegmentConnectionType.Premium
			};
			// Only three route ids have fake data. The first two go through the normal conversion
			// and validation; the third is deserialized straight into RouteLiveSegments and skips
			// both. Any other id gets an empty Premium result.
			switch (routeId)
			{
				case 35375:
					var file = Resources.Load<TextAsset>("Other/segment_22402174").text;
					var conv = JsonUtils.ToObject<LiveSegmentsInfoData>(file);
					return ConvertRouteLiveSegments(conv, routeId);
				case 93338:
					var fileFlyTracks = Resources.Load<TextAsset>("Other/segments_93338_overlapping_after_mapping").text;
					var convFlyTracks = JsonUtils.ToObject<LiveSegmentsInfoData>(fileFlyTracks);
					return ConvertRouteLiveSegments(convFlyTracks, routeId);
				case 78756:
					var file2 = Resources.Load<TextAsset>("Other/segments_78756_overlapping").text;
					return JsonUtils.ToObject<RouteLiveSegments>(file2);
			}

			return liveSegments;
		}
	}
}
