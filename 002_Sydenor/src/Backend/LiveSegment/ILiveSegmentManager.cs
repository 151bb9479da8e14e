/*
 * Gets the live segments of a route by its id asynchronously, and converts raw segment info data
 * into a RouteLiveSegments for a given route id.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment
{
    public interface ILiveSegmentManager
    {
        Task<RouteLiveSegments> GetLiveSegmentsAsync(int routeId, CancellationToken ct = default);

        RouteLiveSegments ConvertRouteLiveSegments(LiveSegmentsInfoData info, int routeId);
    }
}
