using System;
using System.IO;

namespace PeldaRia.Utils
{
    /// <summary>Free space of a folder's drive, and the folders a file needs.</summary>
    public static class FilesystemUtils
    {
        /// <summary>Bytes free on the drive holding dir; throws when that cannot be read.</summary>
        public static long GetFreeSpace(string dir) => new DriveInfo(Path.GetFullPath(dir)).AvailableFreeSpace;

        /// <summary>Bytes free on the drive holding dir, or fallback when that cannot be read.</summary>
        public static long GetFreeSpace(string dir, long fallback)
        {
            try
            {
                return GetFreeSpace(dir);
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        public static void EnsureDirsForFile(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
