/*
 * Keeps downloaded media in two layers, an in-memory dictionary and one file per URL under the
 * data directory, and fetches what neither layer holds. Init must run first: until it has set the
 * directory, Get returns null for everything. Get checks memory, then the file, which it loads
 * into memory, and otherwise starts one background download per URL, guarded by Pending. The
 * download goes through the request manager's Main queue, writes the file, fills memory and raises
 * ItemRefreshed so views can show the data Get could not yet return.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Http
{
    public class MediaCacheEventArgs : EventArgs
    {
        public string Url { get; }
        public byte[] Data { get; }

        public MediaCacheEventArgs(string url, byte[] data)
        {
            Url = url;
            Data = data;
        }
    }

    /// <summary>
    /// Images and other media by URL, kept in memory and in files under the data directory.
    /// Get answers at once with what is stored (or null) and fetches a missing item in the
    /// background; ItemRefreshed is raised on the UI thread when it has come.
    /// </summary>
    public static class MediaCache
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger(typeof(MediaCache));
        /// <summary>
        /// Shared by all threads. Once an entry is loaded or fetched, it is served from here
        /// without touching the disk again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte[]> Memory = new ConcurrentDictionary<string, byte[]>();
        /// <summary>
        /// URLs with a download in progress; only the key matters. The entry is removed when the
        /// download ends, whether it succeeded or not.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> Pending = new ConcurrentDictionary<string, bool>();
        private static string dir;

        public static event EventHandler<MediaCacheEventArgs> ItemRefreshed;

        public static bool Ready { get; private set; }

        public static void Init()
        {
            dir = Path.Combine(AppConfig.LargeDataDir, "media");
            Directory.CreateDirectory(dir);
            Ready = true;
        }

        public static byte[] Get(string url)
        {
            if (string.IsNullOrEmpty(url) || !Ready)
            {
                return null;
            }

            if (Memory.TryGetValue(url, out var data))
            {
                return data;
            }

            var path = FilePath(url);
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
                Memory[url] = data;
                return data;
            }

            // TryAdd succeeds for one caller only, so repeated Get calls for the same missing URL
            // start a single download.
            if (Pending.TryAdd(url, true))
            {
                FetchAsync(url, path);
            }

            return null;
        }

        /// <summary>
        /// Errors are logged and swallowed. A failed URL keeps no marker, so the next Get for it
        /// tries again.
        /// </summary>
        private static async void FetchAsync(string url, string path)
        {
            try
            {
                var request = new HttpRequestOperation(new HttpRequestMessage(HttpMethod.Get, url));
                using var response = await IoC.Get<IHttpRequestManager>().AddOperation(request, QueueId.Main).ConfigureAwait(false);
                // A non-success answer is logged and nothing is stored, so ItemRefreshed is not
                // raised for it.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Warn("Media {Url} answered {StatusCode}", url, (int)response.StatusCode);
                    return;
                }

                var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                // The file is written first, then memory, and only then are listeners told, so a
                // Get from a handler finds the data in memory.
                await File.WriteAllBytesAsync(path, data).ConfigureAwait(false);
                Memory[url] = data;
                Execute.BeginOnUIThread(() => ItemRefreshed?.Invoke(null, new MediaCacheEventArgs(url, data)));
            }
            catch (Exception e)
            {
                Log.Warn(e, "Media {Url} could not be fetched: {Message}", url, e.Message);
            }
            finally
            {
                Pending.TryRemove(url, out _);
            }
        }

        private static string FilePath(string url)
        {
            // The SHA-256 of the URL's UTF-8 bytes, as 64 hex characters, gives a fixed-length
            // file name that holds none of the URL's characters. Any URL therefore maps to a valid
            // name, and the same URL always maps to the same file.
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(dir, hash);
        }
    }
}
