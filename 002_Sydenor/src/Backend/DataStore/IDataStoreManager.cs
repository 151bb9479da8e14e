using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.DataStore.Model;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.DataStore
{
    /// <summary>
    /// Manager for working with the data store.
    /// </summary>
    public interface IDataStoreManager
    {
        /// <summary>
        /// Raised once the data store has loaded.
        /// </summary>
        event Action OnInitialized;

        UserSettingsDataRemote GetUserSettings();

        /// <summary>
        /// Update the data store.
        /// </summary>
        /// <param name="dataModification">How to modify the data payload.</param>
        Task UpdateDataStoreAsync(Action<DataStoreData> dataModification, CancellationToken cancellationToken = default);
    }
}
