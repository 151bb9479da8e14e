/*
 * Defines the Android member of the per-platform hardware-decoding helpers that SXPlayerHelper
 * consults: the accepted decoder pixel formats, the MediaCodec device type and an IsAndroid flag.
 * In this build IsAndroid is false, and Initialize, Prepare, ReleaseResources and ExportTexture
 * throw PlatformNotSupportedException, so callers must check IsAndroid first. Only the private
 * pixel-format logger and the external-texture wrapper carry working logic, and they mirror the
 * matching members of the Windows and Apple helpers.
 */
using System;
using System.Threading;
using FFmpeg.AutoGen;
using NLog;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Rendering;
using ThreadPriority = UnityEngine.ThreadPriority;

namespace PeldaRia.Video.SXPlayer
{
    public static class SXPlayerAndroidHelper
    {
        /// <summary>
        /// Three formats are accepted here, where the Windows and Apple helpers accept one each.
        /// LogPixelFormat tests a decoded frame against every entry and warns when none matches.
        /// </summary>
        public static readonly AVPixelFormat[] SupportedHWPixelFormats = new []
        {
            AVPixelFormat.AV_PIX_FMT_NV12,
            AVPixelFormat.AV_PIX_FMT_NV21,
            AVPixelFormat.AV_PIX_FMT_YUV420P
        };

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private static bool initialized = false;
        private static bool graphicsMultiThreaded = false;
        private static bool isVulkan = false;
        private static bool prepared = false;
        private static bool pixelFormatLogged = false;
        private static Texture2D[] srcTexturesA = null;
        private static Texture2D[] srcTexturesB = null;
        private static Texture2D[] srcTexturesC = null;
        private static Material[] materialsYUV420P = null;
        private static Material[] materialsNV12 = null;
        private static Material[] materialsNV21 = null;
        private static uint[] srcTexturesIdA = null;
        private static uint[] srcTexturesIdB = null;
        private static uint[] srcTexturesIdC = null;
        private static IntPtr[] srcVulkanTexturesIdA = null;
        private static IntPtr[] srcVulkanTexturesIdB = null;
        private static IntPtr[] srcVulkanTexturesIdC = null;
        private static InitializeDelegate initializeHandle = null;
        private static IntPtr initializeHandlePtr = IntPtr.Zero;
        private static ManualResetEvent initializeEvent = null;
        private static ReleaseResourcesDelegate releaseResourcesHandle = null;
        private static IntPtr releaseResourcesHandlePtr = IntPtr.Zero;
        private static ManualResetEvent releaseResourcesEvent = null;
        private static UpdateTextureParams updateTextureParams;
        private static UpdateTextureDelegate updateTextureHandle = null;
        private static IntPtr updateTextureHandlePtr = IntPtr.Zero;
        private static ManualResetEvent updateTextureEvent = null;
        private static int lastVulkanError = 0;
        private static int lastLoggedVulkanError = 0;
        private static string glesVer = "";
        private static uint lastGlError = 0;
        private static uint lastLoggedGlError = 0;
        private static AVPixelFormat srcFormat = AVPixelFormat.AV_PIX_FMT_NONE;

        private static bool measureUpdateDuration = false;
        private static TimeSpan? lastUpdateDuration = null;
        private static TimeSpan? lastAvgUpdateDuration = null;
        private static TimeSpan avgUpdateDurations = TimeSpan.Zero;
        private static int avgUpdateCount = 0;
        private static TimeSpan? avgStartTimestamp = null;
        public static string DebugText { get; private set; } = "";

        /// <summary>
        /// Constant false here. SXPlayerHelper tests it only after IsWin and IsApple, so it decides
        /// nothing while IsWin is true.
        /// </summary>
        public static bool IsAndroid => false;

        /// <summary>
        /// SXPlayerHelper.GetPreferredHWDeviceType returns this value when IsAndroid is true and
        /// FFmpeg lists this type among its available devices.
        /// </summary>
        public static AVHWDeviceType SupportedHWDeviceType => AVHWDeviceType.AV_HWDEVICE_TYPE_MEDIACODEC;
        public static TimeSpan? LastUpdateDuration => lastUpdateDuration;
        public static TimeSpan? LastAvgUpdateDuration => lastAvgUpdateDuration;
        
        /// <summary>
        /// Shader property IDs are resolved once, when the struct's static fields are first used,
        /// so material calls can pass ints instead of looking up names each frame.
        /// </summary>
        private struct ShaderID
        {
            public static int texture1 = Shader.PropertyToID("_Texture1");
            public static int texture2 = Shader.PropertyToID("_Texture2");
            public static int texture3 = Shader.PropertyToID("_Texture3");
            public static int uScale = Shader.PropertyToID("_uScale");
        }

        private delegate void InitializeDelegate(int eventID);

        private delegate void ReleaseResourcesDelegate(int eventID);

        private delegate void UpdateTextureDelegate(int eventID);

        private struct UpdateTextureParams
        {
            public int Index;
            public int Width;
            public int Height;
            public int Format;
            public IntPtr Data1;
            public IntPtr Data2;
            public IntPtr Data3;
        }
        
        /// <summary>
        /// Throws PlatformNotSupportedException for any argument in this build, as do the public
        /// Prepare, ReleaseResources and ExportTexture.
        /// </summary>
        public static void Initialize(bool graphicsMultiThreaded)
        {
            throw new PlatformNotSupportedException();
        }

        public static void Prepare()
        {
            throw new PlatformNotSupportedException();
        }

        private static void Prepare(int count)
        {
            throw new PlatformNotSupportedException();
        }

        public static void ReleaseResources()
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Returns at once on a null frame. Otherwise it logs the frame width next to the strides
        /// of the first two planes, which FFmpeg may pad beyond the width. It then reports the
        /// format at Info when it is one of SupportedHWPixelFormats and at Warn otherwise.
        /// </summary>
        private static unsafe void LogPixelFormat(AVFrame* framePtr)
        {
            if ((IntPtr)framePtr == IntPtr.Zero)
                return;
            
            Log.Info($"Frame decoded with width:{framePtr->width} linesize[0]:{framePtr->linesize[0]} linesize[1]:{framePtr->linesize[1]}");
            var currentFormat = (AVPixelFormat)framePtr->format;
            if (Array.Exists(SupportedHWPixelFormats, format => format == currentFormat))
            {
                Log.Info($"Frame decoded with pixel format: {currentFormat}");
            }
            else
            {
                // The warning names the three formats literally, so it has to be edited by hand if
                // SupportedHWPixelFormats changes.
                Log.Warn($"Frame decoded with pixel format: {currentFormat}, but expected format is {AVPixelFormat.AV_PIX_FMT_YUV420P} or {AVPixelFormat.AV_PIX_FMT_NV12} or {AVPixelFormat.AV_PIX_FMT_NV21}");
            }
        }
        
        /// <summary>
        /// Wraps an existing native texture as a Texture2D without mipmaps and with sRGB sampling
        /// (linear is false). Bilinear filtering is used, and edges are clamped so border samples
        /// never pull texels from the opposite side.
        /// </summary>
        private static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, IntPtr nativeTexId)
        {
            var tex = Texture2D.CreateExternalTexture(width, height, format, false, false, nativeTexId);
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Clamp;

            return tex;
        }
        
        /// <summary>
        /// Throws before touching its arguments, so neither a result nor an initFailed value
        /// reaches the caller.
        /// </summary>
        public static unsafe bool ExportTexture(AVFrame* framePtr, int index, RenderTexture outputTexture, out bool initFailed)
        {
            throw new PlatformNotSupportedException();
        }
    }
}
