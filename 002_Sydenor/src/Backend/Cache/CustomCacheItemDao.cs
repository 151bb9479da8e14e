/*
 * Reads and writes single cache values in storage, one entry per key, under a folder built once by
 * Create from the setup. Create joins "cache", the persistence parents, the FirebaseUid when it is
 * not empty and the cache name with slashes, and every key method appends the escaped item key to
 * that folder. Strings are stored as they are and other values as JSON, and Get reverses the same
 * choice unless a parse function is given.
 */
using System;
using System.Linq;
using System.Text.Json;
using Caliburn.Micro;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Cache
{
    /// <summary>
    /// Keeps cached values as JSON in storage under the cache's name (below its persistence
    /// parents and the user); parse, when given, reads the stored text instead of the default
    /// JSON reader.
    /// </summary>
    public class CustomCacheItemDao<T> : ICachedItemDao<T>
    {
        private readonly IStorageManager storage;
        private readonly string folder;
        private readonly Func<string, T> parse;

        private CustomCacheItemDao(IStorageManager storage, string folder, Func<string, T> parse)
        {
            this.storage = storage;
            this.folder = folder;
            this.parse = parse;
        }

        public static CustomCacheItemDao<T> Create(SydenorCacheSetup setup, Func<string, T> parse, IStorageManager storage = null)
        {
            // Null parents count as none; with parents ["a"], FirebaseUid "u" and name "n" the
            // folder becomes "cache/a/u/n".
            var parts = new[] { "cache" }.Concat(setup.PersistenceParents ?? Array.Empty<string>());
            if (!string.IsNullOrEmpty(setup.FirebaseUid))
                parts = parts.Append(setup.FirebaseUid);
            return new CustomCacheItemDao<T>(storage ?? IoC.Get<IStorageManager>(), string.Join("/", parts.Append(setup.Name)), parse);
        }

        /// <summary>
        /// A string value is written raw, without JSON quotes, which is why Get hands a stored
        /// string back unchanged when T is string.
        /// </summary>
        public void SaveOrUpdate(ISydenorCacheKey id, T value) =>
            storage.SaveString(Key(id), value is string text ? text : JsonSerializer.Serialize(value));

        public T Get(ISydenorCacheKey id)
        {
            var text = storage.LoadString(Key(id));
            // A missing entry gives default(T) without calling parse.
            if (text == null)
                return default;
            if (parse != null)
                return parse(text);
            return typeof(T) == typeof(string) ? (T)(object)text : JsonSerializer.Deserialize<T>(text);
        }

        public bool Exists(ISydenorCacheKey id) => storage.LoadString(Key(id)) != null;

        public void Delete(ISydenorCacheKey id) => storage.Delete(Key(id));

        public void DeleteAll() => storage.DeleteAll(folder);

        /// <summary>
        /// EscapeDataString turns "/" into "%2F", so a key such as "a/b" stays one entry,
        /// "cache/a/u/n/a%2Fb", and cannot reach a subfolder.
        /// </summary>
        private string Key(ISydenorCacheKey id) => folder + "/" + Uri.EscapeDataString(id.Key);
    }
}
