/*
 * String values by key; Save is a separate call from SetString and DeleteKey.
 */
namespace Sydenor.Backend.Storage.KeyValueStorage
{
    public interface IKeyValueStorage
    {
        void DeleteKey(string key);
        bool HasKey(string key);
        string GetString(string key);
        void SetString(string key, string value);
        void Save();
    }
}
