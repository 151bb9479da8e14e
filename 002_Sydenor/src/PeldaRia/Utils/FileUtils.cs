using System.IO;

namespace PeldaRia.Utils
{
    /// <summary>Deletes that do nothing when the file or directory is not there.</summary>
    public static class FileUtils
    {
        public static void DeleteFile(string path)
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
    }
}
