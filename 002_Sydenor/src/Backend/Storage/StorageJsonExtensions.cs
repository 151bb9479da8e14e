using System;
using System.Text.Json;

namespace Sydenor.Backend.Storage
{
    public static class StorageJsonExtensions
    {
        private static JsonSerializerOptions CreateOptions(Action<JsonSerializerOptions> configure = null)
        {
            var options = new JsonSerializerOptions { IncludeFields = true };
            configure?.Invoke(options);
            return options;
        }

        /// <summary>
        /// Missing data gives default; unreadable data is moved aside and gives default.
        /// </summary>
        public static T LoadJson<T>(this IStorageManager storage, string key)
        {
            var str = storage.LoadString(key);
            if (string.IsNullOrEmpty(str))
                return default;
            try
            {
                return JsonSerializer.Deserialize<T>(str, CreateOptions());
            }
            catch (JsonException)
            {
                storage.MoveError(key);
                return default;
            }
        }

        /// <summary>
        /// Written as the data's own type, so data handed on under an interface (IActivityData) keeps all its members.
        /// </summary>
        public static void SaveJson<T>(this IStorageManager storage, string key, T data, Action<JsonSerializerOptions> configure = null)
        {
            storage.SaveString(key, JsonSerializer.Serialize(data, data?.GetType() ?? typeof(T), CreateOptions(configure)));
        }
    }
}
