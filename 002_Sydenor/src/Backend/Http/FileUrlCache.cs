using System;
using System.IO;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Files downloaded from URLs, kept in one directory; an entry is fresh for the validity time
    /// and kept for the lifetime.
    /// </summary>
    public class FileUrlCache
    {
        private readonly string directory;

        public TimeSpan ValidityTime { get; }
        public TimeSpan LifeTime { get; }

        public FileUrlCache(string directory, TimeSpan validityTime, TimeSpan lifeTime)
        {
            this.directory = directory;
            ValidityTime = validityTime;
            LifeTime = lifeTime;
        }

        /// <summary>Deletes every cached file; a missing directory means there is nothing to clear.</summary>
        public void ClearAll()
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(directory))
            {
                File.Delete(file);
            }
        }
    }
}
