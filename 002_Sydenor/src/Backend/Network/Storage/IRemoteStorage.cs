/*
 * Remote media storage: publishes an item, lists media urls for an activity session id and
 * persists a selection. The in variance lets a storage of BaseSharedMediaInfo stand in for one of
 * a derived type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Snapshots.Model;

namespace Sydenor.Backend.Network.Storage
{
    public interface IRemoteStorage<in T> where T: BaseSharedMediaInfo
    {
        Task PublishAsync(T fileItem);
        Task<List<RemoteStorageMediaInfo>> GetMediaUrls(string activitySessionId);
        Task PersistSelected(PersistMediaActivityInfo persistMediaInfo);
    }
}
