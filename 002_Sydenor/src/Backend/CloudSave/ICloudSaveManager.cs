/*
 * Holds cloud save data, which callers read directly or change asynchronously by passing a
 * modification callback; the OnInitialized event is also exposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.CloudSave.Model;

namespace Sydenor.Backend.CloudSave
{
    public interface ICloudSaveManager
    {
        event Action OnInitialized;
        
        CloudSaveData GetCloudSaveDataInternal();
        Task UpdateCloudSaveDataInternalAsync(Action<CloudSaveData> dataModification, CancellationToken cancellationToken = default);
    }
}
