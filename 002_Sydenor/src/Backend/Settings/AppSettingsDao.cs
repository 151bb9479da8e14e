/*
 * Reads, writes and deletes the app settings as one JSON entry under a single key in the storage
 * that BaseDao provides; AppSettingsManager decides what a missing entry means.
 */
using Sydenor.Backend.Storage;


namespace Sydenor.Backend.Settings
{
    public class AppSettingsDao : BaseDao
    {
        const string storageKey = "settings";

        public AppSettingsDao() : base(null)
        {
        }

        public AppSettingsData Load()
        {
            // The manager treats a null result as "nothing stored yet" and uses its fallback
            // object instead.
            return storage.LoadJson<AppSettingsData>(storageKey);
        }

        public void Save(AppSettingsData settings)
        {
            storage.SaveJson(storageKey, settings);
        }

        public override void RemoveAll()
        {
            storage.Delete(storageKey);
        }
    }
}
