/*
 * Provides the storage manager interface over one flat key-value store by treating "/" in a key as
 * a folder separator. Single-key reads and writes go straight to the store, and every change is
 * saved at once. Deleting a whole tree, finding a free numbered key and listing child names work
 * from the full key list. That list exists only when the store is a DictionaryValueStorage; for
 * any other store it is empty, and those operations see only exact keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage.KeyValueStorage;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Storage for platforms without a writable file system (tvOS): every key is one entry of a
    /// key-value store, saved after each change.
    /// </summary>
    public class KeyValueStorageManager : IStorageManager
    {
        /// <summary>
        /// Suffix of the key that keeps a value moved aside by MoveError.
        /// </summary>
        private const string ErrorSuffix = ".error";
        private readonly IKeyValueStorage storage;

        /// <summary>
        /// The parameterless constructor always uses PlayPrefsValueStorage.
        /// </summary>
        public KeyValueStorageManager() : this(new PlayPrefsValueStorage())
        {
        }

        public KeyValueStorageManager(IKeyValueStorage storage)
        {
            this.storage = storage;
        }

        /// <summary>
        /// Keys are not file paths here, so there is no directory.
        /// </summary>
        public string Dir => string.Empty;

        public string LoadString(string key) => storage.GetString(key);

        public void SaveString(string key, string str)
        {
            storage.SetString(key, str);
            storage.Save();
        }

        public void MoveError(string key)
        {
            // A missing key moves nothing and writes no error entry.
            var value = storage.GetString(key);
            if (value == null)
                return;
            storage.SetString(key + ErrorSuffix, value);
            // Delete saves, and the error copy is saved with it.
            Delete(key);
        }

        public void Delete(string key)
        {
            storage.DeleteKey(key);
            storage.Save();
        }

        public void DeleteAll(string key)
        {
            // Matches the key itself and anything under "key/", but not a sibling like "key2";
            // ToList is needed because deleting while iterating the store's live key list would
            // change it mid-loop.
            foreach (var sub in AllKeys().Where(k => k == key || k.StartsWith(key + "/")).ToList())
                storage.DeleteKey(sub);
            storage.Save();
        }

        public int FindNewKey(Func<int, string> format)
        {
            var i = 0;
            // Returns the smallest i used neither as a key nor as a folder: with keys "a/0" and
            // "a/1/x" and format i => "a/" + i, it returns 2.
            while (storage.HasKey(format(i)) || AllKeys().Any(k => k.StartsWith(format(i) + "/")))
                i++;
            return i;
        }

        /// <summary>
        /// The names right below key; without searchLeaves only those that hold a value.
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true) =>
            AllKeys().Where(k => k.StartsWith(key + "/"))
                .Select(k => k.Substring(key.Length + 1))
                .Where(rest => searchLeaves || !rest.Contains('/'))
                .Select(rest => rest.Split('/')[0])
                .Distinct()
                .ToList();

        private IEnumerable<string> AllKeys() =>
            storage is DictionaryValueStorage dictionary ? dictionary.Keys : Enumerable.Empty<string>();
    }
}
