using System;
using System.IO;
using System.Linq;

namespace PeldaRia.Utils
{
    /// <summary>Deletes that do nothing when the file or directory is not there, and folder checks.</summary>
    public static class FileUtils
    {
        public static void DeleteFile(this string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>The folder's files matching the pattern; empty when the folder is not there.</summary>
        public static string[] GetFiles(this string folder, string searchPattern) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, searchPattern) : Array.Empty<string>();

        /// <summary>False when listing the folder is refused, null when the folder is not there or cannot be read for another reason.</summary>
        public static bool? CheckFolderReadAccess(this string folder) => CheckFolderAccess(folder, f => Directory.EnumerateFileSystemEntries(f).Any());

        /// <summary>False when a file cannot be made in the folder for lack of rights, null when the folder is not there or the write fails otherwise.</summary>
        public static bool? CheckFolderWriteAccess(this string folder) => CheckFolderAccess(folder, f =>
        {
            using (new FileStream(Path.Combine(f, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
            {
            }
        });

        private static bool? CheckFolderAccess(string folder, Action<string> probe)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return null;
            }
            try
            {
                probe(folder);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
