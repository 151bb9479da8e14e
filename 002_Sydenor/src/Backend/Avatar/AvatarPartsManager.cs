using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Fetches the part and gender lists once and keeps them until ClearAsync.
    /// </summary>
    public class AvatarPartsManager : IAvatarPartsManager
    {
        private readonly IHttpRequestManager requestManager;
        private Task<AllAvatarPartsData> parts;
        private Task<AllAvatarGendersData> genders;

        public AvatarPartsManager(IHttpRequestManager requestManager)
        {
            this.requestManager = requestManager;
        }

        public Task<AllAvatarPartsData> GetAllAvailablePartsAsync(CancellationToken ct = default) =>
            Load(ref parts, () => new GetAllAvatarPartsApiOperation().SendAsync(requestManager, QueueId.ServiceRequests)).WaitAsync(ct);

        // The parts once loaded, else null (the load starts): waiting here on the main thread for a load that goes on on the
        // main thread would never end.
        public AllAvatarPartsData GetAllAvailableParts() => GetAllAvailablePartsAsync() is { IsCompletedSuccessfully: true } loaded ? loaded.Result : null;

        public async Task<PartDetailData> GetPartAsync(string partId, CancellationToken ct = default) =>
            (await GetAllAvailablePartsAsync(ct))?.Parts.FirstOrDefault(p => p.Id == partId);

        public PartDetailData GetPart(string partId) => GetAllAvailableParts()?.Parts.FirstOrDefault(p => p.Id == partId);

        public Task<AllAvatarGendersData> GetAllGendersAsync(CancellationToken ct = default) =>
            Load(ref genders, () => new GetAllGendersApiOperation().SendAsync(requestManager, QueueId.ServiceRequests)).WaitAsync(ct);

        public Task ClearAsync()
        {
            parts = null;
            genders = null;
            return Task.CompletedTask;
        }

        // A failed fetch is dropped so the next query tries again.
        private static Task<T> Load<T>(ref Task<T> slot, System.Func<Task<T>> fetch)
        {
            var task = slot;
            if (task == null || task.IsFaulted || task.IsCanceled)
                slot = task = fetch();
            return task;
        }
    }
}
