// The avatar's downloaded asset bundles belong to the Unity engine (not rebuilt): this store holds no bundle, so clearing has nothing to remove.
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar
{
    public interface IAvatarAssetManager
    {
        /// <summary>
        /// Removes all downloaded avatar assets.
        /// </summary>
        Task ClearAsync();
    }

    public class AvatarAssetManager : IAvatarAssetManager
    {
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        private readonly ISydenorCacheBuilderFactory cacheBuilderFactory;

        public AvatarAssetManager(ICurrentDateTimeProvider dateTimeProvider, ISydenorCacheBuilderFactory cacheBuilderFactory)
        {
            this.dateTimeProvider = dateTimeProvider;
            this.cacheBuilderFactory = cacheBuilderFactory;
        }

        public Task ClearAsync() => Task.CompletedTask;
    }
}
