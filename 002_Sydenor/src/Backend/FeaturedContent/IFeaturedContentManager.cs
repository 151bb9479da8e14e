/*
 * Fetches lists of featured tile data for the home area and the workouts area asynchronously. Each
 * call takes an optional force flag, which is false by default, and a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.FeaturedContent.Model;

namespace Sydenor.Backend.FeaturedContent
{
    public interface IFeaturedContentManager
    {
        Task<List<FeaturedContentData>> GetHomeFeaturedTiles(
            bool force = false,
            CancellationToken ct = default);
        
        Task<List<FeaturedContentData>> GetWorkoutsFeaturedTiles(
            bool force = false,
            CancellationToken ct = default);
    }
}
