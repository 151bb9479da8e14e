/*
 * Extension helpers over ICloudSaveManager for the two stored fields. Reads go through the private
 * GetCloudSaveData, which substitutes an empty CloudSaveData when the manager returns null. Before
 * initialization, getters therefore return null or default settings instead of throwing. Writes
 * call UpdateCloudSaveDataInternalAsync; most hand the task to AsyncCall without awaiting it, and
 * SaveUserSettingsAsync is the awaitable variant. The action-based SaveUserSettings first changes
 * the current settings object, then sends the whole modified object.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.CloudSave.Model;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Threading;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using PeldaRia.Logging;

namespace Sydenor.Backend.CloudSave
{
    public static class CloudSaveManagerExtensions
    {
        #region Global Challenge Previous Date

        public static string GetGlobalChallengePreviousStagePopupId(this ICloudSaveManager cloudSaveManager)
        {
            // Gives null both before initialization and when no id has been saved yet.
            return cloudSaveManager.GetCloudSaveData().GlobalChallengePreviousStagePopupId;
        }

        public static void SaveGlobalChallengePreviousStagePopupId(this ICloudSaveManager cloudSaveManager, string globalChallengePreviousStagePopupId)
        {

            // The update task goes to AsyncCall instead of being awaited, so this method returns
            // without waiting for the request.
            cloudSaveManager.UpdateCloudSaveDataInternalAsync(data =>
            {
                data.GlobalChallengePreviousStagePopupId = globalChallengePreviousStagePopupId;
            }).AsyncCall();
        }

        #endregion

        #region UserSettings

        /// <summary>
        /// A deep copy is returned so callers cannot change the cached settings without saving
        /// them. Null settings give the defaults.
        /// </summary>
        public static UserSettingsDataRemote GetUserSettings(this ICloudSaveManager cloudSaveManager)
        {
            return new UserSettingsDataRemote(cloudSaveManager.GetCloudSaveData().UserSettings);
        }
        
        public static void SaveUserSettings(this ICloudSaveManager cloudSaveManager, UserSettingsDataRemote userSettings)
        {
            cloudSaveManager.UpdateCloudSaveDataInternalAsync(data => { data.UserSettings = userSettings; }).AsyncCall();
        }

        public static async Task SaveUserSettingsAsync(this ICloudSaveManager cloudSaveManager, UserSettingsDataRemote userSettings)
        {
            await cloudSaveManager.UpdateCloudSaveDataInternalAsync(data => { data.UserSettings = userSettings; });
        }

        public static void SaveUserSettings(this ICloudSaveManager cloudSaveManager, Action<UserSettingsDataRemote> dataModificationAction)
        {
            // The setter puts the whole modified settings object into the payload, so every
            // non-null settings field is sent, not only the ones the action touched.
            cloudSaveManager.SavePropertyData(dataModificationAction,data => data.UserSettings, (data, modifiedData) => data.UserSettings = modifiedData);
        }

        #endregion

        #region Data Modification

        private static void SavePropertyData<T>(this ICloudSaveManager cloudSaveManager, Action<T> dataModificationAction, Func<CloudSaveData, T> getPropertyData, Action<CloudSaveData, T> setPropertyData)
            where T : class, new()
        {
            // When the manager is ready, the getter returns the cached object itself, so the
            // action changes the cache before the update runs. When the manager is not ready, the
            // action runs on a throwaway object and the update is skipped, so the change is lost.
            var modifiedPropertyData = cloudSaveManager.GetModifiedPropertyData(dataModificationAction, getPropertyData);
            cloudSaveManager.UpdateCloudSaveDataInternalAsync(data => setPropertyData(data, modifiedPropertyData)).AsyncCall();
        }

        private static T GetModifiedPropertyData<T>(this ICloudSaveManager cloudSaveManager, Action<T> dataModificationAction, Func<CloudSaveData, T> getPropertyData)
            where T : class, new()
        {
            var data = cloudSaveManager.GetCloudSaveData();
            // A missing property gets a new T, so the action never receives null. The update then
            // stores that new object in both the payload and the cache.
            var propertyData = getPropertyData(data) ?? new T();
            dataModificationAction(propertyData);
            return propertyData;
        }
        
        private static CloudSaveData GetCloudSaveData(this ICloudSaveManager cloudSaveManager)
        {
            // The empty fallback is not stored anywhere; changes made to it are discarded.
            return cloudSaveManager.GetCloudSaveDataInternal() ?? new CloudSaveData();
        }

        #endregion
        
    }
}
