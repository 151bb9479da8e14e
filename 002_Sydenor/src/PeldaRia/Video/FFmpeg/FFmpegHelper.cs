using System;
using System.IO;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;
using UnityEngine;

namespace PeldaRia.Video.FFmpeg
{
    /// <summary>
    /// Finds the native FFmpeg libraries and turns FFmpeg's negative error codes into exceptions.
    /// </summary>
    public static class FFmpegHelper
    {
        private static readonly object Sync = new object();
        private static bool registered;

        /// <summary>
        /// Points the bindings at StreamingAssets/FFmpeg when that folder exists, else at the system's library path;
        /// binds once.
        /// </summary>
        public static void RegisterFFmpegBinaries()
        {
            lock (Sync)
            {
                if (registered) return;
                var dir = Path.Combine(Application.streamingAssetsPath, "FFmpeg");
                ffmpeg.RootPath = Directory.Exists(dir) ? dir : string.Empty;
                DynamicallyLoadedBindings.Initialize();
                registered = true;
            }
        }

        public static unsafe string GetErrorMessage(int error)
        {
            const int size = 1024;
            var buffer = stackalloc byte[size];
            ffmpeg.av_strerror(error, buffer, size);
            return Marshal.PtrToStringAnsi((IntPtr)buffer);
        }

        public static int ThrowExceptionIfError(int error)
        {
            if (error < 0) throw new ApplicationException($"FFmpeg error {error}: {GetErrorMessage(error)}");
            return error;
        }
    }
}
