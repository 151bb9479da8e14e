using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Keys are relative paths under Dir joined with '/'; a key's string is kept in the file
    /// key + ".json", and its sub-keys in the folder of the same name.
    /// </summary>
    public class StorageManager : IStorageManager
    {
        private const string Extension = ".json";
        private const string ErrorExtension = ".error";
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IMetricManager metricManager;
        private readonly string dir;

        public string Dir => dir ?? AppConfig.DataDir;

        public StorageManager(IMetricManager metricManager) : this(metricManager, null)
        {
        }

        public StorageManager(IMetricManager metricManager, string dir)
        {
            this.metricManager = metricManager;
            this.dir = dir;
        }

        public static string CreateKey(params object[] parts) => string.Join("/", parts.Select(p => p?.ToString()).Where(p => !string.IsNullOrEmpty(p)));

        public static string CreateUserKey(string firebaseUid, params string[] names) => CreateKey(new object[] { "users", firebaseUid }.Concat(names).ToArray());

        public string LoadString(string key)
        {
            var path = FilePath(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Writes a temporary file first and then replaces the old one, so a crash leaves either
        /// the old or the new text.
        /// </summary>
        public void SaveString(string key, string str)
        {
            var path = FilePath(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, str);
            File.Move(tmp, path, true);
        }

        public void MoveError(string key)
        {
            var path = FilePath(key);
            if (!File.Exists(path))
                return;
            Log.Warn("Storage: moving unreadable {Key} aside", key);
            File.Move(path, path + ErrorExtension, true);
        }

        public void Delete(string key)
        {
            var path = FilePath(key);
            if (File.Exists(path))
                File.Delete(path);
        }

        public void DeleteAll(string key)
        {
            Delete(key);
            var folder = FolderPath(key);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public int FindNewKey(Func<int, string> format)
        {
            var i = 0;
            while (File.Exists(FilePath(format(i))) || Directory.Exists(FolderPath(format(i))))
                i++;
            return i;
        }

        /// <summary>
        /// The names below key: the sub-folders, and with searchLeaves also the stored strings (the
        /// leaves); RouteVideoDao lists its route folders without them.
        /// </summary>
        public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
        {
            var folder = FolderPath(key);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<string>();
            var files = searchLeaves ? Directory.GetFiles(folder, "*" + Extension).Select(Path.GetFileNameWithoutExtension) : Enumerable.Empty<string>();
            var dirs = Directory.GetDirectories(folder).Select(Path.GetFileName);
            return files.Union(dirs).ToList();
        }

        private string FolderPath(string key) => Path.Combine(Dir, key.Replace('/', Path.DirectorySeparatorChar));

        private string FilePath(string key) => FolderPath(key) + Extension;
    }

    /// <summary>
    /// Storage of big files (videos, models) in the large data folder.
    /// </summary>
    public class LargeFilesStorageManager : StorageManager
    {
        public LargeFilesStorageManager(IMetricManager metricManager) : base(metricManager, AppConfig.LargeDataDir)
        {
        }
    }
}
