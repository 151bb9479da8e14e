using System.IO;

namespace Sydenor.Backend.Utils
{
    public static class FilesystemUtils
    {
        public static void EnsureDirsForFile(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Free bytes on the drive holding the path, less the reserved bytes; -1 when it cannot be read.
        /// </summary>
        public static long GetFreeSpace(string path, long reservedBytes = 0L)
        {
            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(path));
                return string.IsNullOrEmpty(root) ? -1 : new DriveInfo(root).AvailableFreeSpace - reservedBytes;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }
}
