/*
 * Loads the user's remote data store once through the BFF user client, keeps it in memory, and
 * sends partial updates back. MandatoryDataInit must succeed before UpdateDataStoreAsync or
 * GetUserSettings use the stored data. Until then they only log a warning, and settings fall back
 * to defaults. Each update applies the caller's modification twice: once to an empty object that
 * is sent as a patch, and once to the cached copy.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using NLog;
using Sydenor.Backend.DataStore.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Logging;

namespace Sydenor.Backend.DataStore
{
    public class DataStoreManager : IUserMandatoryDataLoader, IDataStoreManager
    {
        private readonly IBffUserClient bffUserClient;
        private readonly JsonSerializerOptions serializerOptions;

        private DataStoreData dataStoreData;
        public bool MandatoryDataReady { get; private set; }
        
        public event Action OnInitialized;

        public DataStoreManager(IBffUserClient bffUserClient)
        {
            this.bffUserClient = bffUserClient;
            // Null properties are left out when serializing, so the patch carries only the fields
            // the modification actually set.
            serializerOptions = JsonUtils.MakeCopy(o => 
            {
                o.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
        }

        /// <summary>
        /// Returns the ready flag. OnInitialized fires only on success, and a failed load leaves
        /// the manager unready rather than throwing.
        /// </summary>
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                dataStoreData = JsonUtils.ToObject<DataStoreData>(await bffUserClient.GetUserDataStoreAsync(ct));
                Log.Info("Data Store Manager initialized.");
                MandatoryDataReady = true;
                OnInitialized?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to load user data store: {Message}, uses default", ex.Message);
                MandatoryDataReady = false;
            }
           
            return MandatoryDataReady;
        }

        public async Task UpdateDataStoreAsync(Action<DataStoreData> dataModification,
            CancellationToken cancellationToken = default)
        {
            if (!MandatoryDataReady)
            {
                Log.Warn("Data Store Manager is not initialized. Skipping the data modification");
                return;
            }

            //  The user received settings contains all possible settings,
            //  The update request should contain only explicitly modified settings to reduce the remote server processing.
            var userPatchSettings = new DataStoreData();
            
            // The patch is built first from an empty DataStoreData whose UserSettings is null. The
            // delegate must therefore create UserSettings itself rather than assume it exists. If
            // the delegate throws here, the cache is left untouched.
            dataModification(userPatchSettings);
            // The cached copy is changed before the remote call. If UpdateUserDataStoreAsync
            // throws, the exception reaches the caller and the local change stays in place.
            dataModification(dataStoreData);
            
            await bffUserClient.UpdateUserDataStoreAsync(JsonUtils.ToJSON(userPatchSettings, serializerOptions), 
                cancellationToken);
        }

        public UserSettingsDataRemote GetUserSettings()
        {
            // When the store is not ready, or holds no settings, a default UserSettingsDataRemote
            // is used. A new instance built from it is what gets returned.
            var settings = GetDataStore()?.UserSettings ?? new UserSettingsDataRemote();
            return new UserSettingsDataRemote(settings);
        }

        private DataStoreData GetDataStore()
        {
            if (!MandatoryDataReady)
            {
                Log.Warn("Data Store Manager is not initialized. ");
                return null;
            }


            return dataStoreData;
        }

        private static readonly ILogger Log =
            SydenorLogger.GetLogger();
    }
}
