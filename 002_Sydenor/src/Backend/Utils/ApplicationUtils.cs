using UnityEngine;

namespace Sydenor.Backend.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Ends the app with the exit code.
        /// </summary>
        public static void Quit(int exitCode = 0) => Application.Quit(exitCode);
    }
}
