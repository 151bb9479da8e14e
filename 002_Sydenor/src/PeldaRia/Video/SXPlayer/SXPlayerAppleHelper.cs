/*
 * Supplies the Apple-platform values that SXPlayerHelper consults: the VideoToolbox device type,
 * its single accepted pixel format and the IsApple flag, which is false in this build. Initialize,
 * both Prepare overloads, ReleaseResources and ExportTexture throw PlatformNotSupportedException,
 * so callers must gate on IsApple. Only the format logger and the external-texture wrapper run
 * real logic.
 */
using System;
using FFmpeg.AutoGen;
using NLog;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.Video.SXPlayer
{
    public static class SXPlayerAppleHelper
    {
        /// <summary>
        /// Holds one entry, but LogPixelFormat compares against the same format directly rather
        /// than reading this array.
        /// </summary>
        public static readonly AVPixelFormat[] SupportedHWPixelFormats = new [] { AVPixelFormat.AV_PIX_FMT_VIDEOTOOLBOX };
        
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private static Texture2D[] chromaTextures = null;
        private static Texture2D[] lumaTextures = null;
        private static Material[] materialsYuvToRgb = null;
        private static bool initialized = false;
        private static bool prepared = false;
        private static bool pixelFormatLogged = false;

        /// <summary>
        /// Constant false here, so SXPlayerHelper's Apple branches, which it checks after the
        /// Windows ones, are not taken.
        /// </summary>
        public static bool IsApple => false;

        public static AVHWDeviceType SupportedHWDeviceType => AVHWDeviceType.AV_HWDEVICE_TYPE_VIDEOTOOLBOX;

        private struct ShaderID
        {
            public static int chromaTexture = Shader.PropertyToID("_ChromaTexture");
            public static int lumaTexture = Shader.PropertyToID("_LumaTexture");
        }

        public static bool Initialize()
        {
            throw new PlatformNotSupportedException();
        }

        public static void Prepare()
        {
            throw new PlatformNotSupportedException();
        }

        public static void ReleaseResources()
        {
            throw new PlatformNotSupportedException();
        }

        public static unsafe bool ExportTexture(AVFrame* framePtr, int index, RenderTexture outputTexture, out bool initFailed)
        {
            throw new PlatformNotSupportedException();
        }
        
        /// <summary>
        /// Uses the same settings as the Windows helper: no mipmaps, sRGB sampling, bilinear
        /// filtering and clamped edges.
        /// </summary>
        private static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, IntPtr nativeTex)
        {
            var tex = Texture2D.CreateExternalTexture(width, height, format, false, false, nativeTex);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            return tex;            
        }
        
        private static void Prepare(int count)
        {
            throw new PlatformNotSupportedException();
        }
        
        /// <summary>
        /// A null frame is ignored. Any format other than VideoToolbox is logged as a warning that
        /// names the expected one.
        /// </summary>
        private static unsafe void LogPixelFormat(AVFrame* framePtr)
        {
            if ((IntPtr)framePtr == IntPtr.Zero)
                return;
            
            AVPixelFormat expectedAppleFormat = AVPixelFormat.AV_PIX_FMT_VIDEOTOOLBOX;
            AVPixelFormat currentFormat = (AVPixelFormat)framePtr->format;
            if (currentFormat == expectedAppleFormat)
            {
                Log.Info($"Frame decoded with pixel format: {currentFormat}");
            }
            else
            {
                Log.Warn($"Frame decoded with pixel format: {currentFormat}, but expected format is {expectedAppleFormat}");
            }
        }
    }
}
