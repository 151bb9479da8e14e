/*
 * Holds string values in a dictionary in memory. A missing key reads as null, and deleting a
 * missing key does nothing. The given dictionary is used as is and not copied, so the caller and
 * the storage see the same entries. Save does nothing, so values live only as long as the object.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
    /// <summary>
    /// Values kept in memory; a subclass that persists them overrides Save.
    /// </summary>
    public class DictionaryValueStorage : IKeyValueStorage
    {
        /// <summary>
        /// Protected so that subclasses can read and change the same entries.
        /// </summary>
        protected Dictionary<string, string> keyValues;

        public DictionaryValueStorage(Dictionary<string, string> keyValues)
        {
            // A null argument gives an empty dictionary.
            this.keyValues = keyValues ?? new Dictionary<string, string>();
        }

        public IEnumerable<string> Keys => keyValues.Keys;

        public void DeleteKey(string key) => keyValues.Remove(key);

        public bool HasKey(string key) => keyValues.ContainsKey(key);

        public string GetString(string key) => keyValues.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Adds the key or overwrites its value, and allows a null value.
        /// </summary>
        public void SetString(string key, string value) => keyValues[key] = value;

        public virtual void Save()
        {
        }
    }
}
