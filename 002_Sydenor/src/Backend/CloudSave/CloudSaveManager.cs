/*
 * Loads the user's data store from the user client, deserializes it into a cached CloudSaveData,
 * and writes changes back. MandatoryDataInit must run first: on success it sets MandatoryDataReady
 * and raises OnInitialized. On failure it leaves a default object with empty user settings but
 * keeps the flag false. Until a later successful init, GetCloudSaveDataInternal returns null and
 * UpdateCloudSaveDataInternalAsync does nothing. Each update applies the same modification twice:
 * once to a fresh object that is serialized and sent, and once to the cached copy.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.CloudSave.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Logging;

namespace Sydenor.Backend.CloudSave
{
    public class CloudSaveManager : IUserMandatoryDataLoader, ICloudSaveManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public event Action OnInitialized;

        public bool MandatoryDataReady { get; private set; }

        private readonly IBffUserClient bffUserClient;
        private readonly JsonSerializerOptions serializerOptions;
        
        private CloudSaveData cloudSaveData;
        
        public CloudSaveManager(IBffUserClient bffUserClient)
        {
            this.bffUserClient = bffUserClient;
            // WhenWritingNull matters for updates: the payload is built from a fresh
            // CloudSaveData, so any field the modification did not set stays null and is left out
            // of the JSON.
            serializerOptions = JsonUtils.MakeCopy(o =>
            {
                o.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
        }
        
        public async Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            try
            {
                var userDataStore = await bffUserClient.GetUserDataStoreAsync(ct);
                cloudSaveData = JsonUtils.ToObject<CloudSaveData>(userDataStore);

                Log.Info("Cloud Save Manager initialized.");

                MandatoryDataReady = true;
                OnInitialized?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to load user data store: {Message}, uses default", ex.Message);
                cloudSaveData = new CloudSaveData
                {
                    UserSettings = new UserSettingsDataRemote()
                };
                // The default object exists, but the flag stays false, so callers still get null
                // and updates are still skipped.
                MandatoryDataReady = false;
            }

            return MandatoryDataReady;
        }

        public CloudSaveData GetCloudSaveDataInternal()
        {
            if (!MandatoryDataReady)
            {
                Log.Warn("Cloud Save Manager is not initialized. ");
                return null;
            }
            
            return cloudSaveData;
        }

        public async Task UpdateCloudSaveDataInternalAsync(Action<CloudSaveData> dataModification, CancellationToken cancellationToken = default)
        {
            if (!MandatoryDataReady)
            {
                Log.Warn("Cloud Save Manager is not initialized. Skipping the data modification");
                return;
            }

            var data = new CloudSaveData();
            
            // Version of what will be serialized and sent to the backend
            dataModification.Invoke(data);
            
            // We modify the cloudSaveData only so we have the most recent data if the request fails
            dataModification.Invoke(cloudSaveData);

            // If this request throws, the exception reaches the caller, while the cached copy
            // keeps the change applied above.
            await bffUserClient.UpdateUserDataStoreAsync(data.ToJSON(serializerOptions), cancellationToken);
        }
    }
}
